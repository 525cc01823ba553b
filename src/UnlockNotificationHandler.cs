/*
 * Shows a notification when a class is unlocked. The handler registers with DepInjector, receives
 * the SaveManager through NewProviderAvailable, and listens to its unlockClassSignal. Each unlock
 * fills in a localized message and plays a sound outside Class runs. The resizer is set to its
 * alternative dimensions at once, then tweened back with OutBack easing over the configured
 * duration.
 */
using DG.Tweening;
using LansaLix;
using UnityEngine;

public class UnlockNotificationHandler : MonoBehaviour, IClient
{
    [SerializeField] BalanceData balanceData;
    [SerializeField] TransformResizer transformResizer;
    [SerializeField] NotificationUI notificationUI;
    [SerializeField, LocalizedTextKey] string unlockNotificationFormatKey;
    
    SaveManager saveManager;

    protected void Start()
    {
        DepInjector.AddClient(this);
        
        notificationUI.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        DepInjector.RemoveClient(this);
        
        // The null check covers the case where no SaveManager was ever provided, which also means
        // no listener was ever added.
        saveManager?.unlockClassSignal.RemoveListener(HandleUnlockClassSignal);
    }

    private void HandleUnlockClassSignal(ClassData classData)
    {
        ShowContent(string.Format(unlockNotificationFormatKey.Localize(),
                                                 notificationUI.ColorText(classData.GetTitle())));
    }

    private void ShowContent(string content)
    {
        // The sound plays only in runs that are not Class runs.
        if (saveManager != null && saveManager.GetRunType() != RunType.Class)
        {
            SoundManager.PlaySfxSignal.Dispatch("UI_MultiplayerNotif");
        }

        // Moving the notification to first sibling changes its draw order among its siblings.
        notificationUI.transform.SetAsFirstSibling();
        notificationUI.Show(content, balanceData.GetAnimationTimingData());
        
        // The first call snaps to the alternative dimensions with zero duration, so that the
        // second call always tweens from the same starting size.
        transformResizer.ApplyAlternativeDimensions(true, 0f, Ease.Unset, 0f);
        transformResizer.ApplyAlternativeDimensions(false, balanceData.GetAnimationTimingData().presenceNotificationTweenDuration, Ease.OutBack, 0f);
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        // The listener is attached only when MapProvider assigns saveManager through the ref
        // parameter and returns true.
        if (DepInjector.MapProvider(newProvider, ref saveManager))
        {
            saveManager.unlockClassSignal.AddListener(HandleUnlockClassSignal);
        }
    }

    public void NewProviderFullyInstalled(IProvider newProvider) {}

    public void ProviderRemoved(IProvider removeProvider) {}
}
