/*
 * Background frame that relays BeginEvent and OpenDoor through static StoryEventScreen signals and
 * whose Reset destroys every key art child.
 */
using UnityEngine;

public class StoryEventAssetFrame : MonoBehaviour
{
    [SerializeField] private GameObject _keyArtParent;
    public GameObject KeyArtParent => _keyArtParent;

    public void BeginEvent()
    {
        StoryEventScreen.OnBeginEvent.Dispatch();
    }

    public void OpenDoor()
    {
        StoryEventScreen.OnDoorOpenEvent.Dispatch();
    }

    public void Reset() {

        foreach (Transform child in _keyArtParent.transform) {
            Destroy(child.gameObject);
        }

    }
}
