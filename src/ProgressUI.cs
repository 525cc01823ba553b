/*
 * Builds a row of progress slots from a prefab and marks each slot as completed (fire) or boss
 * (skull). It also places the player avatar over a slot and adds enlarged skull trophies to a
 * separate container. Slot indexes follow the order in which the slots were created, and
 * ClearSlots resets only that list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProgressUI : MonoBehaviour
{
    [SerializeField] GameObject progressSlotPrefab;
    [SerializeField] GameObject bossContainer;
    [SerializeField] GameObject progressContainer;
    [SerializeField] GameObject playerAvatar;

    List<ProgressSlotUI> slotList = new List<ProgressSlotUI>();
    List<ProgressSlotUI> bossList = new List<ProgressSlotUI>();

    public GameObject GetProgressContainer()
    {
        return progressContainer;
    }

    /// <summary>
    /// Each new slot gets the next index in slotList. When isBoss is false, the slot keeps the
    /// prefab's default markers.
    /// </summary>
    public void CreateNewProgressSlot(bool isBoss)
    {
        GameObject newSlot = Instantiate(progressSlotPrefab, progressContainer.transform);
        ProgressSlotUI slotUI = newSlot.GetComponent<ProgressSlotUI>();
        slotList.Add(slotUI);

        if (isBoss)
        {
            slotUI.EnableSkull();
        }
    }

    public void SetCompleted(int index)
    {
        // An index outside slotList throws ArgumentOutOfRangeException; HasRemainingSlots can be
        // used to check first.
        slotList[index].EnableFire();
    }


    public void SetBossSlot(int index)
    {
        slotList[index].EnableSkull();
    }

    public void ClearSlots()
    {
        foreach (ProgressSlotUI slot in slotList)
        {
            Destroy(slot.gameObject);
        }
        // Only progress slots are destroyed here; boss trophies in bossList and bossContainer are
        // left in place.
        slotList.Clear();
    }

    private bool shouldForceRebuild;

    public void AddBossTrophy()
    {
        GameObject trophyGameObject = Instantiate(progressSlotPrefab, bossContainer.transform);
        ProgressSlotUI bossTrophy = trophyGameObject.GetComponent<ProgressSlotUI>();
        bossList.Add(bossTrophy);
        // The slot background image is hidden so that only the enlarged skull shows.
        trophyGameObject.GetComponent<Image>().enabled = false;
        bossTrophy.EnableSkull();
        bossTrophy.EnlargeSkull();
    }


    public bool HasRemainingSlots(int index)
    {
        return index < slotList.Count;
    }

    public void SetPlayerProgressAt(int index)
    {
        ProgressSlotUI slotUI = slotList[index];
        RectTransform avatarRect = playerAvatar.GetComponent<RectTransform>();
        RectTransform slotRect = slotUI.GetComponent<RectTransform>();

        // The slot's local position is offset by the container's local position. For example, a
        // slot at (100, 0) in a container at (10, 5) gives (110, 5), which becomes (90, -13) after
        // the fixed nudges below.
        Vector3 newPosition = progressContainer.GetComponent<RectTransform>().localPosition + slotRect.localPosition;

        newPosition.x -= 20;
        newPosition.y -= 18;

        avatarRect.localPosition = newPosition;

    }

    public void HidePlayer()
    {
        if (playerAvatar.activeInHierarchy)
        {
            playerAvatar.SetActive(false);
        }
    }

    public void ShowPlayer()
    {
        if (playerAvatar.activeInHierarchy == false)
        {
            playerAvatar.SetActive(true);
        }
    }

    private void Update()
    {
        if (shouldForceRebuild)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetProgressContainer().GetComponent<RectTransform>());
            shouldForceRebuild = false;
        }
    }
}
