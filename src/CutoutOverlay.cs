/*
 * Dims the screen with an Image whose material cuts a circular or rectangular hole around a point
 * or a UI element, and blocks raycasts only outside that hole. Show takes a Data request and
 * settles position, size and shape. It then either tweens the hole in from a larger size while
 * fading in, or applies everything at once. Refresh writes the current pos, size, feather and
 * outline into the material, which CreateMaterial clones in play mode. A single tween field is
 * tracked: focusing, fading out and pulsing each replace it, and OnDestroy kills it.
 */
using System;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[ExecuteInEditMode]
public class CutoutOverlay : MonoBehaviour, IGameUISubComponent, ICanvasRaycastFilter
{
    /// <summary>
    /// Caches the parent Canvas on first use. Feather, outline, padding and size factors are all
    /// fractions of this pixel height, e.g. 0.1 on a 1080-pixel canvas gives 108 pixels.
    /// </summary>
    private float canvasHeight
    {
        get
        {
            canvas = canvas ?? GetComponentInParent<Canvas>();
            return canvas.pixelRect.height;
        }
    }

    public enum Shape
    {
        Circle,
        Rectangle
    }

    public class Data
    {
        public RectTransform targetRectTransform;

        public Vector2 pos;

        /// <summary>
        /// Show multiplies this by canvas height; a zero vector keeps the current size.
        /// </summary>
        public Vector2 sizeFactor;

        public Shape shape;

        public bool pulse;

        public bool outline;

        public bool animate = true;

        public float overlayOpacity = 0.8f;
    }

    [SerializeField] private Vector2 pos;
    [SerializeField] private Vector2 size;

    [SerializeField] private float featherFactor;

    [SerializeField] private float outlineWidthFactor;

    [SerializeField] private Shape shape;

    [Space]
    [SerializeField] private float focusTweenDuration;

    [SerializeField] private float pulseTweenDuration;

    [SerializeField] private float pulseSizeFactor;

    [SerializeField] private RectTransform target;

    private RectTransform rectTransform;

    private Image image;

    private Material material;

    private Material materialClone; // Only set when running at runtime

    private Canvas canvas;

    private Tween tween;

    private float targetAlpha;

    private bool showOutline;

    private bool shouldPulse;

    private void Start()
    {
        Refresh();
    }

    private void OnDestroy()
    {
        tween?.Kill();
        ReleaseMaterial();
    }

    private void OnValidate()
    {
    }

    [ContextMenu("Refresh")]
    public void Refresh()
    {
        // Refresh can run from Start or the context menu before any Show, so the material is
        // created on demand.
        if (material == null)
        {
            CreateMaterial();
        }

        material.SetFloat("_PosX", pos.x);
        // Y is sent as its distance from the top of the canvas: on a 1080-pixel canvas, pos.y =
        // 200 is sent as 880.
        material.SetFloat("_PosY", canvasHeight - pos.y);
        material.SetFloat("_Width", size.x);
        material.SetFloat("_Height", size.y);
        material.SetFloat("_FeatherSize", featherFactor * canvasHeight);
        // Outline width stays zero unless the last Show asked for an outline.
        material.SetFloat("_OutlineSize", showOutline ? outlineWidthFactor * canvasHeight : 0f);
        material.SetFloat("_IsRect", shape == Shape.Rectangle ? 1 : 0);
    }

    public void Show(Data data)
    {
        if (material == null)
            CreateMaterial();

        // Set position and size:
        // If target transform is specified; sets position and size rect-fitted to the target.
        // Otherwise uses pos and sizeFactor.
        if (data.targetRectTransform)
            FocusTarget(data.targetRectTransform);
        else
            pos = data.pos;

        // A zero sizeFactor keeps the size just fitted by FocusTarget, or the previous size, so a
        // target can be highlighted without an explicit size.
        if (data.sizeFactor != default(Vector2))
			size = data.sizeFactor * canvasHeight;

        shape = data.shape;
        // The circle's diameter is read from size.x, so it is widened to cover the longer side:
        // 200×300 becomes 300×300.
        if (shape == Shape.Circle)
			size.x = Mathf.Max(size.x, size.y);

		targetAlpha = data.overlayOpacity;
        shouldPulse = data.pulse;
        showOutline = data.outline;

        if (data.animate)
        {
            AnimateIn();
        }
        else
        {
            // Any running focus or pulse tween is stopped first so it cannot overwrite the values
            // set here.
            tween?.Kill();
            image.color = image.color.SetAlpha(targetAlpha);
            Refresh();
            if (shouldPulse)
                StartPulse();
        }
    }

