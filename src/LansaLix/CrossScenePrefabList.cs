/*
 * An asset that lists prefabs for AppManager to spawn and keep across scenes. Each prefab is
 * tagged with the platform flags it needs and is spawned only when every one of those flags is
 * allowed.
 */
using System.Collections.Generic;
using UnityEngine;
namespace LansaLix
{
    [CreateAssetMenu(menuName = "Hades/CrossScenePrefabList", order = 2504)]
    public class CrossScenePrefabList : ScriptableObject
    {
        [SerializeField]
        private List<PrefabItem> _crossScenePrefabList;

        public List<PrefabItem> toList
        {
            get { return _crossScenePrefabList; }
        }
		
        /// <summary>
        /// Subset test: the entry flags masked by the allowed set must equal the entry flags.
        /// Example: entry flags 5 (1|4) against allowed 4 give 4, not 5, so the prefab is skipped.
        /// None (0) always passes.
        /// </summary>
        public bool ShouldInstantiatePrefab(PrefabItem entry)
        {
            PlatformRestrictions currentlyRestricted = AppManager.PlatformServices.GetPlatformRestrictionsAllowed();
            return (entry.restriction & currentlyRestricted) == entry.restriction;
        }

        [System.Serializable]
        public class PrefabItem
        {
            public PlatformRestrictions restriction;
            public GameObject prefab;
        }

        /// <summary>
        /// Members are powers of two so they can combine with | and be tested with &amp;.
        /// </summary>
        [System.Flags]
        public enum PlatformRestrictions
        {
            None = 0,
            SteamEnabled = 1 << 0,
            StandaloneDesktop = 1 << 2,
        }
    }
}
