using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// The base type of data for Characters in story events that encapsulates all
/// of the data about a character including assets and dialogue.
/// </summary>
[CreateAssetMenu(menuName = "Hades/StoryCharacterData", order = 2109)]
public class StoryCharacterData : GameData
{
    /// <summary>
    /// Keeps values authored under the old field name when assets are loaded.
    /// </summary>
    [FormerlySerializedAs("id")]
    public string characterId;

    [SerializeField, LocalizedTextKey]
    private string displayNameKey;

    /// <summary>
    /// Localized on every read. It is null when no key is set.
    /// </summary>
    public string displayName => displayNameKey?.Localize();

    public GameObject eventKeyArtPrefab;
    public StoryEventAssetFrame backgroundOverridePrefab;

    public bool useSpeechBubble = true;
}
