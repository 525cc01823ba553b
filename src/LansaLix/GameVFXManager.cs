/*
 * Pools particle-effect prefabs by prefab name and plays instances on request. SetupVfxPool builds
 * a pool whose creation callback records each instance's particle systems in _extraInfos. SpawnVfx
 * takes an instance, positions it, scales its speed to the game speed, plays it and adds it to the
 * active list. Update polls that list and returns stopped instances to their pool, and CleanUp
 * destroys idle pools whose instances were all marked cleanable. Start registers the manager as a
 * provider, and the client callbacks bring in the sound and save managers used while spawning.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace LansaLix
{
    // An injectable manager for vfx effects that are NOT attached to a specific object.
    // 
    // This is really more of a Pool Manager for Particle Systems, so this could
    // be used in other projects as well.

    public class GameVFXManager : MonoBehaviour, IProvider, IClient
    {
        /// <summary>
        /// Keyed by prefab name rather than prefab identity, so two prefabs with the same name
        /// share one pool.
        /// </summary>
        private Dictionary<string, ObjectPoolWholePrefabs> _particlePoolMap = new Dictionary<string, ObjectPoolWholePrefabs>();
        /// <summary>
        /// Instances spawned by SpawnVfx that Update still has to check for completion.
        /// </summary>
        private List<GameObject> _activeParticleVfx = new List<GameObject>();
        /// <summary>
        /// One entry per pooled instance, added when the pool creates it and removed when CleanUp
        /// destroys that pool.
        /// </summary>
        private Dictionary<GameObject, ExtraVfxInfo> _extraInfos = new Dictionary<GameObject, ExtraVfxInfo>();

        private SoundManager _soundManager;
        private CardTrailManager _cardTrailManager;
        private SaveManager _saveManager;
        
        public CardTrailManager CardTrailManager { get { return _cardTrailManager; } }

        class ExtraVfxInfo
        {
            public readonly ParticleSystem particleSystem;
            public readonly ParticleSystem[] allParticleSystems;
            public readonly bool canBeCleanedUp;
            /// <summary>
            /// Real time of the latest spawn, read only by GetActiveVfxDump.
            /// </summary>
            public float SpawnTime { get; set; }
            
            public ExtraVfxInfo(ParticleSystem particleSystem, bool canBeCleanedUp)
            {
                this.particleSystem = particleSystem;
                // Includes inactive children, so IsPlaying sees every system in the effect's
                // hierarchy.
                allParticleSystems = particleSystem.GetComponentsInChildren<ParticleSystem>(true);
                this.canBeCleanedUp = canBeCleanedUp;
            }
        }

        private void Start()
        {
            AppManager.LogManagerStartBegin(GetType());
            
            DepInjector.AddProvider(this);
            _cardTrailManager = GetComponent<CardTrailManager>();
            
            AppManager.LogManagerStartEnd(GetType());
        }

        private void Update()
        {
            AppManager.LogManagerUpdate(GetType());
            // An instance none of whose systems report isPlaying is taken out of the list and
            // released to its pool.
            for (int i = 0; i < _activeParticleVfx.Count; ++i)
            {
                var activeVfx = _activeParticleVfx[i];
                if (activeVfx != null)
                {
                    if (!IsPlaying(activeVfx))
                    {
                        _activeParticleVfx.Remove(activeVfx);
                        DespawnVfx(activeVfx);
                    }
                }
            }            
            
            AppManager.LogManagerUpdate(GetType(), "2");
        }

        /// <summary>
        /// Pools the wholesale object
        /// </summary>
        /// <param name="prefab">prefab with the particle systems on it</param>
        /// <param name="canBeCleanedUp">whether this can be culled when the hierarchy is cleaned up</param>
        public void SetupVfxPool(GameObject prefab, Transform parentContainer = null, uint min = 1, uint growsize = 0, bool canBeCleanedUp = false)
        {
            // Prefabs without a ParticleSystem on their root are ignored. A name that is already
            // pooled keeps its first settings, so later min, growsize or canBeCleanedUp values for
            // it have no effect.
            if (prefab == null) return;

            if (prefab.GetComponent<ParticleSystem>() == null)
            {
                return;
            }

            ObjectPoolWholePrefabs vfxPool = null;

            if (!_particlePoolMap.TryGetValue(prefab.name, out vfxPool))
            {
                if(parentContainer == null)
                {
                    // Pool objects are placed under this manager unless a container is given.
                    parentContainer = transform;
                }
                
                vfxPool = new ObjectPoolWholePrefabs(prefab, parentContainer, min, growsize, false, (item) =>
                {
                    SetupVfxInstance(item, canBeCleanedUp);
                });
                _particlePoolMap.Add(prefab.name, vfxPool);
            }
        }

        void SetupVfxInstance(GameObject item, bool canBeCleanedUp)
        {            
            // Dictionary.Add requires each instance to be set up only once; the info holds the
            // particle system found on the item's first child.
            _extraInfos.Add(item, new ExtraVfxInfo(GetParticleSystem(item), canBeCleanedUp));
        }

        ExtraVfxInfo GetExtraVfxInfo(GameObject item)
        {
            ExtraVfxInfo extraInfo;
            if (!_extraInfos.TryGetValue(item, out extraInfo))
            {
                return null;
            }
            return extraInfo;
        }

        bool RemoveExtraVfxInfo(GameObject item)
        {
            if (item == null)
            {
                return false;
            }
            return _extraInfos.Remove(item);
        }

        /// <summary>
        /// Plays the prefab's sound before looking up a pool, so the sound fires even when the call
        /// returns null for a prefab that was never set up.
        /// </summary>
        public GameObject SpawnVfx(GameObject prefab, Vector3 position, Quaternion rotation, bool keepPrefabPosition = false, bool playSfx = true)
        {
            if(prefab == null) return null;
            
            var prefabData = prefab.GetComponent<VFXData>();

            if(playSfx && prefabData != null && prefabData.HasSoundData())
            {
                _soundManager.PlaySfx("Triggered", prefabData.GetSoundData());
            }
            
            ObjectPoolWholePrefabs vfxPool = null;
            
            if (_particlePoolMap.TryGetValue(prefab.name, out vfxPool))
            {
                GameObject vfxInstance = vfxPool.Retrieve();
                ParticleSystem vfx = GetParticleSystem(vfxInstance);
                // Make sure the instance is reset to local identity and at the desired transform
                vfxInstance.transform.localScale = Vector3.one;
                vfxInstance.transform.position = position;
                // Position is set in world space while rotation is set relative to the parent.
                vfxInstance.transform.localRotation = rotation;
                if(!keepPrefabPosition)
                {
                    // Zeroes the child particle system's offset inside the pooled item; with
                    // keepPrefabPosition the offset authored in the prefab stays.
                    vfx.transform.localPosition = Vector3.zero;
                }
                
                // Unmodify the system so the speed isn't modified again
                VFXModifyHelper.ResetVfxModifications(vfx);

                // The reset above means the multiplier always applies to base values. At game
                // speed 2, two spawns of the same instance both run at 2x rather than 2x and then
                // 4x.
                if (_saveManager != null)
                {
                    VFXModifyHelper.ApplyStartSpeedMultiplier(vfx, _saveManager.GetActiveGameSpeed());
                }

                var extraInfo = GetExtraVfxInfo(vfxInstance);
                extraInfo.SpawnTime = Time.realtimeSinceStartup;

                // Rewinds to the start so a reused instance never resumes mid-effect.
                vfx.time = 0f;
                vfx.Play();                    
                _activeParticleVfx.Add(vfxInstance);
                return vfxInstance;    
            }

            return null;
        }
        
        public GameObject SpawnVfx(GameObject prefab, Vector3 position, bool keepPrefabPosition = false, bool previewMode = false, bool playSfx = true)
        {
            // Preview mode spawns nothing and plays no sound.
            if (previewMode) return null;
            
            return SpawnVfx(prefab, position, Quaternion.identity, keepPrefabPosition, playSfx);
        }

        public void DespawnVfx(GameObject item)
        {
            if (item == null) return;
            
            // Every pool is searched because only the instance is known. Particles are cleared
            // before stopping so none remain when the item is released.
            foreach (var pair in _particlePoolMap)
            {
                var pool = pair.Value;
                if (pool.Contains(item))
                {
                    var vfx = GetParticleSystem(item);
                    vfx.Clear();
                    vfx.Stop();

                    pool.Release(item);
                }
            }
        }

        public void DespawnAllInstances(GameObject prefab)
        {
            if (prefab == null) return;

            ObjectPoolWholePrefabs vfxPool = null;

            if (_particlePoolMap.TryGetValue(prefab.name, out vfxPool))
            {
                // Releases every active instance belonging to this pool; the active list itself is
                // left for Update to prune.
                for (int i = 0; i < _activeParticleVfx.Count; ++i)
                {
                    if (vfxPool.Contains(_activeParticleVfx[i]))
                    {
                        var vfx = GetParticleSystem(_activeParticleVfx[i]);
                        vfx.Clear();
                        vfx.Stop();

                        vfxPool.Release(_activeParticleVfx[i]);
                    }
                }
            }
        }

        public void CleanUp()
        {            
            // Iterates over a copy so pools can be removed from the map inside the loop.
            var pools = new List<KeyValuePair<string, ObjectPoolWholePrefabs>>(_particlePoolMap);

            foreach(var pair in pools)
            {
                var pool = pair.Value;
                // A pool with any instance in use is kept.
                if(pool.numInstancesInUse > 0)
                {
                    continue;
                }

                bool canBeCleanedUp = true;
                // A single instance with no info, or not marked cleanable, keeps the whole pool; a
                // pool with no listed instances passes and is destroyed.
                foreach(var toListVfx in pool.toList)
                {
                    var extraInfo = GetExtraVfxInfo(toListVfx);
                    if(extraInfo == null || !extraInfo.canBeCleanedUp)
                    {
                        canBeCleanedUp = false;
                        break;
                    }
                }

                if(canBeCleanedUp == true)
                {
                    // The callback drops each destroyed item's info so _extraInfos keeps no
                    // destroyed keys.
                    pool.DestroyAll((item) =>
                    {
                        RemoveExtraVfxInfo(item);
                    });
                    _particlePoolMap.Remove(pair.Key);
                }
            }
        }

        public bool IsManagingVfx(GameObject item)
        {
            if (item != null)
            {
                foreach (var pair in _particlePoolMap)
                {
                    if (pair.Value.Contains(item))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True while any system in the hierarchy is playing; an item with no recorded info counts
        /// as finished.
        /// </summary>
        bool IsPlaying(GameObject item)
        {
            ExtraVfxInfo extraInfo = GetExtraVfxInfo(item);
            if(extraInfo != null)
            {
                foreach(var ps in extraInfo.allParticleSystems)
                {
                    if(ps.isPlaying)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// StopEmitting halts emission but leaves live particles to finish rather than clearing
        /// them.
        /// </summary>
        public static void StopVfxGently(GameObject poolItem)
        {
            var ps = GetParticleSystem(poolItem);
            ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            VFXModifyHelper.ApplyStopSpeedMultiplier(ps);
        }

        /// <summary>
        /// Looks only at the first child of a pool item and returns null for a null or childless
        /// item.
        /// </summary>
        public static ParticleSystem GetParticleSystem(GameObject poolItem)
        {
            if (poolItem != null && poolItem.transform.childCount>0)
            {
                var particleSystem = poolItem.transform.GetChild(0).GetComponent<ParticleSystem>();
                return particleSystem;
            }
            return null;
        }

        //--------------------------------------
        // IClient Impl
        //--------------------------------------
        public void NewProviderAvailable(IProvider newProvider)
        {
            // Each field is offered by reference to every new provider; SpawnVfx uses the sound
            // manager for effect sounds and the save manager for game speed.
            newProvider.MapProvider(ref _soundManager);
            newProvider.MapProvider(ref _saveManager);
        }

        public void NewProviderFullyInstalled(IProvider newProvider)
        {
            
        }

        public void ProviderRemoved(IProvider removeProvider)
        {
            
        }

        /// <summary>
        /// Starts with the active count, then appends each live instance's name and its seconds
        /// since spawn to two decimals, for example "2|Spark 1.25|Smoke 0.40" with "|" as
        /// separator.
        /// </summary>
        public string GetActiveVfxDump(string seperator)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(_activeParticleVfx.Count);
            
            foreach (var vfx in _activeParticleVfx)
            {
                if (vfx != null)
                {
                    var diff = Time.realtimeSinceStartup - GetExtraVfxInfo(vfx).SpawnTime;
                    sb.Append(seperator + vfx?.name + " " + diff.ToString("f2"));
                }
            }

            return sb.ToString();
        }
    }
}
