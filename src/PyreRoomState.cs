/*
 * Runs the pyre room: it owns the pyre heart character, spawned through MonsterManager, and keeps
 * its attack and HP in step with SaveManager. Setup caches damage and HP and subscribes to the HP
 * and gold signals. CreatePyreHeart must run after Setup, since it reads those cached values and
 * monsterManager. Gold changes recompute the heart's damage and HP signals update its health.
 * Armor status changes go to combatManager.pyreArmorChangedSignal. OnDestroy unsubscribes and
 * destroys the heart.
 */
using System.Collections;
using LansaLix;
using LansaLix.Audio;
using UnityEngine;

public sealed class PyreRoomState : RoomState
{
    [Header("Pyre Room State Fields")]
    [SerializeField]
    private CharacterData _startingCharacter;

    [SerializeField]
    private GameObject _crystalObject;

    [SerializeField]
    private VFXData _pyreDestructionVFX;

    private CharacterState pyreHeart;
    private CombatManager combatManager;
    private MonsterManager monsterManager;

    /// <summary>
    /// Filled in Setup, before the heart exists, and applied in CreatePyreHeart.
    /// </summary>
    private int cachedPyreDamage;
    private int cachedPyreHP;
    private int cachedPyreMaxHP;

    public override bool GetIsPyreRoom()
    {
        return true;
    }

    public CharacterState GetPyreHeart()
    {
        return pyreHeart;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removes the listeners added in Setup so the signals stop calling into this destroyed
        // room.
        if (saveManager != null)
        {
            saveManager.pyreHPChangedSignal.RemoveListener(SynchronizeHP);
            saveManager.goldChangedSignal.RemoveListener(HandleGoldChanged);
        }

        // The heart's GameObject belongs to this room and is destroyed with it.
        if (pyreHeart != null && pyreHeart.gameObject != null)
        {
            Destroy(pyreHeart.gameObject);
        }

        pyreHeart = null;
    }

    public override void Setup(
        CombatManager combatManager,
        SaveManager saveManager,
        MonsterManager monsterManager,
        PreferencesManager preferencesManager,
        RoomData roomData,
        RoomUI roomUI,
        SpawnPointUI spawnPointUIPrefab,
        GameObject setPlacementPreviewUnselectedPrefab,
        GameObject setPlacementPreviewSelectedPrefab)
    {
        base.Setup(combatManager, saveManager, monsterManager, preferencesManager, roomData, roomUI,
            spawnPointUIPrefab,
            setPlacementPreviewUnselectedPrefab, setPlacementPreviewSelectedPrefab);

        this.combatManager = combatManager;
        this.monsterManager = monsterManager;

        cachedPyreDamage = combatManager.GetModifiedPyreDamage(false);
        cachedPyreHP = combatManager.GetSaveManager().GetTowerHP();
        cachedPyreMaxHP = combatManager.GetSaveManager().GetMaxTowerHP();

        // These can fire before CreatePyreHeart runs, which is why both handlers check pyreHeart
        // first.
        saveManager.pyreHPChangedSignal.AddListener(SynchronizeHP);
        saveManager.goldChangedSignal.AddListener(HandleGoldChanged);

        _crystalObject.SetActive(true);

        // Kept hidden until ShowPyreDestruction turns it on.
        _pyreDestructionVFX.gameObject.SetActive(false);
    }

    public IEnumerator CreatePyreHeart()
    {
        // The first callback stores the spawned character in pyreHeart. The lines after the yield
        // rely on it having run.
        yield return monsterManager.CreateMonsterState(
            _startingCharacter,
            null,
            GetRoomIndex(),
            (CharacterState character) => pyreHeart = character,
            SpawnMode.FrontSlot,
            null,
            (CharacterState character) => character.SetPyreHeart());

        pyreHeart.SetAttackDamage(cachedPyreDamage);
        pyreHeart.SetHealth(cachedPyreHP, cachedPyreMaxHP);
        // Every HP change on the heart calls combatManager.AttackTower.
        pyreHeart.AddHpChangedListener(combatManager.AttackTower);
        pyreHeart.AddStatusEffectChangedListener(HandlePyreStatusEffectChanged);

        // Sends the starting armor stacks once. Later changes arrive through
        // HandlePyreStatusEffectChanged.
        DispatchPyreArmorSignal(pyreHeart.GetStatusEffectStacks("armor"));
    }

    public IEnumerator ShowPyreDestruction(CameraControls gameCamera, System.Action callback)
    {
        SoundManager.PlaySfxPrioritySignal.Dispatch("PyreDestroy", AudioSfxPriority.MustPlay);

        _pyreDestructionVFX.gameObject.SetActive(true);

        yield return CoreUtil.WaitForSecondsOrBreak(_pyreDestructionVFX.GetShakeDelay());

        _crystalObject.SetActive(false);

        // The value returned when access is enabled is passed back after hiding. This puts the
        // setting back the way the call reported it.
        bool allowDestroyedAccess = pyreHeart.SetAllowDestroyedAccess(true);
        pyreHeart.SetVisible(false);
        pyreHeart.SetAllowDestroyedAccess(allowDestroyedAccess);

        gameCamera.Shake(saveManager.GetCameraShakeEnabled(), _pyreDestructionVFX.GetShakeParams());

        // Waits out the rest of the effect. For example, a 3 second duration with a 1 second shake
        // delay waits 2 more seconds before the callback.
        yield return CoreUtil.WaitForSecondsOrBreak(_pyreDestructionVFX.GetDuration() - _pyreDestructionVFX.GetShakeDelay());

        callback?.Invoke();
    }

    public bool TryGetPyreAttack(out int pyreAttack)
    {
        // Returns false with 0 before CreatePyreHeart or after OnDestroy has cleared the heart.
        pyreAttack = pyreHeart?.GetAttackDamage() ?? 0;
        return pyreHeart != null;
    }

    private void SynchronizeHP(SaveManager.PyreHPChangedSignalData data)
    {
        // The Unity object test also treats a destroyed heart as missing.
        if (pyreHeart)
        {
            // Only current HP comes from the signal. Max HP is kept as it is.
            pyreHeart.SetHealth(data.newHP, pyreHeart.GetMaxHP());
            pyreHeart.UpdateCharacterStateUI();
        }
    }

    private void HandleGoldChanged(SaveManager.GoldChangedSignalData goldChangedSignalData)
    {
        if (!combatManager || !pyreHeart)
        {
            return;
        }

        cachedPyreDamage = combatManager.GetModifiedPyreDamage(true);
        pyreHeart.SetAttackDamage(cachedPyreDamage);
        pyreHeart.UpdateCharacterStateUI();
    }

    private void HandlePyreStatusEffectChanged(string statusId, int count)
    {
        // Only armor stacks are forwarded. Other status ids are ignored.
        if (statusId == "armor")
        {
            DispatchPyreArmorSignal(count);
        }
    }

    private void DispatchPyreArmorSignal(int count)
    {
        // Does nothing when combatManager is null.
        combatManager?.pyreArmorChangedSignal.Dispatch(count);
    }
}
