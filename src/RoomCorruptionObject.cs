/*
 * Holds a pip's background and foreground images and switches the foreground between its default
 * and permanent sprites. On destroy it kills any DOTween tweens still targeting either image.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public sealed class RoomCorruptionObject : MonoBehaviour
{
    [SerializeField] private Image bg;
    [SerializeField] private Image pip;
    [SerializeField] private Sprite defaultSprite;
    [SerializeField] private Sprite permanentSprite;

    public Image BackgroundGraphic => bg;
    public Image PipGraphic => pip;

    public void SetUsePermanentSprite(bool usePermanent)
    {
        pip.sprite = usePermanent ? permanentSprite : defaultSprite;
    }

    private void OnDestroy()
    {
        GameObjectUtil.OrNull(bg)?.DOKill();
        GameObjectUtil.OrNull(pip)?.DOKill();
    }
}
