/*
 * Asset that holds a serialized list of status effect definitions; GetStatusEffectData returns
 * that same list instance, not a copy.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StatusEffectsData", menuName = "Hades/StatusEffectsData", order = 2402)]
public class StatusEffectsData : ScriptableObject
{
    [SerializeField]
    private List<StatusEffectData> statusEffectData;

    public List<StatusEffectData> GetStatusEffectData()
    {
        return statusEffectData;
    }
}
