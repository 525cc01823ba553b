/*
 * A serializable pair of a death-effect category and a prefab reference, editable in the
 * Inspector.
 */
using UnityEngine;

[System.Serializable]
public class CharacterDeathVFX
{
    [SerializeField]
    public Type type;

    [SerializeField]
    public GameObject deathVfxPrefab;

    public enum Type
    {
        Normal,
        Large,
        Boss,
        NONE
    }
}
