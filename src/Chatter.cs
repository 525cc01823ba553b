/*
 * Shows speech bubbles above characters in response to combat notifications. Attacking and trigger
 * events display at once after passing GetChatterAllowed. Other events go into a queue that a
 * coroutine drains only after a 0.2-second lull, showing just the highest-priority entry and
 * discarding the rest. During the monster turn a second coroutine picks a random character in the
 * selected room for idle chatter whenever nothing has been queued for the balance data's idle
 * time. Bubbles come from a pool of ChatterExpression objects, which hand themselves back through
 * ReleaseExpression when they finish.
 */
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;
using LansaLix;
using System.Collections;

/// <summary>
/// One pending chatter request, holding the expression type and the character who would speak it.
/// </summary>
public class ChatterQueueData
{
    public ChatterExpressionType type;
    public CharacterState character;

    public ChatterQueueData(ChatterExpressionType type, CharacterState character) { this.type = type; this.character = character; }
}

public class Chatter : MonoBehaviour, ICharacterNotifications
{
    //Combat Manager Dependancy
    [SerializeField]
    private CombatManager combatManager;
    //Room Manager Dependancy
    [SerializeField]
    private RoomManager roomManager;

    [SerializeField]
    private GameObject expressionExampleObject;
    [SerializeField]
    private DefaultChatterData[] defaultData;

    /// <summary>
    /// Static, so it switches chatter for every Chatter instance at once; both the allowance check
    /// and queueing read it.
    /// </summary>
    public static bool ChatterEnabled = true;

    private List<ChatterQueueData> chatterQueue = new List<ChatterQueueData>();
    /// <summary>
    /// Last display time per expression type, written by DisplayChatter and read by the delay check
    /// in GetChatterAllowed.
    /// </summary>
    private Dictionary<ChatterExpressionType, float> expressionTypeTimes = new Dictionary<ChatterExpressionType, float>();
    /// <summary>
    /// Updated on every enqueue; both the queue drain and idle chatter wait for time to pass since
    /// this moment.
    /// </summary>
    private float timeLastChatterQueued = 0.0f;

    /// <summary>
    /// Minimum seconds between two displays of the same type; types without an entry in
    /// GetExpressionTimeRestriction use zero.
    /// </summary>
    private float characterAddedTimeRestriction = 3f;
    private float characterAttackingTimeRestriction = 3f;

    private bool poolInitialized = false;
    private ObjectPoolPrefabs<ChatterExpression> expressionsPool = null;
    private Transform poolContainer = null;

    /// <summary>
    /// Subscribes to combat phase changes, which start and stop idle chatter; OnDestroy removes the
    /// same listener.
    /// </summary>
    void Start()
    {
        if(!poolInitialized)
        {
            InitPool();
        }
        combatManager.combatPhaseSignal.AddListener(HandleCombatPhaseChange);
    }

    void OnDestroy()
    {
        combatManager.combatPhaseSignal.RemoveListener(HandleCombatPhaseChange);
    }

    /// <summary>
    /// Creates the pool's parent object and the pool lazily, skipping each step if it already
    /// exists.
    /// </summary>
    void InitPool()
    {
        if (poolContainer == null)
        {
            poolContainer = new GameObject().transform;
            poolContainer.gameObject.name = "ChatterPool";
        }

        if (expressionsPool == null)
        {
            expressionsPool = new ObjectPoolPrefabs<ChatterExpression>(expressionExampleObject.GetComponent<ChatterExpression>(), poolContainer, 6, 3, 0);
        }
    }

    private ChatterExpression GetFreeExpression()
    {
        return expressionsPool.Retrieve();
    }

    /// <summary>
    /// Called by an expression when it finishes or its character clears it; Reset removes its
    /// listener and tweens before it goes back to the pool.
    /// </summary>
    public void ReleaseExpression(ChatterExpression chatterExpression)
    {
        chatterExpression.Reset();
        expressionsPool.Release(chatterExpression);
    }

    /// <summary>
    /// A type never shown counts as shown at time zero, so its first delay check compares the time
    /// since startup with the restriction.
    /// </summary>
    private float GetLastExpressionTime(ChatterExpressionType expressionType)
    {
        if (expressionTypeTimes.ContainsKey(expressionType))
        {
            return expressionTypeTimes[expressionType];
        }
        return 0;
    }

