/*
 * Shows pooled toast notifications during gameplay for three kinds of events: other players'
 * presence events, pub/sub connection state changes, and a cross-play warning when a multiplayer
 * run starts. The dependency injector supplies the managers. Signal listeners are attached when a
 * provider is mapped and detached when it is removed or this object is destroyed. Every display
 * path takes a widget from the pool, puts it first among its siblings, shows it, and increments
 * notificationCount. Each widget's release callback returns it to the pool and decrements the
 * count, which keeps the number on screen below maxNotificationUIs.
 */
using LansaLix;
using LansaLix.Audio;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

public class PresenceNotificationHandler : MonoBehaviour, IClient
{
    //===============================================================
    // Serialized
    //===============================================================

    [SerializeField] BalanceData balanceData = null;
    [SerializeField] TransformResizer transformResizer = null;
    [SerializeField] private PresenceNotificationUI exemplarNotificationUI = null;
    /// <summary>
    /// This is both the pool size and the cap on visible notifications. With 0, nothing is ever
    /// shown because every path requires notificationCount to be below it.
    /// </summary>
    [SerializeField] private int maxNotificationUIs = 0;

    //===============================================================
    // Fields
    //===============================================================

    PubSubManager pubsubManager = null;
    ScreenManager screenManager = null;
    SoundManager soundManager = null;
    SaveManager saveManager = null;
    GameStateManager gameStateManager = null;

    ObjectPoolPrefabs<PresenceNotificationUI> notificationPool = null;
    /// <summary>
    /// Counts notifications currently on screen. ReleaseNotification is the only place it goes
    /// down.
    /// </summary>
    int notificationCount = 0;

    //===============================================================
    // Lifecycle
    //===============================================================

    protected void Start()
    {
        DepInjector.AddClient(this);

        // The pool is built from the scene exemplar before that exemplar is deactivated.
        notificationPool = new ObjectPoolPrefabs<PresenceNotificationUI>(exemplarNotificationUI, transform, (uint)maxNotificationUIs, (uint)maxNotificationUIs, 0);
        exemplarNotificationUI.gameObject.SetActive(false);
    }

    protected void OnDestroy()
    {
        DepInjector.RemoveClient(this);

        if (pubsubManager != null)
        {
            pubsubManager.PresenceChangedSignal.RemoveListener(HandlePresenceChanged);
            pubsubManager.ConnectionStateSignal.RemoveListener(HandleConnectionState);
        }

        if (gameStateManager != null)
        {
            gameStateManager.runStartedSignal.RemoveListener(HandleRunStarted);
        }
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        // Listeners are attached only when MapProvider returns true for this provider, which pairs
        // with the removals in ProviderRemoved and OnDestroy.
        if (DepInjector.MapProvider(newProvider, ref pubsubManager))
        {
            pubsubManager.PresenceChangedSignal.AddListener(HandlePresenceChanged);
            pubsubManager.ConnectionStateSignal.AddListener(HandleConnectionState);

        }

        if (DepInjector.MapProvider(newProvider, ref gameStateManager))
        {
            gameStateManager.runStartedSignal.AddListener(HandleRunStarted);
        }


        DepInjector.MapProvider(newProvider, ref screenManager);
        DepInjector.MapProvider(newProvider, ref soundManager);
        DepInjector.MapProvider(newProvider, ref saveManager);
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
        // Listeners are detached from the provider that is being removed, and the matching field
        // is cleared so the OnDestroy cleanup skips it.
        if (removeProvider is PubSubManager jm)
        {
            jm.PresenceChangedSignal.RemoveListener(HandlePresenceChanged);
            jm.ConnectionStateSignal.RemoveListener(HandleConnectionState);
            pubsubManager = null;
        }
        else if (removeProvider is GameStateManager gmm)
        {
            gmm.runStartedSignal.RemoveListener(HandleRunStarted);
            gameStateManager = null;
        }
        DepInjector.UnmapProvider(removeProvider, ref screenManager);
    }

    //===============================================================
    // Public
    //===============================================================
    public void NewProviderFullyInstalled(IProvider newProvider) { }

    //===============================================================
    // Private
    //===============================================================

