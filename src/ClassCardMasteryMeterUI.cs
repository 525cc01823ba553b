/*
 * Shows one card mastery meter with a clan icon, or a fallback sprite when the entry has no clan,
 * and forwards matching change data and animation to that meter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LansaLix;

public class ClassCardMasteryMeterUI : MonoBehaviour, IDataView<ClassCardMasteryMeterUI.Data>
{
    public class Data
    {
        public ClassData classData;
        public MetagameSaveData.CardCollectionData cardData;
 
        public Data(ClassData classData, 
            MetagameSaveData.CardCollectionData cardData)
        {
            this.classData = classData;
            this.cardData = cardData;
        }
    }

    [SerializeField] private CardMasteryMeter cardMasteryMeter = null;
    [SerializeField] private Image clanIcon = null;
    [SerializeField] private Sprite clanlessSprite = null;

    private ClassData classData = null;

    public void Set(Data data, int index)
    {
        // A null entry or one with no cards hides the view.
        if (data == null || data.cardData.totalCards == 0)
        {
            Clear();
            return;
        }
        gameObject.SetActive(true);

        classData = data.classData;

        cardMasteryMeter.Set(data.cardData);

        // A null class falls back to the clanless sprite.
        clanIcon.sprite = data.classData?.GetIcon() ?? clanlessSprite;
    }

    public void Clear()
    {
        gameObject.SetActive(false);
        classData = null;
    }

    public bool TrySetChangeData(ChecklistChangeData changeData)
    {
        // Matches on the class id. When no class is set, GetID is not called and the left side is
        // null, so a change whose mainClassId is null is accepted.
        if (changeData.mainClassId == classData?.GetID())
        {
            cardMasteryMeter.SetChangeData(changeData);
            return true;
        }
        return false;
    }

    public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, System.Action<Vector3> handleChangeApplied)
    {
        // Returns the card meter's own coroutine, so the caller waits on the meter's animation
        // directly.
        return cardMasteryMeter.AnimateChangeCoroutine(timing, handleChangeApplied);
    }
}
