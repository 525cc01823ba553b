 /*
  * Instantiates a story event's background frame under this object, clears its key art and moves
  * the key art parent to the end of its sibling list. Reset destroys every child.
  */
 using UnityEngine;

public class StoryEventAssetController : MonoBehaviour
{
    private StoryEventAssetFrame _currentStoryAsset;
    
    private Animator _animator;

    public void Setup(StoryEventAssetFrame backgroundPrefab)
    {
        GameObject backgroundObject = Instantiate(backgroundPrefab.gameObject, transform);
        _currentStoryAsset = backgroundObject.GetComponent<StoryEventAssetFrame>();
        _currentStoryAsset.Reset();
        _currentStoryAsset.KeyArtParent.transform.SetAsLastSibling();
    }

    public void Reset() {
        // Unity defers Destroy to the end of the frame, so destroying children while iterating the
        // transform is allowed.
        foreach (Transform existingIndicator in transform) {
            Destroy(existingIndicator.gameObject);
        }

        _currentStoryAsset = null;
    }

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    
    }
}
