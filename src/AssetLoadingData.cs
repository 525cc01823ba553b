/*
 * Holds inspector-set settings for loading game assets as a ScriptableObject: references to full
 * game and balance data, load flags, and card pool and character lists, all exposed through
 * read-only properties.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Makes the asset creatable from Unity's Create menu under this path; order sets its position in
/// that menu.
/// </summary>
[CreateAssetMenu(fileName = "AssetLoadingData", menuName = "Hades/AssetLoadingData", order = 2507)]
public class AssetLoadingData : ScriptableObject
{
    [SerializeField]
    [Tooltip("All cards and characters in game.  Used by Load All to load everything.")]
    AllGameData allGameData;

    [SerializeField]
    [Tooltip("All classes in game")]
    BalanceData balanceData;

    /// <summary>
    /// Defaults to true, so a new asset loads everything unless this is unchecked.
    /// </summary>
    [SerializeField]
    [Tooltip("Always have everything loaded")]
    bool loadAll = true;

    [SerializeField]
    [Tooltip("Cards to always have loaded")]
    List<CardPool> cardPoolsAlwaysLoad = new List<CardPool>();

    [SerializeField]
    [Tooltip("All possible cards")]
    List<CardPool> cardPoolsAll = new List<CardPool>();

    [SerializeField]
    [Tooltip("Characters to always have loaded")]
    List<CharacterData> charactersAlwaysLoad = new List<CharacterData>();

    [SerializeField]
    [Tooltip("In Editor load assets from bundles")]
    bool inEditorLoadFromBundles = false;

    public bool IsLoadAll { get { return loadAll; } }

    public AllGameData AllGameData { get { return allGameData; } }
    public BalanceData BalanceData { get { return balanceData; } }
    /// <summary>
    /// These getters return the serialized lists themselves, so callers that add or remove entries
    /// change the asset's data.
    /// </summary>
    public List<CardPool> CardPoolsAlwaysLoad { get { return cardPoolsAlwaysLoad; } }
    public List<CardPool> CardPoolsAll { get { return cardPoolsAll; } }
    public List<CharacterData> CharactersAlwaysLoad { get { return charactersAlwaysLoad; } }
    public bool InEditorLoadFromBundles { get { return inEditorLoadFromBundles; } }

}
