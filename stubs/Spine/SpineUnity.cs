// Stand-in for the Spine Unity runtime (Spine.Unity): SkeletonDataAsset, SkeletonRenderer,
// SkeletonAnimation, SkeletonGraphic and BoneFollower as plain components. Nothing is drawn; a
// skeleton component builds its Skeleton and AnimationState from its SkeletonDataAsset and advances
// the AnimationState on the engine's frame loop (Update), so Complete and Event callbacks arrive
// after the animation's time has passed.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public interface IAnimationStateComponent
    {
        AnimationState AnimationState { get; }
    }

    public interface ISkeletonComponent
    {
        SkeletonDataAsset SkeletonDataAsset { get; }
        Skeleton Skeleton { get; }
    }

    /// <summary>
    /// Holds the skeleton data (bones, animations, events). There are no exported Spine files here, so
    /// the data starts empty and is filled through GetSkeletonData().
    /// </summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        private SkeletonData _skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (_skeletonData == null)
            {
                _skeletonData = new SkeletonData { Name = name };
            }
            return _skeletonData;
        }

        public AnimationStateData GetAnimationStateData()
        {
            return new AnimationStateData(GetSkeletonData(true));
        }

        public void Clear()
        {
            _skeletonData = null;
        }
    }

    public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent
    {
        public SkeletonDataAsset skeletonDataAsset;

        private Skeleton _skeleton;

        /// <summary>
        /// Materials swapped for others when rendering (recorded only; nothing is rendered).
        /// </summary>
        public Dictionary<Material, Material> CustomMaterialOverride { get; } = new Dictionary<Material, Material>();

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

        public bool valid => _skeleton != null;

        /// <summary>
        /// The skeleton built from skeletonDataAsset, or null while no asset is set.
        /// </summary>
        public Skeleton skeleton
        {
            get
            {
                if (_skeleton == null)
                {
                    Initialize(false);
                }
                return _skeleton;
            }
        }

        public Skeleton Skeleton => skeleton;

        public virtual void ClearState()
        {
            _skeleton = null;
        }

        public virtual void Initialize(bool overwrite)
        {
            if (_skeleton != null && !overwrite)
            {
                return;
            }
            ClearState();
            if (skeletonDataAsset == null)
            {
                return;
            }
            _skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
        }

        protected virtual void Awake()
        {
            Initialize(false);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer, IAnimationStateComponent
    {
        private AnimationState _state;

        /// <summary>
        /// The animation state of this skeleton, or null while no asset is set.
        /// </summary>
        public AnimationState AnimationState
        {
            get
            {
                if (_state == null)
                {
                    Initialize(false);
                }
                return _state;
            }
        }

        public override void ClearState()
        {
            base.ClearState();
            _state = null;
        }

        public override void Initialize(bool overwrite)
        {
            if (_state != null && !overwrite)
            {
                return;
            }
            base.Initialize(true);
            if (skeletonDataAsset != null)
            {
                _state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
            }
        }

        protected virtual void Update()
        {
            if (_state == null)
            {
                return;
            }
            _state.Update(Time.deltaTime);
            _state.Apply(skeleton);
        }
    }

    /// <summary>
    /// The UI flavour of a skeleton (drawn by a canvas in Spine); here a plain component like
    /// SkeletonAnimation.
    /// </summary>
    public class SkeletonGraphic : MonoBehaviour, IAnimationStateComponent, ISkeletonComponent
    {
        public SkeletonDataAsset skeletonDataAsset;

        private Skeleton _skeleton;
        private AnimationState _state;

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

        public Skeleton Skeleton
        {
            get
            {
                if (_skeleton == null)
                {
                    Initialize(false);
                }
                return _skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                if (_state == null)
                {
                    Initialize(false);
                }
                return _state;
            }
        }

        public bool IsValid => _skeleton != null;

        public void Clear()
        {
            _skeleton = null;
            _state = null;
        }

        public void Initialize(bool overwrite)
        {
            if (_skeleton != null && !overwrite)
            {
                return;
            }
            Clear();
            if (skeletonDataAsset == null)
            {
                return;
            }
            _skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            _state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
        }

        protected virtual void Awake()
        {
            Initialize(false);
        }

        protected virtual void Update()
        {
            if (_state == null)
            {
                return;
            }
            _state.Update(Time.deltaTime);
            _state.Apply(_skeleton);
        }
    }

    /// <summary>
    /// Keeps its transform on a bone of a skeleton (the bone's skeleton-space position, in the
    /// skeleton's transform).
    /// </summary>
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;

        [System.NonSerialized]
        public Bone bone;

        public SkeletonRenderer SkeletonRenderer
        {
            get { return skeletonRenderer; }
            set
            {
                skeletonRenderer = value;
                bone = null;
            }
        }

        /// <summary>
        /// Follows the named bone; false when the skeleton has no such bone.
        /// </summary>
        public bool SetBone(string name)
        {
            boneName = name;
            bone = skeletonRenderer == null || skeletonRenderer.skeleton == null ? null : skeletonRenderer.skeleton.FindBone(name);
            return bone != null;
        }

        private void LateUpdate()
        {
            if (skeletonRenderer == null || string.IsNullOrEmpty(boneName))
            {
                return;
            }
            if (bone == null || bone.Skeleton != skeletonRenderer.skeleton)
            {
                if (!SetBone(boneName))
                {
                    return;
                }
            }
            transform.position = skeletonRenderer.transform.TransformPoint(new Vector3(bone.worldX, bone.worldY, 0f));
        }
    }
}
