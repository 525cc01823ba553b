/*
 * Registers as a provider and takes ownership of the particle systems handed to it. AddVfx
 * reparents each one under this object and can stop its emission. Update destroys a system's game
 * object once it is no longer playing.
 */
using System.Collections.Generic;

using UnityEngine;

namespace LansaLix {
    
    public class SceneVFXManager : MonoBehaviour, IProvider {
        private void Start() {
            DepInjector.AddProvider(this);
        }

        private void OnDestroy() {
            DepInjector.RemoveProvider(this);
        }

        private void Update() {
            // Walks the list backwards so that RemoveAt does not shift entries not yet visited.
            for (int i = _activeParticleVfx.Count - 1; i >= 0; i--) {
                ParticleSystem ps = _activeParticleVfx[i];
                if (!ps.isPlaying) {
                    _activeParticleVfx.RemoveAt(i);
                    Destroy(ps.gameObject);
                }
            }
        }

        public void AddVfx(ParticleSystem ps, bool stop = true) {
            ps.transform.parent = transform;
            if (stop) {
                // StopEmitting halts new emission while existing particles keep simulating.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                VFXModifyHelper.ApplyStopSpeedMultiplier(ps);
            }

            _activeParticleVfx.Add(ps);
        }

        /// <summary>
        /// A system counts as managed when its transform has this object as a parent, which AddVfx
        /// sets up; null gives false.
        /// </summary>
        public bool IsManagingVfx(ParticleSystem ps) {
            if (ps == null) {
                return false;
            }
            return GameObjectUtil.HasParent(ps.transform, transform);
        }

        private List<ParticleSystem> _activeParticleVfx = new List<ParticleSystem>();
    }
}
