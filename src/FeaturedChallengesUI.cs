/*
 * Fetches the featured custom challenges, groups them into one section per category, and builds
 * the section views under the layout. LoadFeaturedChallenges stores the managers, clears old
 * sections and shows the spinner before the request. The response handlers use the stored managers
 * and do nothing unless the overview screen is still active. The spinner's visibility also decides
 * whether a default selectable is offered.
 */
using LansaLix;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using FeaturedChallengesSectionData = FeaturedChallengesSection.Data;

public class FeaturedChallengesUI : MonoBehaviour
{
    [SerializeField] private VerticalLayoutGroup layout;
    [SerializeField] private Spinner spinner;

    private List<FeaturedChallengesSection> sections = new List<FeaturedChallengesSection>();

    private SaveManager saveManager;
    private ScreenManager screenManager;

    public IGameUIComponent GetDefaultGameUISelectable(IGameUIComponent fallbackUI)
    {
        // While loading, nothing is offered for selection; the success handler calls
        // SelectDefaultGameObject once sections exist.
        if (spinner.IsActive)
        {
            return null;
        }

        return sections.GetValueOrDefault(0)?.GetDefaultGameUISelectable() ?? fallbackUI;
    }

    public void LoadFeaturedChallenges(SaveManager saveManager, ScreenManager screenManager)
    {
        this.saveManager = saveManager;
        this.screenManager = screenManager;

        // Old sections are removed before the request, so only the spinner shows until a response
        // arrives.
        GameObjectUtil.ClearViewList<FeaturedChallengesSection>(layout);
        spinner.Toggle(true);

        // Character-campaign challenges are asked for only when Hellforged can be used when
        // starting a run.
        HadesNetworkCaller.GetFeaturedCustomChallenges(HandleChallengeDataArray, HandleError, logSignal: true, includeCharacterCampaign: saveManager.IsDlcAvailableWhenStartingRun(DLC.Hellforged));
    }

    private void HandleChallengeDataArray(ChallengeDataArray challengeDataArray)
    {
        if (screenManager != null && screenManager.GetScreenActive(ScreenName.ChallengeOverview))
        {
            GameObjectUtil.OrNull(spinner)?.Toggle(false);

            if (layout != null)
            {
                var challengesByCategory = new Dictionary<ChallengeData.Category, FeaturedChallengesSectionData>();
                foreach (ChallengeData challengeData in challengeDataArray.GetChallengeDatas())
                {
                    // Category names are matched to the enum without regard to case; challenges
                    // whose category doesn't parse are silently left out.
                    if (Enum.TryParse(challengeData.GetCategory(), ignoreCase: true, out ChallengeData.Category category))
                    {
                        if (!challengesByCategory.ContainsKey(category))
                        {
                            challengesByCategory.Add(category, new FeaturedChallengesSectionData
                            {
                                category = category,
                                challenges = new List<ChallengeData>(),
                            });
                        }

                        challengesByCategory[category].challenges.Add(challengeData);
                    }
                }

                var dataCollection = new List<FeaturedChallengesSectionData>();
                // Sections follow the enum's declaration order, not the response order, and
                // categories with no challenges get no section.
                foreach (ChallengeData.Category category in System.Enum.GetValues(typeof(ChallengeData.Category)))
                {
                    if (challengesByCategory.TryGetValue(category, out var data))
                    {
                        dataCollection.Add(data);
                    }
                }

                sections = GameObjectUtil.PopulateViewList<FeaturedChallengesSectionData, FeaturedChallengesSection, SaveManager>(layout, dataCollection, saveManager);
            }

            // The default selectable changes once sections exist, so selection is re-applied.
            screenManager.SelectDefaultGameObject();
        }
    }

    private void HandleError(LansaLix.Networking.NetworkErrorInformation error)
    {
        if (screenManager != null && screenManager.GetScreenActive(ScreenName.ChallengeOverview))
        {
            // The fallback key is used when the server supplies no key of its own.
            string localizationKey = error.GetResponseLocalizationKey("Message_ChallengeRecentLoadFailed");
            screenManager.ShowNotificationDialog(localizationKey.Localize());
            GameObjectUtil.OrNull(spinner)?.Toggle(false);
        }
    }
}