    private float GetExpressionTimeRestriction(ChatterExpressionType expressionType)
    {
        switch (expressionType)
        {
            case ChatterExpressionType.CharacterAdded:
                return characterAddedTimeRestriction;
            case ChatterExpressionType.CharacterAttacking:
                return characterAttackingTimeRestriction;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Hard rules come first: chatter switched off, preview or destroyed characters, the pyre
    /// heart, Hellforged variants and the SuperUltra game speed all return false.
    /// </summary>
    private bool GetChatterAllowed(ChatterExpressionType expressionType, CharacterState character)
    {
        if (!ChatterEnabled)
        {
            return false;
        }

        if (character.PreviewMode ||  character.IsDestroyed)
        {
            return false;
        }

        if (character.IsPyreHeart())
        {
            return false;
        }
        
        if (character.GetVariant() == CharacterState.Variant.Hellforged)
        {
            return false;
        }

        var saveManager = character.GetCombatManager()?.GetSaveManager();
        if (saveManager != null && saveManager.GetActiveGameSpeed() == SaveManager.GameSpeed.SuperUltra)
        {
            return false;
        }

        float lastExpressionTime = GetLastExpressionTime(expressionType);
        // For example, with a 3-second restriction and the last CharacterAdded at 10.0, a call at
        // 12.5 gives 2.5, which is not greater than 3, so this is false.
        bool MinimumDelayReached = Time.time - lastExpressionTime > GetExpressionTimeRestriction(expressionType);
        // True about half the time, drawn from the chatter random stream.
        bool WithinChance = RandomManager.Range(0f, 1f, RngId.Chatter) > 0.5f;

        //Ignore restrictions if:
        //1) the expression type is "CharacterAdded" and the character an Champion
        bool bypassRestrictions1 = (character.IsChampion() && expressionType == ChatterExpressionType.CharacterAdded);

        //1.5) the character has the Relentless status effect
        bool bypassRestrictions2 = (character.HasStatusEffect("relentless") && expressionType == ChatterExpressionType.CharacterAdded);

        // Only the character's own chatter data counts here; team default data does not satisfy
        // this check.
        bool abilityChatterData = character.GetCharacterChatterData() != null && character.GetCharacterChatterData().HasChatterData(expressionType);

        //now run the restriction tests (or not)
        return ((MinimumDelayReached && abilityChatterData && WithinChance) || bypassRestrictions1 || bypassRestrictions2);
    }

    /// <summary>
    /// The trigger argument is only read for CharacterTrigger expressions; the other types carry
    /// the OnDeath default without using it.
    /// </summary>
    void DoExpression(ChatterExpressionType expressionType, CharacterState character, CharacterTriggerData.Trigger trigger = CharacterTriggerData.Trigger.OnDeath)
    {
        if (GetChatterAllowed(expressionType, character))
        {
            //display attacking and trigger expressions immediately
            if (expressionType == ChatterExpressionType.CharacterAttacking || expressionType == ChatterExpressionType.CharacterTrigger)
            {
                DisplayChatter(expressionType, character, 0, trigger);
                return;
            }

            //all other expressions are added to a queue
            QueueChatter(expressionType, character);
        }
    }

    /// <summary>
    /// A request needs either character data or team default data, since Translate falls back to
    /// the default for the character's team.
    /// </summary>
    private void QueueChatter(ChatterExpressionType expressionType, CharacterState character)
    {
        if (!ChatterEnabled)
        {
            return ;
        }

        if (character.GetCharacterChatterData() == null && GetDefaultChatterData(character.GetTeamType()) == null)
        {
            return;
        }

        Log.Debug(LogGroups.Chatter, "QUEUEING chatter of type: {0} for Character: {1}", expressionType.ToString(), character);
        chatterQueue.Add(new ChatterQueueData(expressionType, character));
        // Only the request that makes the queue non-empty starts the drain coroutine; later
        // requests in the same burst join the one already running.
        if (chatterQueue.Count == 1)
        {
            StartCoroutine(ProcessQueuedChatter());
        }

        //Store the time the last chatter entered the queue
        timeLastChatterQueued = Time.time;
    }

    /// <summary>
    /// Polls every 0.1 seconds while requests keep arriving; once 0.2 seconds pass with no new
    /// request, one entry is shown with a 0.25-second delay and the whole queue is cleared, which
    /// ends the loop.
    /// </summary>
    private IEnumerator ProcessQueuedChatter()
    {
        while (chatterQueue.Count > 0)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(0.1f); //Wait a bit in between queued chatter

            // If time since last queued chatter is greater than .2s
            if (Time.time - timeLastChatterQueued > 0.2f)
            {
                ChatterQueueData chatterQueueData = GetTopPriorityChatterFromQueue();

                if (chatterQueueData != null)
                {
                    DisplayChatter(chatterQueueData.type, chatterQueueData.character, 0.25f);
                }
                // The queue is cleared even when every queued character was destroyed and nothing
                // was shown.
                chatterQueue.Clear();
            }
        }
    }

    private Coroutine idleChatterCoroutine = null;

    /// <summary>
    /// Runs until HandleCombatPhaseChange stops it; it has no exit of its own.
    /// </summary>
    private IEnumerator ProcessIdleChatter()
    {
        while (true)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(0.1f); //Wait a bit in between checks

            // Idle chatter only starts when nothing is pending, and QueueChatter then resets the
            // idle timer.
            if (chatterQueue.Count == 0)
            {
                // If time since last queued chatter is greater than the Idle time from combat balance data
                if (Time.time - timeLastChatterQueued > combatManager.GetBalanceData().GetAnimationTimingData().battleChatterIdleTime)
                {
                    RoomState roomState = roomManager.GetRoom(roomManager.GetSelectedRoom());

                    roomCharacters.Clear();
                    roomState.AddCharactersToList(roomCharacters, Team.Type.Heroes | Team.Type.Monsters, false);

                    if (roomCharacters.Count > 0)
                    {
                        // Any hero or monster in the selected room may be picked, each with equal
                        // chance.
                        CharacterState chatterCharacter = roomCharacters[RandomManager.Range(0, roomCharacters.Count, RngId.Chatter)];

                        if (chatterCharacter.GetCharacterChatterData() == null || 
                            !chatterCharacter.GetCharacterChatterData().HasIdleExpressions())
                        {
                            // Falls back to the team's default data; if that has no idle lines
                            // either, the check repeats on the next tick.
                            if (!GetDefaultChatterData(chatterCharacter.GetTeamType()).HasIdleExpressions())
                            {
                                //no chatter data. Try again.
                                continue;
                            }
                        }


                        // Idle chatter goes straight to the queue, skipping the random chance and
                        // delay checks of GetChatterAllowed.
                        QueueChatter(ChatterExpressionType.CharacterIdle, chatterCharacter);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Idle chatter runs only during the monster turn; any other phase stops the running coroutine.
    /// </summary>
    void HandleCombatPhaseChange(CombatManager.Phase phase)
    {
        if (phase == CombatManager.Phase.MonsterTurn)
        {
            idleChatterCoroutine = StartCoroutine(ProcessIdleChatter());
        }
        else if (phase != CombatManager.Phase.MonsterTurn && idleChatterCoroutine != null)
        {
            StopCoroutine(idleChatterCoroutine);
            idleChatterCoroutine = null;
        }
    }

    /// <summary>
    /// Scans the queue once in order: the first living champion wins, then the first living
    /// relentless character being added, then the first living entry. Returns null when every
    /// queued character is destroyed.
    /// </summary>
    private ChatterQueueData GetTopPriorityChatterFromQueue()
    {
        ChatterQueueData championEntry = null;
        ChatterQueueData relentlessEntry = null;
        ChatterQueueData defaultEntry = null;

        for(int i=0; i<chatterQueue.Count; i++)
        {
            ChatterQueueData entry = chatterQueue[i];
            CharacterState queuedCharacterState = entry.character;

            if (queuedCharacterState.IsDestroyed)
            {
                continue;
            }

            //Champion Characters have priority
            if(championEntry == null && queuedCharacterState.IsChampion())
            {
                championEntry = entry;
            }

            //Relentless Characters have emojo after Champion characters
            if (relentlessEntry == null && entry.type == ChatterExpressionType.CharacterAdded &&
                queuedCharacterState.HasStatusEffect("relentless"))
            {
                relentlessEntry = entry;
            }

            if(defaultEntry == null)
            {
                defaultEntry = entry;
            }
        }

        return championEntry ?? relentlessEntry ?? defaultEntry;
    }

    /// <summary>
    /// An empty translation shows nothing and leaves the type's last display time unchanged, so a
    /// failed attempt does not delay the next one.
    /// </summary>
    private void DisplayChatter(ChatterExpressionType expressionType, CharacterState character, float delay = 0.25f, CharacterTriggerData.Trigger trigger = CharacterTriggerData.Trigger.OnDeath)
    {
        string translatedText = Translate(expressionType, character.GetTeamType(), character.GetCharacterChatterData(), trigger);
        if (translatedText.Length > 0)
        {
            var newExpression = GetFreeExpression();
            newExpression.Express(this, expressionType, character, delay, translatedText);

            // Recording the time here is what makes the per-type delay in GetChatterAllowed apply.
            expressionTypeTimes[expressionType] = Time.time;

            Log.Debug(LogGroups.Chatter, "SHOWING chatter of type: {0} for Character: {1}", expressionType.ToString(), character);
        }
    }

    /// <summary>
    /// Uses the character's own data when present, otherwise the default for its team; with
    /// neither, or an unlisted type, returns an empty string.
    /// </summary>
    private string Translate(ChatterExpressionType expressionType, Team.Type teamType, CharacterChatterData characterChatterData, CharacterTriggerData.Trigger trigger = CharacterTriggerData.Trigger.OnDeath)
    {
        if (characterChatterData == null)
        {
            characterChatterData = GetDefaultChatterData(teamType);
        }

        if (characterChatterData != null)
        {
            switch (expressionType)
            {
                case ChatterExpressionType.CharacterAdded:
                    return characterChatterData.GetCharacterAddedExpression();
                case ChatterExpressionType.CharacterAttacking:
                    return characterChatterData.GetCharacterAttackingExpression();
                case ChatterExpressionType.CharacterSlayed:
                    return characterChatterData.GetCharacterSlayedExpression();
                case ChatterExpressionType.CharacterIdle:
                    return characterChatterData.GetCharacterIdleExpression();
                case ChatterExpressionType.CharacterTrigger:
                    return characterChatterData.GetCharacterTriggerExpression(trigger);
            }
        }
            
        return "";
    }

    #region ICharacterNotifications implementation
    public IEnumerator CharacterAdded(CharacterState character, CardState fromCard)
    {
        DoExpression(ChatterExpressionType.CharacterAdded, character);
        yield break;
    }

    /// <summary>
    /// A removed character's pending requests are dropped so the queue does not later show chatter
    /// for it.
    /// </summary>
    public IEnumerator CharacterRemoved(CharacterState character, SpawnPoint usedPoint)
    {
        ClearCharacterChatter(character);
        yield break;
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries that are still to be checked.
    /// </summary>
    public void ClearCharacterChatter(CharacterState character)
    {
        for (int i = chatterQueue.Count - 1; i >= 0; i--)
        {
            ChatterQueueData ChatterQueueData = chatterQueue[i];
            if (ChatterQueueData.character == character)
            {
                chatterQueue.RemoveAt(i);
            }
        }
    }

    public IEnumerator NoMoreHeroes()
    {
        yield break;
    }

    public void CharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, bool spawnEffect)
    {
        //nothing to see here. Move along, Citizen!
    }

    public void CharacterAttacking(CharacterState character)
    {
        DoExpression(ChatterExpressionType.CharacterAttacking, character);
    }

    public void CharacterSlayed(CharacterState character)
    {
        DoExpression(ChatterExpressionType.CharacterSlayed, character);
    }

    public void CharacterTrigger(CharacterState character, CharacterTriggerData.Trigger trigger)
    {
        DoExpression(ChatterExpressionType.CharacterTrigger, character, trigger);
    }
    #endregion

    /// <summary>
    /// Returns the data of the first entry whose team matches exactly, or null if none does.
    /// </summary>
    private CharacterChatterData GetDefaultChatterData(Team.Type team)
    {
        for (int i = 0; i < defaultData.Length; i++)
        {
            if (defaultData[i].team == team)
            {
                return defaultData[i].chatterData;
            }
        }
        return null;
    }
    /// <summary>
    /// Reused by idle chatter and cleared before each fill, so the room's characters are gathered
    /// without a new list each time.
    /// </summary>
    private List<CharacterState> roomCharacters = new List<CharacterState>();
}
