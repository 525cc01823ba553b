/*
 * Shows one unlocked feature's picture, title and description, and adds its pop-in animation to a
 * caller's DOTween sequence. Set fills or hides the panel, JoinTweenInToSequence animates it in,
 * and ResetImageRootPosition puts the image root back where Awake found it.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UnlockDetailsUI : MonoBehaviour
{
    public Transform ImageRoot
    {
        get { return imageRoot; }
    }
    
    [SerializeField] private Transform imageRoot;
    [SerializeField] private Image image;
    [SerializeField] private Transform croppedImageRoot;
    [SerializeField] private Image croppedImage;
    [SerializeField] private TMPro.TMP_Text titleLabel;
    [SerializeField] private TMPro.TMP_Text descriptionLabel;

    private Vector3 imageRootLocalPos;

    private void Awake()
    {
        if (imageRoot)
        {
            // The starting local position is captured once so that ResetImageRootPosition can
            // restore it later.
            imageRootLocalPos = imageRoot.localPosition;
        }
    }
    
    /// <summary>
    /// Null data hides the whole panel. Otherwise useCroppedImage picks one of two displays and
    /// switches the other off: false shows the plain image at the sprite's native size, true shows
    /// the cropped root.
    /// </summary>
    public void Set(Data data)
    {
        if (data == null)
        {
            Clear();
            return;
        }
        
        gameObject.SetActive(true);
        image.OrNull()?.gameObject.SetActive(!data.useCroppedImage);
        if (image && !data.useCroppedImage)
        {
            image.sprite = data.sprite;
            image.SetNativeSize();
        }
        croppedImageRoot.OrNull()?.gameObject.SetActive(data.useCroppedImage);
        if (croppedImage && data.useCroppedImage)
        {
            croppedImage.sprite = data.sprite;
        }
        titleLabel.OrNull()?.SetTextSafe(data.title);
        descriptionLabel.OrNull()?.SetTextSafe(data.description);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Starting values apply at once, so the image and both labels are invisible until the sequence
    /// plays. Join starts all three tweens with the sequence's latest element.
    /// </summary>
    public void JoinTweenInToSequence(Sequence sequence, float duration)
    {
        imageRoot.SetScale(0,0,float.NaN);
        sequence.Join(imageRoot.DOScale(1f, duration).SetEase(Ease.OutBack));
        titleLabel.color = titleLabel.color.SetAlpha(0f);
        descriptionLabel.color = descriptionLabel.color.SetAlpha(0f);
        sequence.Join(titleLabel.DOFade(1f, duration).SetEase(Ease.InCubic));
        sequence.Join(descriptionLabel.DOFade(1f, duration).SetEase(Ease.InCubic));
    }

    public void ResetImageRootPosition()
    {
        if (imageRoot)
        {
            imageRoot.localPosition = imageRootLocalPos;
        }
    }

    public class Data
    {
        public Sprite sprite;
        public string title;
        public string description;
        public bool useCroppedImage;
    }
}
