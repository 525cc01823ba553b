/*
 * Describes a battle background: its terrain tile prefabs are loaded through Addressables, plus
 * environment effects and a combat ambient loop. It reports the tile references for loading and
 * uses its asset name as its key.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class BackgroundData : GameData, IAddressableAssetOwner, IAssetKey
{
    [System.Serializable]
    public class EnvironmentFX
    {
        public GameObject   fxObject;
        public bool         disableWhenStatic;
    }

    public List<AssetReferenceGameObject> terrainTilePrefabs;
    public List<EnvironmentFX> envFX;
    public CoreSoundEffectData combatAmbientLoopData;

    public void GetAddressableAssets(List<AssetReference> addressableAssets)
    {
        // A null list is ignored. Otherwise the tile references are appended after any entries the
        // list already holds.
        if(addressableAssets == null)
            return;

        addressableAssets.AddRange(terrainTilePrefabs);
    }

    public string GetAssetKey()
    {
        return name;
    }
}
