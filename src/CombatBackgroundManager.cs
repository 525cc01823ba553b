/*
 * Builds the combat background from BackgroundData. Each terrain tile prefab is resolved to its
 * TerrainTile, and the TerrainManager generates the tiles. Each environment effect is then spawned
 * under a root, and the ambient loop sound starts under the "Combat_Ambience" tag. Destroying the
 * component stops sound by that tag.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public class CombatBackgroundManager : MonoBehaviour
{
    [SerializeField] private TerrainManager terrainManager;
    [SerializeField] private Transform environmentFxRoot;

    public void SetBackground(BackgroundData backgroundData)
    {
        if(backgroundData == null)
        {
            Log.Warning(LogGroups.AssetLoading, "BackgroundData is null. Combat background will not load.");
            return;
        }

        if(terrainManager == null)
        {
            Log.Warning(LogGroups.AssetLoading, "TerrainManager is null. Combat background will not load.");
            return;
        }

        // All tiles are resolved before generation starts, so one null prefab entry aborts before
        // anything is built.
        List<TerrainTile> tiles = new List<TerrainTile>();
        foreach(var tile in backgroundData.terrainTilePrefabs)
        {
            if(tile == null)
            {
                Log.Warning(LogGroups.AssetLoading, "TerrainTilePrefab is null. Combat background will not load.");
                return;
            }

            TerrainTile terrainTile = (tile.Asset as GameObject).GetComponent<TerrainTile>();
            tiles.Add(terrainTile);
        }

        // Environment effects and ambience come after terrain generation and are skipped whenever
        // an early return fires.
        terrainManager.GenerateBackground(tiles);

        foreach (BackgroundData.EnvironmentFX environmentFX in backgroundData.envFX)
        {
            terrainManager.GenerateEnvironmentFX(environmentFX, environmentFxRoot);
        }

        // The tag links this sound to the stop call in OnDestroy.
        SoundManager.PlaySfxDataSignal.Dispatch("Combat_Ambience", backgroundData.combatAmbientLoopData);
    }

    private void OnDestroy()
    {
        // Stops by tag, so it runs even if SetBackground returned early and played nothing.
        SoundManager.StopSfxTagSignal.Dispatch("Combat_Ambience");
    }
}
