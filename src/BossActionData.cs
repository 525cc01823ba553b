/*
 * Serializable description of one boss action: the name of the behavior type to create, an
 * optional tooltip key, the card effects to apply, and a team type flag that some behaviors read
 * as a parameter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BossActionData
{
    public string GetActionBehaviorName() { return _actionBehaviorName; }

    public string GetTooltipOverrideKey() { return _tooltipOverrideKey; }
    
    public List<CardEffectData> GetActionEffectData() { return _actionEffects; }

    public Team.Type GetParamTeamType() { return _paramTeamType; }

    [SerializeField]
    private string _actionBehaviorName;

    [SerializeField]
    [LocalizedTextKey( false )]
    private string _tooltipOverrideKey;
    
    [SerializeField]
    private List<CardEffectData> _actionEffects;

    [SerializeField]
    [EnumFlag]
    private Team.Type _paramTeamType;
}
