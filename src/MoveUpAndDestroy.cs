/*
 * Animates moveObject with DOTween when Start runs. It moves the object to a local position of
 * distance on the y axis, and can also shrink it to zero scale and fade its sprite, all over
 * duration. When the move completes it destroys this component's GameObject.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

public sealed class MoveUpAndDestroy : MonoBehaviour
{
    [SerializeField]
    private float distance = 1.0f;

    [SerializeField]
    private float duration = 1.0f;

    [SerializeField]
    private GameObject moveObject;

    [SerializeField]
    private bool scaleDown;

    [SerializeField]
    private bool fadeOut;

    private SpriteRenderer spriteRenderer;

    private void Start()
    {
        if (scaleDown)
            moveObject.transform.DOScale(new Vector3(0, 0, 0), duration);

        spriteRenderer = moveObject.GetComponent<SpriteRenderer>();
        if (fadeOut)
            spriteRenderer.OrNull()?.DOFade(0, duration);

        moveObject.transform.DOLocalMove(new Vector3(0f, distance, 0f), duration).OnComplete(() => Destroy(gameObject));
    }

    private void OnDestroy()
    {
        // Stops tweens on moveObject and its sprite, so none keep running after this object is
        // destroyed, as when that happens before duration ends.
        moveObject.transform.DOKill();
        spriteRenderer.OrNull()?.DOKill();
    }
}
