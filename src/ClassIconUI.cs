/*
 * Shows a class's title and its icon, taking the medium or the regular sprite according to a
 * serialized flag. The three-argument Set also fills the level meter. A null class sets a null
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClassIconUI : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private ClassLevelMeterUI classLevelMeter;
    [SerializeField] private TMP_Text label;
    [SerializeField] private bool useMediumClassIcon;

    public void Set(ClassData classData, int level, BalanceData balanceData)
    {
        Set(classData);
        classLevelMeter.ShowXP(level, 0, balanceData);
    }

    public void Set(ClassData classData)
    {
        icon.sprite = useMediumClassIcon ? classData?.GetIconMedium() : classData?.GetIcon();
        TextMeshProHelper.SetTextSafe(label, classData?.GetTitle());
    }
}
