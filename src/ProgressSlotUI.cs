/*
 * A single progress-track slot that shows either a fire or a skull. Enabling one marker hides the
 * other, so at most one is active after any call.
 */
using UnityEngine;

public class ProgressSlotUI : MonoBehaviour
{
    [SerializeField] GameObject fire;
    [SerializeField] GameObject skull;

    public void EnableFire()
    {
        fire.SetActive(true);
        skull.SetActive(false);
    }

    public void EnableSkull()
    {
        skull.SetActive(true);
        fire.SetActive(false);
    }

    public void EnlargeSkull()
    {
        Vector2 size = skull.GetComponent<RectTransform>().sizeDelta;
        // A fixed size of 75 by 65 that replaces the prefab's skull size.
        size.x = 75f;
        size.y = 65f;
        skull.GetComponent<RectTransform>().sizeDelta = size;
    }
}