    private void HandlePresenceChanged(PubSubPresence presence)
    {
        // The local player's own presence events never produce a toast.
        if(presence.IsCurrentPlayer == true)
        {
            return;
        }

        // Only presence events that pass CanNotify are shown, and only while there is still room
        // under the cap. If the gameplay screen is not active, the event is dropped and not
        // queued.
        if (PresenceNotificationUI.CanNotify(presence) && notificationCount < maxNotificationUIs)
        {
            if (screenManager.IsGameplayScreenActive())
            {
                PresenceNotificationUI notification = notificationPool.Retrieve();
                // As the first sibling, the newest notification is laid out ahead of the older
                // ones.
                notification.transform.SetAsFirstSibling();
                // ReleaseNotification is passed as the callback so the widget can give itself
                // back. In Class runs, null is passed instead of the sound manager, so the toast
                // appears without a sound effect.
                notification.Show(presence, balanceData.GetAnimationTimingData(), ReleaseNotification, saveManager, saveManager.GetRunType() != RunType.Class ? soundManager : null);
                notificationCount++;
                // Runs after notificationCount++ so the container animates for every new toast.
                TweenTransform();
            }
        }
    }

    private void HandleRunStarted(RunType runType)
    {
        if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.CrossNetworkPlayToggle))
        {
            if (PreferencesManager.Instance.CrossNetworkPlayEnabled && RunTypeUtil.IsMultiplayer(runType))
            {
                // These checks are repeated inside the coroutine before it asks the platform for
                // permission.
                StartCoroutine(ShowCrossPlayWarning(runType));
            }
        }
    }

    private void HandleConnectionState(PubSubManager.PubSubConnectedState connectedState)
    {
        if (notificationCount < maxNotificationUIs)
        {
            if (screenManager.IsGameplayScreenActive())
            {
                PresenceNotificationUI notification = notificationPool.Retrieve();
                notification.transform.SetAsFirstSibling();

                // Connected shows the reconnected text; any other state shows the
                // attempting-to-reconnect text.
                string locKey = connectedState == PubSubManager.PubSubConnectedState.Connected
                    ? "Message_Connection_Reconnected" 
                    : "Message_Connection_AttemptReconnect";
                
                notification.ShowLocText(locKey, balanceData.GetAnimationTimingData(), ReleaseNotification);
                notificationCount++;
                TweenTransform();
            }
        }
    }

    private void TweenTransform()
    {
        // First applies the resizer's alternative dimensions with the flag set to true and no
        // duration, then applies them with the flag set to false over
        // presenceNotificationTweenDuration using DOTween's OutBack ease.
        transformResizer.ApplyAlternativeDimensions(true);
        transformResizer.ApplyAlternativeDimensions(false, balanceData.GetAnimationTimingData().presenceNotificationTweenDuration, DG.Tweening.Ease.OutBack);
    }

    private void ReleaseNotification(PresenceNotificationUI notification)
    {
        // The pool is null-checked here, but the count is decremented whether or not the pool
        // exists.
        notificationPool?.Release(notification);
        notificationCount--;
    }

    IEnumerator ShowCrossPlayWarning(RunType runType)
    {
        if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.CrossNetworkPlayToggle))
        {
            if (PreferencesManager.Instance.CrossNetworkPlayEnabled == true && RunTypeUtil.IsMultiplayer(runType) == true)
            {
                // The result of this platform permission check decides whether the warning is
                // shown. The coroutine polls the task once per frame until it finishes.
                Task<PermissionCheckResult> crossPlayCheckTask = AppManager.PlatformServices.IsCrossPlayAllowed(false);
                yield return new WaitUntil(() => { return crossPlayCheckTask.IsCompleted; });

                // A faulted or cancelled task, or a missing privilege, ends the coroutine and no
                // warning appears.
                if (crossPlayCheckTask.Status != TaskStatus.RanToCompletion || crossPlayCheckTask.Result.HasPrivilege == false)
                {
                    yield break;
                }
            }
        }


        // The warning waits until gameplay is on screen and then another three seconds.
        yield return new WaitUntil(() => { return screenManager.IsGameplayScreenActive(); });
        yield return new WaitForSeconds(3f);

        // The cap is checked again after the waits, because other notifications may have filled
        // the slots in the meantime. If there is no room, the warning is dropped.
        if (notificationCount < maxNotificationUIs)
        {
            PresenceNotificationUI notification = notificationPool.Retrieve();
            notification.transform.SetAsFirstSibling();

            notification.ShowLocText("Message_CrossPlayWarning_Active", balanceData.GetAnimationTimingData(), ReleaseNotification);
            notificationCount++;
            TweenTransform();
        }
    }

}
