/*
 * Shows pooled popup notifications over a character or a room. When the data carries a sprite and
 * is not already icon-only, it is split into an extra icon-only popup alongside the text popup.
 * Instances come from an object pool that is built only once a PreferencesManager provider
 * appears. Each popup's completion callback deactivates it and releases it back to the pool. For
 * characters, notifications of the same source are spaced apart by a set interval, and the delay
 * is passed to the popup as a wait time.
 */
using System;
using LansaLix;
using UnityEngine;

public sealed class PopupNotificationManager : MonoBehaviour, IProvider, IClient 
{
    public interface NotificationAnchor { }
    [SerializeField] private PopupNotificationUI notificationPrefab;
    /// <summary>
    /// This is the minimum number of seconds between two notifications of the same source on one
    /// character.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float timeBetweenNotifications;
    private ObjectPool<PopupNotificationUI> notificationsPool; 
    
    public void ShowNotification(PopupNotificationUI.NotificationData notificationData, CharacterUI parentCharacter)
    {
        if (parentCharacter == null)
        {
            LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Gameplay, "Cannot instance a notification on a null source. All notifications must have a source.");
            return;
        }

        PopupNotificationUI textNotificationInstance = GetInstanceFromPool(parentCharacter.transform);
        
        float waitTime = 0f;

        float lastNotificationTime = parentCharacter.GetLastNotificationTime(notificationData.source);
        float currentTime = Time.time;

        // If the last scheduled time plus the interval is still ahead, this notification is pushed
        // to that moment. For example, an interval of 0.5, a last time of 10.0 and a current time
        // of 10.2 give a scheduled time of 10.5 and a wait of 0.3 seconds.
        if(lastNotificationTime + timeBetweenNotifications > currentTime)
        {
            currentTime = lastNotificationTime + timeBetweenNotifications;
            waitTime = Mathf.Abs(currentTime - Time.time);
        }

        // The scheduled time is stored, not the real time, so a burst stacks up. Three calls at
        // 10.0 with an interval of 0.5 start at 10.0, 10.5 and 11.0.
        parentCharacter.SetLastNotificationTime(notificationData.source, currentTime);

        if (notificationData.sprite != null && notificationData.source != PopupNotificationUI.Source.IconOnly)
        {
            PopupNotificationUI iconNotificationInstance = GetInstanceFromPool(parentCharacter.transform);
            
            var newNotificationData = notificationData.TransformSource(PopupNotificationUI.Source.IconOnly);
            // The icon-only source is stamped as well, so later icon popups on this character are
            // spaced from this one.
            parentCharacter.SetLastNotificationTime(newNotificationData.source, currentTime);
            iconNotificationInstance.ShowNotification(newNotificationData, parentCharacter, waitTime, ()=>
            {
                iconNotificationInstance.gameObject.SetActive(false);
                notificationsPool.Release(iconNotificationInstance);
            });
        }

        // Show text notification
        textNotificationInstance.ShowNotification(notificationData, parentCharacter, waitTime, () =>
        {
            textNotificationInstance.gameObject.SetActive(false);
            notificationsPool.Release(textNotificationInstance);
        });
    }
    
    public void ShowNotification(PopupNotificationUI.NotificationData notificationData, RoomState roomState)
    {
        // Room popups get no null check and no spacing delay, but the icon is still split off in
        // the same way.
        if (notificationData.sprite != null && notificationData.source != PopupNotificationUI.Source.IconOnly)
        {
            // Show icon notification
            PopupNotificationUI iconNotificationInstance = GetInstanceFromPool(roomState.transform);
            
            var newNotificationData = notificationData.TransformSource(PopupNotificationUI.Source.IconOnly);
            iconNotificationInstance.ShowNotification(newNotificationData, roomState, ()=>
            {
                iconNotificationInstance.gameObject.SetActive(false);
                notificationsPool.Release(iconNotificationInstance);
            });
        }

        // Show text notification
        PopupNotificationUI textNotificationInstance = GetInstanceFromPool(roomState.transform);
        
        textNotificationInstance.ShowNotification(notificationData, roomState, ()=>
        {
            textNotificationInstance.gameObject.SetActive(false);
            notificationsPool.Release(textNotificationInstance);
        });
    }

    private PopupNotificationUI GetInstanceFromPool(Transform parentTransform)
    {
        PopupNotificationUI instance = notificationsPool.Retrieve();
        instance.gameObject.SetActive(true);
        instance.transform.SetParent(parentTransform);
        instance.transform.SetParent(transform, worldPositionStays: true);
        // Reparenting keeps world scale by adjusting local scale, so local scale is reset to one.
        instance.transform.localScale = Vector3.one;
        return instance;
    }

    private void Start()
    {
        DepInjector.AddProvider(this);
    }

    private void OnDestroy()
    {
        DepInjector.RemoveProvider(this);
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        if(newProvider is PreferencesManager preferencesManager)
        {
            // ShowNotification needs this pool, so it only works after a PreferencesManager is
            // announced. Accessibility colors are set once, when each instance is created.
            notificationsPool = new ObjectPool<PopupNotificationUI>(() =>
            {
                PopupNotificationUI notification = Instantiate(notificationPrefab, transform);
                notification.gameObject.SetActive(false);
                notification.SetAccessibilityColors(preferencesManager.GetAccessibilityColors());
                return notification;
            }, 20u, 10u);
        }
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
    }
}
