/*
 * Animates reward icons flying from where they were earned to the HUD element that counts that
 * reward type. Receivers register themselves per type. CreateFloatingReward takes an icon from a
 * pool, while CreateFloatingRewardFromObject reuses an existing object. StartFloatingReward
 * attaches a trail, tweens the icon to its receiver, then runs cleanup and the caller's callback.
 * Generic rewards skip receivers and play a highlight tween toward the manager's own position.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using LansaLix;
using LansaLix.Logging;

public class FloatingRewardManager : MonoBehaviour, IProvider, IClient
{
    [SerializeField]
    private BalanceData balanceData;

    [SerializeField]
    private List<RewardTypeSprite> defaultRewardTypeSprites = new ();

    [SerializeField]
    private FloatingRewardUI floatingRewardPrefab;

    private ObjectPoolPrefabs<FloatingRewardUI> floatingRewardPool;

    /// <summary>
    /// One receiver per reward type; registering a second receiver for the same type replaces the
    /// first.
    /// </summary>
    private Dictionary<RewardType, FloatingRewardReceiver> receivers = new ();

    private Dictionary<RewardType, Sprite> defaultSpritesByRewardType;

    private GameVFXManager vfxManager;
    
    protected void Awake()
    {
        // ToDictionary throws if the serialized list contains the same reward type twice.
        defaultSpritesByRewardType = defaultRewardTypeSprites.ToDictionary(x => x.rewardType, x => x.sprite);
    }
    
    protected void Start()
    {
        DepInjector.AddProvider(this);
        // Pooled floating rewards can only be created once Start has built the pool.
        floatingRewardPool = new ObjectPoolPrefabs<FloatingRewardUI>(floatingRewardPrefab, transform);
    }

    protected void OnDestroy()
    {
        DepInjector.Remove<FloatingRewardManager>(this);
        floatingRewardPool.ReleaseAll();
    }

    public void RegisterReceiver(FloatingRewardReceiver receiver)
    {
        receivers[receiver.rewardType] = receiver;
    }

    public void UnregisterReceiver(FloatingRewardReceiver receiver)
    {
        // Removes only if this receiver is still the registered one, so a stale receiver cannot
        // unregister its replacement. A type that is not registered is left alone.
        if (receivers.TryGetValue(receiver.rewardType, out var current) && current == receiver)
        {
            receivers.Remove(receiver.rewardType);
        }
    }

    public FloatingRewardReceiver GetReciever(RewardType type)
    {
        return receivers.GetValueOrDefault(type);
    }

    public void CreateFloatingRewardFromObject(FloatingRewardUI.Data rewardData, GameObject gameObject, System.Action floatingRewardReceivedCallback = null, bool endWithObjectDisabled = false)
    {
        // Reuses an existing FloatingRewardObjectUI or adds one. SetParent records the original
        // parent, local position and scale so they can be restored when the tween completes.
        var objectUI = gameObject.GetComponent<FloatingRewardObjectUI>() ?? gameObject.AddComponent<FloatingRewardObjectUI>();
        objectUI.SetParent(transform);
        StartFloatingReward(objectUI, rewardData, floatingRewardReceivedCallback, () =>
        {
            if (endWithObjectDisabled) { gameObject.SetActive(false); }
        });
    }

    public void CreateFloatingRewardFromMapNode(FloatingRewardUI.Data rewardData, Vector3 rewardScreenPoint)
    {
        // rewardScreenPoint is in viewport coordinates (0 to 1 across the screen), converted to
        // world space through the main camera.
        rewardData.startPos = Camera.main.ViewportToWorldPoint(rewardScreenPoint);
        CreateFloatingReward(rewardData);
    }

    public void CreateFloatingReward(FloatingRewardUI.Data rewardData, System.Action floatingRewardReceivedCallback = null)
    {
        // Fills in the per-type default sprite when the caller supplied none.
        if (rewardData.sprite == null && defaultSpritesByRewardType.ContainsKey(rewardData.type))
        {
            rewardData.sprite = defaultSpritesByRewardType[rewardData.type];
        }

        // With no sprite there is nothing to animate, so the reward counts as received immediately
        // and no pooled icon is taken.
        if (rewardData.sprite == null)
        {
            floatingRewardReceivedCallback?.Invoke();
            return;
        }

        var rewardUI = floatingRewardPool.Retrieve();
        rewardUI.transform.position = rewardData.startPos;
        // The pooled icon goes back to the pool in the cleanup step once its flight ends.
        StartFloatingReward(rewardUI, rewardData, floatingRewardReceivedCallback, () => floatingRewardPool.Release(rewardUI));
    }

    private void StartFloatingReward(FloatingRewardUI rewardUI, FloatingRewardUI.Data rewardData, System.Action floatingRewardReceivedCallback, System.Action cleanUpCallback = null )
    {
        rewardUI.SetUp(rewardData, balanceData.GetAnimationTimingData().floatingRewardMoveDuration);
        var trailType = CardTrailManager.TrailType.SmallReward;
        // Cards get the normal trail; every other reward type gets the small reward trail.
        if(rewardData.type == RewardType.Card)
        {
            trailType = CardTrailManager.TrailType.Normal;
        }

        CardTrail rewardTrail = GameObjectUtil.OrNull(vfxManager)?.CardTrailManager.AttachTrail(rewardUI.transform, trailType, CardTrailManager.TrailLocation.HUD, true);
        if (rewardData.type == RewardType.Generic)
        {
            rewardUI.DoHighlightTween(transform.position, () =>
            {
                cleanUpCallback?.Invoke();
                floatingRewardReceivedCallback?.Invoke();
                GameObjectUtil.OrNull(vfxManager)?.CardTrailManager.ReleaseTrail(rewardTrail);
            });
            return;
        }

        // Without a receiver, cleanup runs but the caller's received callback is not invoked.
        if (!receivers.TryGetValue(rewardData.type, out var receiver) || receiver == null)
        {
            Log.Error(LogGroups.UI, $"Can't create a FloatingReward of type {rewardData.type} because no receiver for that type has been registered!");
            cleanUpCallback?.Invoke();
            return;
        }

        // The receiver adds the icon to its pending list before the flight, so its displayed count
        // can leave that amount out until the icon arrives.
        var targetPos = receiver.PrepareToReceiveFloatingReward(rewardUI);
        rewardUI.TweenToPos(targetPos, () =>
        {
            // Order on arrival: the receiver applies the reward, then cleanup runs (pool release
            // or object handling), then the caller's callback, then the trail is released.
            receiver.ReceiveFloatingReward(rewardUI);
            cleanUpCallback?.Invoke();
            floatingRewardReceivedCallback?.Invoke();
            GameObjectUtil.OrNull(vfxManager)?.CardTrailManager.ReleaseTrail(rewardTrail);
        }, rewardData.useAlternateYTween ? Ease.InQuart : Ease.InBack);
    }

    /// <summary>
    /// vfxManager is set and cleared through these provider callbacks. Trail calls go through
    /// OrNull, so they are skipped while no VFX manager is mapped.
    /// </summary>
    public void NewProviderAvailable(IProvider newProvider)
    { 
        DepInjector.MapProvider(newProvider, ref vfxManager);
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
        DepInjector.UnmapProvider(removeProvider, ref vfxManager);
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
    }

    [System.Serializable]
    private struct RewardTypeSprite
    {
        public RewardType rewardType;
        public Sprite sprite;
    }
}
