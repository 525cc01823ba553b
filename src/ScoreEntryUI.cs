/*
 * Shows one score line: a text and a number formatted with its scoring function, plus a tooltip
 * when the key has a translation. Data.ToString gives the same entry as one localized string.
 */
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;

public class ScoreEntryUI : MonoBehaviour, IDataView<ScoreEntryUI.Data>
{
    [SerializeField]
    private TMP_Text textContentLabel;
    [SerializeField]
    private TMP_Text scoreValueLabel;
    [SerializeField]
    private TooltipProviderComponent tooltipProvider;

    public void Set( Data data, int index )
    {
        // An entry with no text and a score of exactly zero counts as empty and is hidden instead
        // of shown.
        if ( string.IsNullOrEmpty( data.textContent ) && data.score == 0f )
        {
            Log.Warning( LogGroups.UI, "Skipping setting up a ScoreEntryUI because the provided data was empty." );

            Clear();
            return;
        }

        gameObject.SetActive( true );

        TextMeshProHelper.SetTextSafe( textContentLabel, data.textContent );
        TextMeshProHelper.SetTextSafe( scoreValueLabel, LocalizationUtil.FormatNumberWithFunction( data.score, data.function ) );

        if ( tooltipProvider && data.tooltipKey.HasTranslation() )
            tooltipProvider.SetTooltip( null, data.tooltipKey );

    }

    public void Clear()
    {
        gameObject.SetActive( false );
    }

    public struct Data
    {
        public string textContent;
        public float score;
        public ScoreModifierData.Function function;
        public string tooltipKey;

        public override string ToString()
        {
            // For Add entries the score is cast to int before pluralizing, so 2.7 reads as 2;
            // other functions use the formatted number.
            return string.Format( "TextFormat_Colon".Localize(), textContent, ( function == ScoreModifierData.Function.Add ) ? LocalizationUtil.LocalizeWithNumberPlural( "ScoreEvent_Format_AddPoints", ( int )score ) : LocalizationUtil.FormatNumberWithFunction( score, function ) );
        }
    }
}
