/*
 * Exposes run state to Ink stories as external functions and supplies text insertions to
 * localization. BindInkMethods registers each handler under a fixed Ink function name and replaces
 * any earlier binding of that name. Initialize must supply the SaveManager and RelicManager before
 * the handlers run, because every handler except the class getters dereferences them directly.
 * SetTextInsertion fills a tag-to-text map. GetLocalizationParameterValue reads that map when this
 * object is used as the parameter context, which is what LocalizeText passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ink.Runtime;
using LansaLix;
using LansaLix.Logging;

public class InkStateInspector : ILocalizationParameterContext
{
    private InkStateData _stateData;
    /// <summary>
    /// Named card filters that CardsAvailableWithFilter searches.
    /// </summary>
    private List<CardUpgradeMaskData> _filters;
    /// <summary>
    /// Merge rewards that CardsAvailableForMerge searches by name.
    /// </summary>
    private List<SpellMergeRewardData> _spellMergeRewards;
    /// <summary>
    /// Tag-to-text map. SetTextInsertion writes it with lowercased tags, and
    /// GetLocalizationParameterValue reads it.
    /// </summary>
    private Dictionary<string, string> _insertionText;
    /// <summary>
    /// Matches either a comma followed by the word and (group And) or a bare comma with trailing
    /// whitespace (group Comma). The And alternative is tried first, so ", and " is consumed as one
    /// separator.
    /// </summary>
    private static readonly Regex RegexComma = new(@"(?i)(?<And>,\s*and\s+)|(?<Comma>,\s*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Names under which the handlers are bound, so an Ink story must call the functions by exactly
    /// these strings.
    /// </summary>
    private const string GET_CLASS_FUNCTION_NAME = "GetClassName";
    private const string GET_CLASS_ID_FUNCTION_NAME = "GetClassId";
    private const string GET_SUBCLASS_ID_FUNCTION_NAME = "GetSubClassId";
    private const string HAS_ITEM_FUNCTION_NAME = "HasItem";
    private const string GET_ITEM_COUNT_FUNCTION_NAME = "GetItemCount";
    private const string GET_CURRENT_HEALTH_NAME = "GetTrainHealth";
    private const string GET_CURRENT_GOLD_NAME = "GetGold";
    private const string CARDS_AVAILABLE_WITH_FILTER = "CardsAvailableWithFilter";
    private const string CARDS_AVAILABLE_FOR_MERGE = "CardsAvailableForMerge";
    private const string LOCALIZE_COMMAS = "LocalizeCommas";
    private const string LOCALIZE_TEXT = "LocalizeText";
    private const string SET_TEXT_INSERTION = "SetTextInsertion";
    private const string IS_CLASS_UNLOCKED = "IsClassUnlocked";
    private const string NUM_CLASSES_UNLOCKED = "GetNumClassesUnlocked";

    /// <summary>
    /// Null until Initialize sets them; only the class-name getters tolerate that.
    /// </summary>
    private SaveManager _saveManager;
    private RelicManager _relicManager;

    /// <summary>
    /// Keeps the given filter and reward lists; the insertion map starts empty.
    /// </summary>
    public InkStateInspector(List<CardUpgradeMaskData> filters, List<SpellMergeRewardData> spellMergeRewards)
    {
        _stateData = new InkStateData();
        _filters = filters;
        _spellMergeRewards = spellMergeRewards;
        _insertionText = new Dictionary<string, string>();
    }

    /// <summary>
    /// May run again on a story that is already bound. The three class getters take no arguments
    /// and use the typed binding, while the rest receive Ink's raw argument array.
    /// </summary>
    public void BindInkMethods(Story inkStory) 
    {
        BindInkMethodOnce(inkStory, GET_CLASS_FUNCTION_NAME, GetClassName);
        BindInkMethodOnce(inkStory, GET_CLASS_ID_FUNCTION_NAME, GetClassId);
        BindInkMethodOnce(inkStory, GET_SUBCLASS_ID_FUNCTION_NAME, GetSubclassId);
        BindInkMethodOnceGeneral(inkStory, HAS_ITEM_FUNCTION_NAME, HasItem);
        BindInkMethodOnceGeneral(inkStory, GET_ITEM_COUNT_FUNCTION_NAME, GetItemCount);
        BindInkMethodOnceGeneral(inkStory, GET_CURRENT_HEALTH_NAME, GetCurrentTrainHealth);
        BindInkMethodOnceGeneral(inkStory, GET_CURRENT_GOLD_NAME, GetCurrentGold);
        BindInkMethodOnceGeneral(inkStory, CARDS_AVAILABLE_WITH_FILTER, CardsAvailableWithFilter);
        BindInkMethodOnceGeneral(inkStory, CARDS_AVAILABLE_FOR_MERGE, CardsAvailableForMerge);
        BindInkMethodOnceGeneral(inkStory, LOCALIZE_COMMAS, LocalizeCommas);
        BindInkMethodOnceGeneral(inkStory, LOCALIZE_TEXT, LocalizeText);
        BindInkMethodOnceGeneral(inkStory, SET_TEXT_INSERTION, SetTextInsertion);
        BindInkMethodOnceGeneral(inkStory, IS_CLASS_UNLOCKED, IsClassUnlocked);
        BindInkMethodOnceGeneral(inkStory, NUM_CLASSES_UNLOCKED, GetNumClassesUnlocked);
    }
    /// <summary>
    /// Must run before Ink evaluates any bound handler that touches these managers.
    /// </summary>
    public void Initialize(SaveManager saveManager, RelicManager relicManager) 
    {
        _saveManager = saveManager;
        _relicManager = relicManager;
    }
    /// <summary>
    /// Clears only the per-story class data; insertion texts and managers are kept.
    /// </summary>
    public void Reset() 
    {
        _stateData.Reset();
    }

    /// <summary>
    /// Binds a parameterless function whose return value Ink receives.
    /// </summary>
    private void BindInkMethodOnce(Story inkStory, string funcName, Func<object> func) 
    {
        //Unbind any functions already bound under the same name
        inkStory.TryUnbindExternalFunction(funcName);
        inkStory.BindExternalFunction(funcName, func);
    }

    /// <summary>
    /// Binds a function that receives Ink's arguments as an object array and validates them itself.
    /// </summary>
    private void BindInkMethodOnceGeneral(Story inkStory, string funcName, Story.ExternalFunction func) 
    {
        //Unbind any functions already bound under the same name
        inkStory.TryUnbindExternalFunction(funcName);
        inkStory.BindExternalFunctionGeneral(funcName, func);
    }

    /// <summary>
    /// Falls back to a fixed placeholder when the save manager, main class or title is null.
    /// </summary>
    string GetClassName()
    {
        return _saveManager?.GetMainClass()?.GetTitle() ?? "NO_CLASS_NAME";
    }

    /// <summary>
    /// Returns the main class's story ID, the same kind of ID IsClassUnlocked compares against, or
    /// a placeholder.
    /// </summary>
    string GetClassId()
    {
        return _saveManager?.GetMainClass()?.GetStoryID() ?? "NO_CLASS_ID";
    }
    
    /// <summary>
    /// Uses the same placeholder as GetClassId when no subclass is set.
    /// </summary>
    string GetSubclassId()
    {
        return _saveManager?.GetSubClass()?.GetStoryID() ?? "NO_CLASS_ID";
    }

    /// <summary>
    /// True when GetItemCount finds at least one matching relic or card. Invalid arguments are
    /// logged and return false.
    /// </summary>
    object HasItem(object[] args)
    {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string)) 
        {
            Log.Error(LogGroups.Ink, "Could not perform function HasItem with arguments: {0}", args);
            return false;
        }

        // Passes the same argument array on, so GetItemCount repeats the validation.
        return ((int)GetItemCount(args)) > 0;
    }

    /// <summary>
    /// Counts relics first and falls back to cards, so relics win whenever any exist. With 2 relics
    /// and 3 cards the result is 2; with 0 relics and 3 cards it is 3.
    /// </summary>
    object GetItemCount(object[] args)
    {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string)) 
        {
            Log.Error(LogGroups.Ink, "Could not perform function GetItemCount with arguments: {0}", args);
            return 0;
        }

        int result = 0;

        result = _saveManager.GetRelicCount((string)args[0]);
        if (result > 0) { return result; }
        
        result = _saveManager.GetCardCount((string)args[0]);
        return result;
    }

    /// <summary>
    /// Reports 1 whenever the relic manager has any "fragile" pyre status effect, and otherwise the
    /// save's tower HP. Arguments are ignored.
    /// </summary>
    object GetCurrentTrainHealth(object[] args)
    {
        if(_relicManager.GetPyreStatusEffectCount("fragile") > 0)
        {
            return 1;
        }

        return _saveManager.GetTowerHP();
    }
        
    /// <summary>
    /// Returns the save's gold and ignores its arguments.
    /// </summary>
    object GetCurrentGold(object[] args)
    {
        return _saveManager.GetGold();
    }

    /// <summary>
    /// Returns true when at least one deck card passes the named CardUpgradeMaskData filter. Bad
    /// arguments and unknown filter names also return true after logging, so an error reads as
    /// cards being available.
    /// </summary>
    object CardsAvailableWithFilter(object[] args)
    {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string)) 
        {
            Log.Error(LogGroups.Ink, "Could not perform function CardsAvailableWithFilter with arguments: {0}", args);
            return true;
        }

        string filterName = (string)args[0];

        // Takes the first filter whose GetName equals the argument exactly; the comparison is
        // case-sensitive.
        CardUpgradeMaskData filter = null;
        foreach(CardUpgradeMaskData cuMaskData in _filters)
        {
            if(filterName.Equals(cuMaskData.GetName()))
            {
                filter = cuMaskData;
                break;
            }
        }

        if(filter == null)
        {
            Log.Error(LogGroups.Ink, "Could not perform function CardsAvailableWithFilter with filter: {0}", filterName);
            return true;
        }

        List<CardState> deckCards = _saveManager.GetDeckState();
        int numAvailableCards = 0;
        foreach (CardState deckCard in deckCards)
        {
            if (filter.FilterCard(deckCard, _relicManager)) 
            {
                numAvailableCards++;
            }
        }

        return numAvailableCards > 0;
    }

    /// <summary>
    /// Finds a SpellMergeRewardData by name and checks that the deck holds at least numCardsToMerge
    /// cards passing the filter that the reward builds. With numCardsToMerge 2, one matching card
    /// gives false and two give true. As in CardsAvailableWithFilter, bad input returns true after
    /// logging.
    /// </summary>
    object CardsAvailableForMerge(object[] args)
    {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string)) 
        {
            Log.Error(LogGroups.Ink, "Could not perform function CardsAvailableForMerge with arguments: {0}", args);
            return true;
        }

        string rewardName = (string)args[0];

        SpellMergeRewardData reward = null;
        foreach(SpellMergeRewardData mergeReward in _spellMergeRewards)
        {
            if(rewardName.Equals(mergeReward.name))
            {
                reward = mergeReward;
                break;
            }
        }

        if(reward == null)
        {
            Log.Error(LogGroups.Ink, "Could not perform function CardsAvailableForMerge with Reward Name: {0}", rewardName);
            return true;
        }

        // The reward builds its filter from the save and relic state at call time.
        CardUpgradeMaskData filter = reward.CreateInitialFilter(_saveManager, _relicManager);

        List<CardState> deckCards = _saveManager.GetDeckState();
        int numAvailableCards = 0;
        foreach (CardState deckCard in deckCards)
        {
            if (filter.FilterCard(deckCard, _relicManager)) 
            {
                numAvailableCards++;
            }
        }

        return numAvailableCards >=  reward.numCardsToMerge;
    }

    /// <summary>
    /// Splits a comma-separated list into items and rebuilds it with
    /// LocalizationUtil.FormatListWithCommas. For "A, B, and C" the matches are ", " and ", and ",
    /// which give parts "A", "B" and "C" with hasAnd true. Text without any comma is returned
    /// unchanged, and bad arguments return an empty string.
    /// </summary>
    object LocalizeCommas(object[] args)
    {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string)) 
        {
            Log.Error(LogGroups.Ink, "Could not perform function LocalizeCommas with arguments: {0}", args);
            return string.Empty;
        }

        string text = (string)args[0];

        MatchCollection matches = RegexComma.Matches(text);
        if (matches.Count == 0)
        {
            return text;
        }

        var strParts = new List<string>(8);

        // Add the string from the beginning to the first match
        strParts.Add(text[..matches[0].Index]);

        // Becomes true if any separator contained "and", even if only one did.
        bool hasAnd = false;
        for (var i = 0; i < matches.Count; ++i)
        {
            var match = matches[i];
            hasAnd |= match.Groups["And"].Success;
            
            // All string parts are the strings between the regex matches. We could include matches too, since it could facilitate localizing,
            // but then that would have to be done through Ink anyway, and would probably yield less good results than a fixed system inside the regex processor.
            var startIndex = match.Index + match.Length;
            // The last part runs to the end of the text, so "A, B," gives a final empty part. A
            // leading comma likewise gives an empty first part.
            var nextMatchIndex = i + 1 < matches.Count ? matches[i + 1].Index : text.Length;
            strParts.Add(text[startIndex..nextMatchIndex]);
        }

        return LocalizationUtil.FormatListWithCommas(strParts, hasAnd);
    }
    /// <summary>
    /// Localizes the single string argument through LocalizeInk, passing this inspector as the
    /// parameter context that supplies insertion values.
    /// </summary>
    object LocalizeText(object[] args)
    {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string)) 
        {
            Log.Error(LogGroups.Ink, "Could not perform function LocalizeText with arguments: {0}", args);
            return string.Empty;
        }

        string translatedText = ((string)args[0]).LocalizeInk(this);
        return translatedText;
    }
    /// <summary>
    /// Stores a value under a tag for later localization. Tags are lowercased, so "Name" and "name"
    /// share one key and the last call wins. The function always returns an empty string as its Ink
    /// result.
    /// </summary>
    object SetTextInsertion(object[] args)
    {
        // Both the tag and the value must be strings.
        if (args == null || args.Length < 2 || args[0].GetType() != typeof(string) || args[1].GetType() != typeof(string)) 
        {
            Log.Error(LogGroups.Ink, "Could not perform function SetTextInsertion with arguments: {0}", args);
            return string.Empty;
        }

        string insertionTag = (string)args[0];
        string insertionValue = (string)args[1];

        _insertionText[insertionTag.ToLowerInvariant()] = insertionValue;
        return string.Empty;
    }

    /// <summary>
    /// Finds the class whose story ID equals the argument, then decides in this order. It returns
    /// false if the class needs a DLC not enabled for this run, true in any multiplayer run, and
    /// otherwise the save's unlock status. Unknown IDs and bad arguments are logged and return
    /// false.
    /// </summary>
    object IsClassUnlocked(object[] args)
    {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string))
        {
            Log.Error(LogGroups.Ink, "Could not perform function IsClassUnlocked with arguments: {0}", args);
            return false;
        }

        string classStoryId = (string)args[0];

        List<ClassData> allClassDatas = _saveManager.GetBalanceData().GetClassDatas();
        ClassData classData = null;
        foreach (ClassData tCurClassData in allClassDatas)
        {
            if (classStoryId.Equals(tCurClassData.GetStoryID()))
            {
                classData = tCurClassData;
                break;
            }
        }

        if (classData == null)
        {
            Log.Error(LogGroups.Ink, "Could find ClassData in IsClassUnlocked with arguments: {0}", args);
            return false;
        }

        // The DLC check comes first, so even a multiplayer run reports a class as locked when its
        // DLC is off.
        if(classData.GetRequiredDlc() != DLC.None)
        {
            if (!_saveManager.GetStartingConditions().EnabledDlcs.Contains(classData.GetRequiredDlc()))
            {
                return false;
            }
        }

        if(_saveManager.IsMultiplayerRun())
        {
            return true;
        }

        return _saveManager.IsUnlocked(classData);
    }

    /// <summary>
    /// Counts every class in the balance data for multiplayer runs, and otherwise only the classes
    /// the save reports as unlocked. Arguments are ignored.
    /// </summary>
    object GetNumClassesUnlocked(object[] args)
    {
        if(_saveManager.IsMultiplayerRun())
        {
            return _saveManager.GetBalanceData().GetClassDatas().Count;
        }
        return _saveManager.GetBalanceData().GetClassDatas().Where(c => _saveManager.IsUnlocked(c)).ToList().Count;
    }


    /// <summary>
    /// Resolves localization parameters of the form "inkinsert:tag". Matching is case-insensitive
    /// and the tag is trimmed, so "InkInsert: Name " looks up "name". Other parameters return null,
    /// and so does an unset tag, after logging.
    /// </summary>
    public string GetLocalizationParameterValue(string param)
    {
        var insertionTextPrefix = "inkinsert:";

        // Lowercasing here matches the lowercased keys that SetTextInsertion stores.
        param = param.ToLowerInvariant();

        if (!param.StartsWith(insertionTextPrefix))
        {
            return null;
        }

        var tag = param[insertionTextPrefix.Length..].Trim();

        if (!_insertionText.TryGetValue(tag, out var text))
        {
            Log.Error(LogGroups.Localization, $"InkStateInspector.GetLocalizationParameterValue: Failed to find text for tag [{tag}] (from param [{param}])");
            return null;
        }

        return text;
    }

    /// <summary>
    /// Insertions carry no plural amount, so this always returns null.
    /// </summary>
    public int? GetLocalizationParameterPluralAmount(string param)
    {
        return null;
    }
}
