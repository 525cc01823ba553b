using DG.Tweening;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Moves a marker along a MapPath by tweening a distance value; sectionPos and currentDistance
/// describe where it sits now.
/// </summary>
public class MapTrain : MonoBehaviour
{
    [SerializeField] protected BalanceData balanceData;
    [SerializeField] protected MapPath path;
    [SerializeField] protected Image emoteImage;

    protected float currentDistance;
    protected Tween movementTween;
    private CoroutineController animateEmoteImageCoroutine;

    public MapPath.SectionPos sectionPos { get; private set; }

    public enum RouteModification
    {
        None,
        StartHalfway,
        EndHalfway,
    }

    private void Start()
    {
        emoteImage.color = Color.clear;
    }

    private void OnDestroy()
    {
        animateEmoteImageCoroutine?.Stop();
        KillTweens();
    }

    public void SetMapPath(MapPath path)
    {
        this.path = path;
    }

    public virtual void KillTweens()
    {
        movementTween?.Kill();
        movementTween = null;
    }
    
    /// <summary>
    /// Returns the tween duration so callers can wait for it. A delay is added before the movement
    /// starts but is not included in the returned time.
    /// </summary>
    public float MoveToPosition(MapPath.SectionPos pos, TweenCallback callback = null, 
        RouteModification routeModification = RouteModification.None, float delay = 0)
    {
        // if the map train is moving up to the next section or down to the previous section,
        // then set the position so it "teleports" to the beginning or end of the next section.
        // this is because the beginning and end of each section aren't necessarily directly
        // passable between (or rather it's okay to teleport across the gap in authored artwork)
        if (sectionPos.section < pos.section)
        {
            SetPosition(new MapPath.SectionPos(pos.section, MapPath.TravelState.Entering, pos.pathIndex));
        }
        else if (sectionPos.section > pos.section)
        {
            SetPosition(new MapPath.SectionPos(pos.section, MapPath.TravelState.Leaving, pos.pathIndex));
        }

        // Assigned after the teleport above so PositionAlongPath samples the destination section
        // from here on.
        sectionPos = pos;
        
        var endDistance = GetDistanceAlongPath(pos);
        
        switch (routeModification)
        {
            case RouteModification.StartHalfway:
                // Skips the first half of the route: for an end distance of 10 the marker jumps to
                // 5 and tweens from there.
                currentDistance = endDistance / 2;
                break;
            case RouteModification.EndHalfway:
                // Stops at the midpoint: for an end distance of 10 the tween ends at 5, while
                // sectionPos still names the full destination.
                endDistance /= 2;
                break;
        }
        
        PositionAlongPath(currentDistance);
        
        // animation is based on distance traveled because distance along
        // the path varies per line type, especially at the beginning and end
        // of each section where the train is in the middle of travelling
        // from or to another zone. this way each component that calls this function
        // doesn't have to have its own timing constant balancing, and I don't have
        // to do any math or develop any kind of loose standards for how long animations
        // should be
        float animationTime = Mathf.Abs(endDistance - currentDistance) * balanceData.GetAnimationTimingData().mapTrainMovementFactor;
        
        // Kill any running tween first so two tweens never write the position at once.
        movementTween?.Kill();
        movementTween = DOVirtual.Float(currentDistance, endDistance, 
            animationTime, PositionAlongPath);

        movementTween.SetDelay(delay);
        
        movementTween.SetEase(Ease.InOutQuad);
        
        if (callback != null)
        {
            movementTween.OnComplete(callback);
        }

        return animationTime;
    }

    public void SetPosition(MapPath.SectionPos pos)
    {
        sectionPos = pos;
        PositionAlongPath(GetDistanceAlongPath(pos));
    }

    protected virtual float GetDistanceAlongPath(MapPath.SectionPos pos)
    {
        return path.GetDistanceAlongPath(pos);
    }

    protected void PositionAlongPath(float distanceAlongPath)
    {
        currentDistance = distanceAlongPath;
        transform.position = path.GetPosition(sectionPos, distanceAlongPath);
    }

    public void AnimateEmote(Sprite sprite)
    {
        animateEmoteImageCoroutine?.Stop();
        animateEmoteImageCoroutine = this.StartCoroutineController(EmoteAnimationHelper.EmoteAnimationCoroutine(emoteImage, sprite));
    }
}
