/*
 * Feeds a room's corruption values to a RoomCorruptionIndicator whenever the room UI is shown. It
 * reads current, preview, maximum and permanent corruption from the RoomState and caches them.
 * Only when at least one value differs from the cached copy does it build a CorruptionInfo and
 * call SetCorruption, so unchanged rooms skip the pip rebuild and the reset of blinking tweens.
 */
using UnityEngine;

public sealed class RoomCorruptionUI : RoomUIDisplayBase
{
    [SerializeField] private RoomCorruptionIndicator corruptionIndicator;

    private int currentCorruption;
    private int currentPreviewCorruption;
    private int maxCorruption;
    private int currentPermanentCorruption;

    protected override void OnDestroy()
    {
        base.OnDestroy();
        KillPipsTween();
    }

    public void KillPipsTween()
    {
        corruptionIndicator?.KillPipsTweens();
    }

    private bool GetAndCompareCorruptionInfo(RoomState room)
    {
        var nonPreview = room.GetCurrentNonPreviewCorruption();
        // With previews disallowed the preview equals current, so the indicator blinks no pip.
        var preview = nonPreview;
        if (room.GetCorruptionUIPreviewsAllowed())
        {
            preview = room.GetCurrentPreviewCorruption();
        }
        var max = room.GetMaxCorruption();
        var permanent = room.GetPermanentCorruption();
        // The cached fields start at zero, so a room whose four values are all zero never triggers
        // a first SetCorruption call.
        if (nonPreview != currentCorruption 
            || preview != currentPreviewCorruption 
            || max != maxCorruption 
            || permanent != currentPermanentCorruption)
        {
            currentCorruption = nonPreview;
            currentPreviewCorruption = preview;
            maxCorruption = max;
            currentPermanentCorruption = permanent;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Animated and non-animated showing behave the same.
    /// </summary>
    protected override void DoShowAnimate(RoomState room)
    {
        DoShowNonAnimate(room);
    }

    protected override void DoShowNonAnimate(RoomState room)
    {
        if (GetAndCompareCorruptionInfo(room))
        {
            var info = new CorruptionInfo
            {
                currentCorruption = currentCorruption,
                currentPreviewCorruption = currentPreviewCorruption,
                maxCorruption = maxCorruption,
                currentPermanentCorruption = currentPermanentCorruption
            };
            corruptionIndicator.SetCorruption(info);
        }
    }

    public RectTransform GetContentRectTransform()
    {
        return corruptionIndicator.GetComponent<RectTransform>();
    }
}