    /// <summary>
    /// Fits the overlay to the given target, which is a rect transform.
    /// </summary>
    private void FocusTarget(RectTransform target)
    {
        // An axis-aligned box around all four world corners still encloses a rotated target.
        var corners = new Vector3[4];
        target.GetWorldCorners(corners);

        var bounds = new Bounds(corners[0], Vector3.zero);
        for (var i = 1; i < corners.Length; i++)
        {
            bounds.Encapsulate(corners[i]);
        }

        Camera uiCam;
        var canvas = target.GetComponentInParent<Canvas>();
        // On a screen-space-overlay canvas, world positions are already screen pixels, so no
        // camera is used; other modes project through the canvas camera.
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
			uiCam = null;
        else
			uiCam = canvas.worldCamera;

        if (uiCam != null)
        {
            // World space canvas.
            pos  = uiCam.WorldToScreenPoint(bounds.center);
            var min = uiCam.WorldToScreenPoint(bounds.min);
            var max = uiCam.WorldToScreenPoint(bounds.max);
            size = max - min;
        } else
        {
            // Overlay canvas.
            pos  = bounds.center;
            size = bounds.size;
        }

        // Adds 3% of canvas height to both width and height, e.g. 32.4 pixels at 1080.
        var buffer = canvasHeight * 0.03f;
		size += new Vector2(buffer, buffer);
    }

    private void AnimateIn()
    {
        gameObject.SetActive(true);

        // The hole starts half a canvas height larger on each axis and shrinks to the fitted size:
        // at 1080 pixels, a 200×200 hole starts at 740×740.
        var startSize  = size + new Vector2(canvasHeight, canvasHeight) * 0.5f;
        var targetSize = size;


        image.color = image.color.SetAlpha(0f);

        tween?.Kill();
        tween = DOVirtual.Float(0f, 1f, focusTweenDuration, t =>
            {
                size = Vector2.Lerp(startSize, targetSize, t);
                Refresh();

                image.color = image.color.SetAlpha(Mathf.Lerp(0f, targetAlpha, t));
            })
            .SetDelay(0.1f)
            .SetEase(Ease.OutBack)
            .OnComplete(() =>
            {
                // Pulse starts once the focus tween ends and replaces it in the tween field.
                if (shouldPulse)
                    StartPulse();
            });
    }

    public void AnimateOut()
    {
        tween?.Kill();
        tween = image.DOFade(0f, focusTweenDuration / 2f).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }

    private void StartPulse()
    {
        var startSize = size;
        var targetSize = size + new Vector2(canvasHeight, canvasHeight) * pulseSizeFactor;

        var sequence = DOTween.Sequence();
        // The wait comes before the grow step, and Yoyo plays the sequence backwards on alternate
        // passes. The hole therefore grows, shrinks, then rests for eight pulse durations: four at
        // the end of the reverse pass and four at the start of the next forward pass.
        sequence.AppendInterval(pulseTweenDuration * 4);

        sequence.Append(DOVirtual.Float(0f, 1f, pulseTweenDuration, t =>
        {
            size = Vector2.Lerp(startSize, targetSize, t);
            Refresh();
        })
        .SetEase(Ease.InOutQuad));

        // -1 loops forever, until the tween field is killed by a later Show, AnimateOut or
        // OnDestroy.
        sequence.SetLoops(-1, LoopType.Yoyo);

        tween = sequence;
    }

    /// <summary>
    /// Returning true means the overlay takes the event, so clicks are blocked outside the hole and
    /// pass through inside it. The point is compared with pos and size in screen pixels.
    /// </summary>
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        rectTransform = rectTransform ?? GetComponent<RectTransform>();
        // Points outside the overlay's own rect never hit it.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out var localPoint))
            return false;

        switch (shape)
        {
            // Any shape other than Rectangle is tested as a circle of radius size.x / 2.
            default:
            case Shape.Circle:
                return Vector2.Distance(screenPoint, pos) > size.x / 2f;
            case Shape.Rectangle:
                // pos is the centre, so the rect starts half a size below and to the left of it.
                var rect = new Rect(pos - size / 2f, size);
                return !rect.Contains(screenPoint);
        }
    }

    private void CreateMaterial()
    {
        image = GetComponent<Image>();

        var material = image.material;
        // In play mode the material is cloned so property changes do not alter the shared asset;
        // ReleaseMaterial destroys the clone.
        if (Application.isPlaying)
        {
            materialClone = Instantiate(material);
            image.material = this.materialClone;
            this.material = materialClone;
        }
        else
        {
            this.material = material;
        }

        // This doesn't work until the image is enabled.
        if (image != null)
        {
            image.enabled = false;
            image.enabled = true;
            // Later writes go to the material the Image actually renders with, which can differ
            // from image.material when material modifiers such as masks apply.
            this.material = image.materialForRendering;
        }
    }

    private void ReleaseMaterial()
    {
        // In edit mode there is no clone, so the shared material is left alone.
        if (materialClone == null)
            return;

        Destroy(materialClone);
        materialClone = null;
    }
}
