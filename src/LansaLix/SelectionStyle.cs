using System;
using UnityEngine;

/// <summary>
/// How a targeting state looks: the outline colour given to highlighted characters and slots, and
/// which room highlight is shown.
/// </summary>
[Serializable]
public struct SelectionStyle
{
    [SerializeField]
    private Color _outlineColor;

    [SerializeField]
    private RoomTargetingUI.TargetType _targetType;

    public Color OutlineColor => _outlineColor;

    public RoomTargetingUI.TargetType TargetType => _targetType;
}
