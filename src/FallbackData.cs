using UnityEngine;

/// <summary>
///     Holds data useful for fall back behavior whne there is no valid data from other sources.
/// </summary>
[CreateAssetMenu(menuName = "Hades/FallbackData", order = 2506)]
public class FallbackData : ScriptableObject
{
    /// <summary>
    /// Both prefabs may be left unassigned in the asset, in which case the getters return null.
    /// </summary>
    [SerializeField]
    [Tooltip("When a CardData doesn't have a prefab, use this one as the fallback.")]
    private GameObject defaultCardPrefab;

    [SerializeField]
    [Tooltip("When a CharacterData doesn't have a prefab, use this one as the fallback.")]
    private GameObject defaultCharacterPrefab;

    /// <returns>CharacterUI prefab to use when a character hasn't specified their own prefab.</returns>
    public GameObject GetDefaultCharacterPrefab()
    {
        return defaultCharacterPrefab;
    }

    /// <returns>CardStateUI prefab to use when a card hasn't specified their own prefab.</returns>
    public GameObject GetDefaultCardPrefab()
    {
        return defaultCardPrefab;
    }
}
