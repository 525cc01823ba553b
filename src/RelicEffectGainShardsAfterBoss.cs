/*
 * Adds a fixed number of crystals to the Hellforged DLC save data when a boss is defeated. It then
 * broadcasts the new crystal total and reports the relic as triggered for the character in the
 * params.
 */
using UnityEngine;
using LansaLix;
using LansaLix.Logging;

public sealed class RelicEffectGainShardsAfterBoss : RelicEffectBase, IOnBossDefeatedRelicEffect
{
    int crystals;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        crystals = relicEffectData.GetParamInt();
    }

    public void OnBossDefeated(CharacterRelicEffectParams characterParams)
    {
        HellforgedSaveData data = characterParams.saveManager.GetDlcSaveData<HellforgedSaveData>(LansaLix.DLC.Hellforged);
        Log.Assert(data != null, LogGroups.Gameplay, "Cannot find DLC save data");
        data.AddCrystals(crystals);

        // The signal may be unset; when it is set, listeners receive the updated total rather than
        // the amount just gained.
        characterParams.saveManager.pactCrystalsChangedSignal?.Dispatch(data.GetCrystals());

        NotifyRelicTriggered(characterParams.relicManager, characterParams.characterState);
    }
}
