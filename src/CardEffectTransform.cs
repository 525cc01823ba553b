/*
 * Stores a serialized local position, rotation and scale for one node of a card effect hierarchy
 * and links each node to its chain of ancestors. Init is keyed by a pass id: it initializes the
 * parent first, restores starting values in play mode and builds the root-to-self chain. Dirty
 * flags, a calculation id and cached matrices let callers skip recomputing nodes that have not
 * changed.
 */
using UnityEngine;

public class CardEffectTransform : MonoBehaviour
{
    [SerializeField] private Vector3 position;
    [SerializeField] private Vector3 rotation;
    [SerializeField] private Vector3 scale = Vector3.one;


    private bool isInitialPositionSet;
    private Vector3 positionInitial;
    private Vector3 rotationInitial;
    private Vector3 scaleInitial;

    private CardEffectTransform[] _transforms;
    private bool _isLeaf;
    private bool _isDirty = true;
    /// <summary>
    /// Last pass id Init ran for. It starts at 0, so Init(0) on a new component returns at once.
    /// </summary>
    private int _initId;

    public int MatrixCalcId { get; set; }

    /// <summary>
    /// Repeated calls with the same id return early, so an ancestor shared by many nodes is set up
    /// only once per pass.
    /// </summary>
    public void Init(int initId)
    {
        if (_initId == initId)
            return;

        _isLeaf = false;
        _initId = initId;
        _isDirty = true;

        MatrixCalcId = 0;

        if (Application.isPlaying)
        {
            // The first play-mode Init captures the serialized values; later passes reset to them,
            // discarding changes made since.
            if (!isInitialPositionSet)
            {
                positionInitial = position;
                rotationInitial = rotation;
                scaleInitial = scale;
                isInitialPositionSet = true;
            }

            position = positionInitial;
            rotation = rotationInitial;
            scale = scaleInitial;
        }

        // The parent is initialized first so its chain exists before being copied: a parent chain
        // of length 2 yields a length-3 array ending with this node.
        CardEffectTransform parentCardEffectTransform = transform.parent.GetComponent<CardEffectTransform>();
        parentCardEffectTransform?.Init(initId);

        if (parentCardEffectTransform == null)
        {
            _transforms = new CardEffectTransform[1];
        }
        else
        {
            _transforms = new CardEffectTransform[parentCardEffectTransform.GetTransforms().Length + 1];
            System.Array.Copy(parentCardEffectTransform.GetTransforms(), _transforms, _transforms.Length - 1);
        }

        _transforms[_transforms.Length - 1] = this;
    }

    /// <summary>
    /// Recurses up the chain, so every ancestor of the node is marked as non-leaf.
    /// </summary>
    public void SetLeaf(bool isLeaf)
    {
        _isLeaf = isLeaf;
        CardEffectTransform parentTransform = GetParent();
        parentTransform?.SetLeaf(false);
    }

    /// <summary>
    /// Unity message sent after animation writes serialized properties; marks the node for
    /// recomputation.
    /// </summary>
    private void OnDidApplyAnimationProperties()
    {
        _isDirty = true;
    }
    
    public Vector3 GetPosition()
    {
        return position;
    }

    public Vector3 GetRotation()
    {
        return rotation;
    }

    public Vector3 GetScale()
    {
        return scale;
    }

    public CardEffectTransform[] GetTransforms()
    {
        return _transforms;
    }

    public bool IsLeaf()
    {
        return _isLeaf;
    }

    public bool IsDirty()
    {
        return _isDirty;
    }

    public void ClearDirty()
    {
        _isDirty = false;
    }

    public void SetDirty()
    {
        _isDirty = true;
    }

    /// <summary>
    /// The chain ends with this node, so the entry before it is the parent; a root or uninitialized
    /// node has none.
    /// </summary>
    public CardEffectTransform GetParent()
    {
        if (_transforms == null || _transforms.Length <= 1)
        {
            return null;
        }
        else
        {
            return _transforms[_transforms.Length - 2];
        }
    }

    public Matrix4x4 LocalMatrixCached { get; set; }
    public Matrix4x4 CompositeMatrixCached { get; set; }
}
