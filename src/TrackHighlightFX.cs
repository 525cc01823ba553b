/*
 * Highlights a PathCreator spline with two optional particle effects. Pooled moving particles are
 * spaced evenly along the path and travel at a constant world speed. A cover particle system pins
 * each of its particles to a fixed random point on the spline. HighlightPath first calls
 * UnhighlightPath to stop and release everything from the old path, and Update moves both effects
 * each frame while a path is set. Positions are path fractions from 0 to 1, converted to world
 * points through the path's transform.
 */
using System.Collections.Generic;
using PathCreation;
using LansaLix;
using UnityEngine;

public class TrackHighlightFX : MonoBehaviour
{
    [SerializeField] private ParticleSystem movingParticlesPrefab;
    /// <summary>
    /// World units per second. Update divides it by the path length to get a fraction per second.
    /// </summary>
    [SerializeField] private float speed = 0;
    /// <summary>
    /// Number of moving particles. At zero no pool is created and the moving effect is skipped.
    /// </summary>
    [SerializeField] private int count = 0;

    [Space]
    [SerializeField] private ParticleSystem coverParticlesPrefab;
    [SerializeField] private float emissionRate;
    
    /// <summary>
    /// Position of each active moving particle as a path fraction. Update advances only particles
    /// in this map.
    /// </summary>
    private Dictionary<ParticleSystem, float> fxDistances = new Dictionary<ParticleSystem, float>();
    private ParticleSystem coverFx;
    private ObjectPoolPrefabs<ParticleSystem> fxPool;
    private PathCreator currentPath;
    private ParticleSystem.Particle[] coverParticles;
    
    private void Awake()
    {
        if ((movingParticlesPrefab != null) && (count > 0))
        {
            fxPool = new ObjectPoolPrefabs<ParticleSystem>(
                movingParticlesPrefab, 
                this.transform, 
                (uint)count, 1, 0);
        }
    }

    public void HighlightPath(PathCreator pathCreator)
    {
        // Highlighting the same path again is ignored, so particles keep their positions and the
        // sound does not replay.
        if (pathCreator == currentPath)
        {
            return;
        }

        UnhighlightPath();
        
        currentPath = pathCreator;
        
        // Handle moving stars
        if (count > 0
            && fxPool != null)
        {
            // Spaces the particles evenly: with count 4 they start at 0, 0.25, 0.5 and 0.75.
            var spaceBetween = 1.0f / count;
            for (int i = 0; i < count; i++)
            {
                var fx = fxPool.Retrieve();
                fxDistances.Add(fx, i * spaceBetween);

                Position(fx.transform, fxDistances[fx]);
            }
        }
        
        // Handle particle cover that follows spline
        if (coverParticlesPrefab != null)
        {
            if (coverFx == null)
            {
                coverFx = GameObject.Instantiate(coverParticlesPrefab.gameObject).GetComponent<ParticleSystem>();
                coverFx.transform.SetParent(this.transform);
                coverFx.transform.localScale = Vector3.one;
            }

            if (coverParticles == null)
            {
                // Buffer sized to the cover system's maximum particle count. It is allocated once
                // and reused every frame.
                coverParticles = new ParticleSystem.Particle[coverFx.main.maxParticles];
            }

            coverFx.gameObject.SetActive(true);
            
            var emission = coverFx.emission;
            // Emission scales with path length so longer tracks get proportionally more cover; for
            // example, rate 2 on a 30-unit path emits 60 per second.
            emission.rateOverTime = emissionRate * currentPath.path.length;
            coverFx.Play();
        }
        
        SoundManager.PlaySfxSignal.Dispatch("UI_HighlightVeryLight");
    }

    private void Update()
    {
        if (currentPath == null)
        {
            return;
        }

        if (coverFx != null)
        {
            var particleCount = coverFx.GetParticles(coverParticles);
            // Seeding Random with each particle's own seed gives the same value every frame, so
            // each cover particle stays at one point on the path instead of jumping. The global
            // Random state is saved and restored so other users of Random are unaffected.
            var previousRandomState = UnityEngine.Random.state;
            for (int i = 0; i < particleCount; i++)
            {
                UnityEngine.Random.InitState((int)coverParticles[i].randomSeed);
                var randomPosition = UnityEngine.Random.value;
                var position = GetPosition(randomPosition);
                coverParticles[i].position = position;
            }
            UnityEngine.Random.state = previousRandomState;
            coverFx.SetParticles(coverParticles, particleCount);
        }

        if (fxPool != null
            && count > 0)
        {
            foreach (var fx in fxPool.toList)
            {
                if (fxDistances.ContainsKey(fx))
                {
                    // Speed 5 on a 20-unit path advances 0.25 per second.
                    fxDistances[fx] += Time.deltaTime * speed / currentPath.path.length;
                    if (fxDistances[fx] > 1)
                    {
                        fx.Stop();
                        // Wraps by the fractional part, so 1.03 becomes 0.03. The effect is
                        // stopped before the jump and restarted at the start of the path.
                        fxDistances[fx] = fxDistances[fx] % 1.0f;
                        fx.transform.position = GetPosition(fxDistances[fx]);
                        fx.Play();
                    }
                    else
                    {
                        Position(fx.transform, fxDistances[fx]);
                    }
                }
            }
        }
    }
    
    private void Position(Transform transform, float percent)
    {
        transform.position = GetPosition(percent);
    }

    private Vector3 GetPosition(float percent)
    {
        // Loop makes fractions outside 0 to 1 wrap around the path.
        var localPosition = currentPath.path.GetPoint(percent, EndOfPathInstruction.Loop);
        var position = currentPath.transform.TransformPoint(localPosition);
        return position;
    }

    /// <summary>
    /// Works with nothing highlighted, since each step allows for a missing pool or cover effect.
    /// The cover system is only deactivated and is kept for the next HighlightPath.
    /// </summary>
    public void UnhighlightPath()
    {
        fxPool?.toList.ForEach(fx =>
        {
            fx.Stop();
        });
        fxPool?.ReleaseAll();
        fxDistances.Clear();

        coverFx?.Stop();
        coverFx?.gameObject.SetActive(false);

        currentPath = null;
    }
}
