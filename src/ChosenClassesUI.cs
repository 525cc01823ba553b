/*
 * Shows icons for a run's main class and subclass, plus an exile marker for each whose champion
 * index is above zero. It also builds one tooltip per class with its title, level and champion
 * option. Initialize pulls all six values from the save. Set can also be called directly, and its
 * champion indices default to 0.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChosenClassesUI : MonoBehaviour
{
    [SerializeField]
    private Image mainClassIcon;

    [SerializeField]
    private Image subClassIcon;
    
    [SerializeField]
    private Image mainExileIndicator;
    
    [SerializeField]
    private Image subExileIndicator;

    [SerializeField, LocalizedTextKey]
    private string mainClassTooltipTitleKey;

    [SerializeField, LocalizedTextKey]
    private string subClassTooltipTitleKey;

    [SerializeField, LocalizedTextKey]
    private string classDetailsKey;
    
    private TooltipProviderComponent tooltipProvider;


    private IGameUIComponent _selectableUI;
    /// <summary>
    /// Cached lazily; GetComponent is tried again on each access while the result is still null.
    /// </summary>
    public IGameUIComponent SelectableUI => _selectableUI ?? ( _selectableUI = GetComponent<IGameUIComponent>() );

    public void Initialize(SaveManager saveManager)
    {
        Set(saveManager.GetMainClass(), saveManager.GetSubClass(), saveManager.GetStartingConditionsMainClassLevel(), saveManager.GetStartingConditionsSubClassLevel(), saveManager.GetMainChampionIndex(), saveManager.GetSubChampionIndex());
    }
    
    public void Set(ClassData mainClass, ClassData subClass, int mainClassLevel, int subClassLevel, int mainChampionIndex = 0, int subChampionIndex = 0)
    {
        mainClassIcon.sprite = mainClass?.GetIcon();
        subClassIcon.sprite = subClass?.GetIcon();
        // A null class leaves its image disabled instead of showing an empty sprite.
        mainClassIcon.enabled = mainClass != null;
        subClassIcon.enabled = subClass != null;
        mainExileIndicator.enabled = mainChampionIndex > 0;
        subExileIndicator.enabled = subChampionIndex > 0;

        // The tooltip provider is looked up on the first Set. If the object has none, tooltips are
        // skipped entirely.
        tooltipProvider = tooltipProvider ?? GetComponent<TooltipProviderComponent>();

        if (tooltipProvider != null)
        { 
            tooltipProvider.ClearTooltips();
            // The classDetailsKey text receives the level as {0} and the champion option text as
            // {1}. With a null class the title part is empty, so the text starts with the newline.
            string mainClassDetail = mainClass?.GetTitle() + "\n" + string.Format(classDetailsKey.Localize(), mainClassLevel, GetChampionOptionText(mainChampionIndex));
            tooltipProvider.AddTooltip(new TooltipContent(mainClassTooltipTitleKey.Localize(), mainClassDetail, mainClass?.GetIcon(), iconPosition: TooltipUI.IconPosition.Content));
            string subClassDetail = subClass?.GetTitle() + "\n" + string.Format(classDetailsKey.Localize(), subClassLevel, GetChampionOptionText(subChampionIndex));
            tooltipProvider.AddTooltip(new TooltipContent(subClassTooltipTitleKey.Localize(), subClassDetail, subClass?.GetIcon(), iconPosition: TooltipUI.IconPosition.Content));
        }
    }

    /// <summary>
    /// Index 0 maps to the default option text, and every other index maps to the exile text.
    /// </summary>
    private string GetChampionOptionText(int championIndex)
    {
        return (championIndex == 0 ? "ChampionOption_Default" : "ChampionOption_Exile").Localize();
    }
    
}
