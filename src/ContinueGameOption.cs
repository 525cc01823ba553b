/*
 * Shows or hides the continue-game entry for one run type, depending on whether the save holds a
 * run of that type, and fills its child widgets from that save when it does. Initialize switches
 * the save manager to this run type before any widget reads from it. Data that depends on the
 * active run type, such as the win streak, therefore comes from the run shown here.
 */
using LansaLix;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public sealed class ContinueGameOption : GameModeOption
{
    [SerializeField]
    private ChosenClassesUI classesUI;

    [SerializeField]
    private ChallengeCovenantUI covenantUI;

    [SerializeField]
    private RunDistanceDisplay distanceUI;

    [SerializeField]
    private WinStreakUI winStreakUI;

    [SerializeField]
    private GameObject crystalHudRoot;

    [SerializeField]
    private CrystalHudCountUI crystalHudCountUI;

    [SerializeField]
    private LayoutGroup mutatorRoot;

    [SerializeField]
    private GameObject noSavedGamePlaceholder;

    [SerializeField]
    private SpriteSwapper mapScreenshot;

    public void Initialize(SaveManager saveManager, RunType runType)
    {
        var runExists = saveManager.HasRun(runType);

        // The option and its placeholder are always toggled oppositely, so exactly one of them is
        // visible.
        gameObject.SetActive(runExists);

        noSavedGamePlaceholder.SetActive(!runExists);

        if(runExists)
        {
            // This must precede the refresh calls below, because GetWinStreakDataForActiveRunType
            // and possibly the other reads depend on the active run type.
            saveManager.SetActiveRunType(runType);

            classesUI.OrNull()?.Initialize(saveManager);
            covenantUI.OrNull()?.Refresh(saveManager);
            distanceUI.OrNull()?.Refresh(saveManager);
            winStreakUI.OrNull()?.Refresh(saveManager.GetWinStreakDataForActiveRunType());
            crystalHudCountUI.OrNull()?.Refresh(saveManager, true);
            // The crystal root follows the count widget's own active state after its Refresh; when
            // the count widget is missing, the root is hidden.
            crystalHudRoot.OrNull()?.SetActive(crystalHudCountUI.OrNull()?.gameObject.activeSelf ?? false);

            var activeMutators = saveManager.GetMutators().Select(m => (RelicState)m);

            // Mutators are cast to RelicState so the relic icon list can render them, and each
            // icon it creates is given the status effect manager.
            mutatorRoot.PopulateViewList<RelicState, RelicIconUI>(activeMutators.ToList()).ForEach(ui => ui.SetStatusEffectManager(StatusEffectManager.Instance));

            mapScreenshot.SetSprite(saveManager.GetCurrentDistance());
        }
    }
}
