/*
 * Shows one enemy portrait in the battle intro. Set puts the character's sprite on both an image
 * and its shadow at native size, places them by an offset and rebuilds the hover tooltips. Null
 * character data or a missing sprite hides the object and its tooltip provider, as Clear does.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleIntroEnemy : MonoBehaviour
{
	[SerializeField]
	private RectTransform offsetRoot;
	[SerializeField]
	private Image image;
	[SerializeField]
	private Image shadow;
	[SerializeField]
	private TooltipProviderComponent tooltipProvider;

	public void Set( CharacterData characterData, Vector2 offset, RelicManager relicManager, StatusEffectManager statusEffectManager )
	{
		Sprite sprite = characterData?.GetSprite();
		gameObject.SetActive( sprite != null );
		tooltipProvider.gameObject.SetActive( sprite != null );
		if ( sprite != null )
		{
			image.sprite = sprite;
			image.SetNativeSize();
			shadow.sprite = sprite;
			shadow.SetNativeSize();
			offsetRoot.anchoredPosition = offset;

			// Generate Tooltips
			tooltipProvider.ClearTooltips();
			// Tooltips are cleared first so that repeated Set calls replace them instead of adding
			// more, and stat adjustments from the relic manager feed the preview text.
			var enemyStatAdjustment = relicManager.GetEnemyStatAdjustmentsFromCovenants(characterData);
			IReadOnlyCollection<TooltipContent> tooltips = TooltipGenerator.GetCharacterPreviewTooltips(characterData, statusEffectManager, enemyStatAdjustment);
			foreach ( TooltipContent tooltip in tooltips )
			{
				tooltipProvider.AddTooltip( tooltip );
			}
		}
	}

	public void Clear()
	{
		gameObject.SetActive( false );
		tooltipProvider.gameObject.SetActive(false);
	}
}
