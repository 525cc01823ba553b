/*
 * Draws a room's corruption as a row of pips with an overflow strip beside it. SetCorruption runs
 * three steps in order. First it rebuilds the main pips if the maximum or permanent count changed,
 * then it colours and shows them for current and preview corruption, then it shows extra pips for
 * corruption beyond the main row. The main pips' Image components are kept in
 * corruptionIndicators, which the later steps and the tween cleanup read, so the rebuild has to
 * come first. The main and overflow container widths both come from the same pip sizing formula.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class RoomCorruptionIndicator : MonoBehaviour
{
    [SerializeField] private Color previewColor;
    [SerializeField] private RoomCorruptionObject roomCorruptionObjectPrefab;

    [Header("Overall Layout Properties")]
    [SerializeField] private HorizontalLayoutGroup overflowContainer;
    [SerializeField] private Image overflowContainerBackground;
    [SerializeField] private Sprite overflowPipGraphic;
    [SerializeField] private Color overflowBackingColor;
    [SerializeField] private Color overflowPipHighlightedColor;

    [Header("Max Properties")]
    [SerializeField, LocalizedTextKey] private string maxRoomSizeTextKey;
    [SerializeField] private TMP_Text maxRoomTextElement;

    [Header("Sizing Properties for Dynamic Layouts")]
    [SerializeField] private float fixedBufferWidth = 14.0f;
    [SerializeField] private float pipIndicatorWidth = 24.0f;
    [SerializeField] private float pipIndicatorBufferWidth = 2.0f;
    private const float OverflowLeftPadding = 1.0f;

    /// <summary>
    /// Set back to false when the pip layout must be rebuilt; SetupMainPips instantiates pips only
    /// while it is false.
    /// </summary>
    private volatile bool hasSetUpDisplay;

    /// <summary>
    /// Main pip instances, null until the first SetCorruption; numPermanentPips is the permanent
    /// count they were last rebuilt for.
    /// </summary>
    private List<RoomCorruptionObject> pips;
    /// <summary>
    /// Overflow pips are created on demand and kept, hidden when not needed, rather than destroyed.
    /// </summary>
    private List<RoomCorruptionObject> overflowPips;
    private int numPermanentPips;

    /// <summary>
    /// Pip graphics of the main row, in order; the pip at index i is lit when current corruption
    /// exceeds i.
    /// </summary>
    private List<Image> corruptionIndicators = new List<Image>();

    /// <summary>
    /// Color.clear doubles as the "not computed yet" marker for the lazily built half-alpha preview
    /// colour.
    /// </summary>
    private Color _previewBlinkColor = Color.clear;
    private Color PreviewBlinkColor
    {
        get
        {
            if (_previewBlinkColor == Color.clear)
            {
                _previewBlinkColor = new Color(previewColor.r, previewColor.g, previewColor.b,
                    previewColor.a / 2.0f);
            }

            return _previewBlinkColor;
        }
    }

    private void Start()
    {
        // The label is filled from its localization key once and starts hidden.
        maxRoomTextElement.text = maxRoomSizeTextKey.Localize();
        maxRoomTextElement.enabled = false;
    }

    private void OnDestroy()
    {
        KillPipsTweens();
    }

    /// <summary>
    /// Stops any running colour tweens on the main pips; the null-conditional skips list entries
    /// that are null.
    /// </summary>
    public void KillPipsTweens()
    {
        foreach (Image corruptionIndicator in corruptionIndicators)
        {
            corruptionIndicator?.DOKill();
        }
    }

    public void SetCorruption(CorruptionInfo corruptionInfo)
    {
        SetupMainPips(corruptionInfo);
        ShowHideMainPips(corruptionInfo);
        ShowHideOverflowPips(corruptionInfo);
    }

    /// <summary>
    /// Width of a row of count pips, plus a fixed buffer on each side and a gap between neighbours.
    /// For example, with the default sizes and count 4 it is 14*2 + 24*4 + 2*3 = 130.
    /// </summary>
    private float GetContainerWidth(int count)
    {
        return fixedBufferWidth * 2 
               + pipIndicatorWidth * count 
               + (pipIndicatorBufferWidth * (count - 1));
    }

    private void SetupMainPips(CorruptionInfo corruptionInfo)
    {
        if (pips != null)
        {
            // A change in either the pip count or the number of permanent pips means the existing
            // pips cannot be reused, so all are destroyed and rebuilt.
            if (corruptionInfo.maxCorruption != pips.Count
                || corruptionInfo.currentPermanentCorruption != numPermanentPips)
            {
                foreach (RoomCorruptionObject pip in pips)
                {
                    // Unity's Destroy only takes effect at the end of the frame, so detaching
                    // first removes the pip from this layout right away.
                    pip.gameObject.transform.SetParent(null);
                    Destroy(pip.gameObject);
                }
                pips.Clear();

                numPermanentPips = corruptionInfo.currentPermanentCorruption;
                hasSetUpDisplay = false;
            }
        }

        if (!hasSetUpDisplay)
        {
            hasSetUpDisplay = true;

            pips = new List<RoomCorruptionObject>();
            // Rebuilt in step with pips so that index i in both lists refers to the same pip; the
            // first currentPermanentCorruption pips get the permanent sprite.
            corruptionIndicators.Clear();
            for (int i = 0; i < corruptionInfo.maxCorruption; i++)
            {
                var pip = Instantiate(roomCorruptionObjectPrefab, Vector3.zero, Quaternion.identity, transform);
                pips.Add(pip);
                pip.transform.localPosition = Vector3.zero;
                pip.SetUsePermanentSprite(i < corruptionInfo.currentPermanentCorruption);
                corruptionIndicators.Add(pip.PipGraphic);
            }

            RectTransform rectTransform = GetComponent<RectTransform>();
            var offsetMax = rectTransform.offsetMax;
            // Sets the right edge of this rect to the row width, so the indicator grows or shrinks
            // with the maximum corruption.
            offsetMax.x = GetContainerWidth(corruptionInfo.maxCorruption);
            rectTransform.offsetMax = offsetMax;
        }
    }

    private void ShowHideMainPips(CorruptionInfo corruptionInfo)
    {
        var myCorruption = corruptionInfo.currentCorruption;
        var previewCorruption = corruptionInfo.currentPreviewCorruption;

        for (int i = 0; i < corruptionIndicators.Count; i++)
        {
            var corruptionIndicator = corruptionIndicators[i];

            if (corruptionIndicator != null)
            {
                // Any running blink from the previous state is stopped and the colour reset before
                // the new state is applied; the implicit bool check also treats a destroyed Image
                // as absent.
                corruptionIndicator.DOKill();
            }

            if (corruptionIndicator)
            {
                corruptionIndicator.color = Color.white;
            }
            
            corruptionIndicator?.gameObject.SetActive(i < myCorruption);

            // The XNOR picks the pips that blink. Both true means a preview adds a pip beyond
            // current; both false means a preview removes a currently lit one. Example: current 2
            // and preview 4 blinks pips 2 and 3; current 3 and preview 1 blinks pips 1 and 2;
            // equal values blink nothing.
            var anyPreview = i >= myCorruption;
            var lessThanPreview = i < previewCorruption;
            if (!(anyPreview ^ lessThanPreview))
            {
                if (corruptionIndicator)
                {
                    corruptionIndicator.color = PreviewBlinkColor;
                }

                corruptionIndicator?.gameObject.SetActive(true);
                // Loops endlessly between the half-alpha colour and the full preview colour until
                // the next DOKill on this image.
                corruptionIndicator?.DOColor(previewColor, 0.5f)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetEase(Ease.InOutQuad);
            }
        }
    }

    private void ShowHideOverflowPips(CorruptionInfo corruptionInfo)
    {
        // Only current corruption above the main pip count is shown here; preview corruption has
        // no overflow display.
        var myOverflowCorruption = corruptionInfo.currentCorruption - corruptionIndicators.Count;
        var usesOverflowPips = myOverflowCorruption > 0;
        if (usesOverflowPips)
        {
            overflowPips ??= new List<RoomCorruptionObject>(corruptionIndicators.Count);

            // Starts at the existing count, so only the missing pips are instantiated, each with
            // the overflow sprite and colours.
            for (int i = overflowPips.Count; i < myOverflowCorruption; i++)
            {
                var overflowPip = Instantiate(roomCorruptionObjectPrefab, Vector3.zero, Quaternion.identity,
                    overflowContainer.transform);
                overflowPip.transform.localPosition = Vector3.zero;
                overflowPip.SetUsePermanentSprite(false);
                overflowPip.PipGraphic.sprite = overflowPipGraphic;
                overflowPip.PipGraphic.color = overflowPipHighlightedColor;
                overflowPip.BackgroundGraphic.color = overflowBackingColor;
                overflowPips.Add(overflowPip);
            }

            for (int i = 0; i < overflowPips.Count; i++)
            {
                // Pips past the needed count stay alive but hidden for later reuse.
                overflowPips[i].gameObject.SetActive(i < myOverflowCorruption);
            }

            var containerOffset = GetContainerWidth(corruptionInfo.maxCorruption);
            var overflowOffset = GetContainerWidth(myOverflowCorruption);
            RectTransform rect = overflowContainer.GetComponent<RectTransform>();
            var newOffsetMinX = rect.offsetMin;
            var newOffsetMaxX = rect.offsetMax;
            // Places the overflow strip just right of the main row. With a main width of 130 and
            // two overflow pips (width 28 + 48 + 2 = 78), the offsets become 131 and 209.
            newOffsetMinX.x = containerOffset + OverflowLeftPadding;
            newOffsetMaxX.x = newOffsetMinX.x + overflowOffset;
            rect.offsetMin = newOffsetMinX;
            rect.offsetMax = newOffsetMaxX;
        }

        // Runs whether or not there is overflow, so dropping back within the main row hides the
        // strip.
        overflowContainer.gameObject.SetActive(usesOverflowPips);
    }
}
