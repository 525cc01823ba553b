/*
 * Spins a loading image about its z-axis every frame and fades it in from transparent each time it
 * is shown.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class Spinner : MonoBehaviour
{
    /// <summary>
    /// False while the image is still fully transparent at the start of a fade-in.
    /// </summary>
    public bool IsActive => gameObject.activeSelf && image.color.a > 0;

    [SerializeField] private Image image;
    [SerializeField] private float spinSpeed = 300f;
    [SerializeField] private float fadeInSpeed = 1f;

    /// <summary>
    /// NaN until the first show, when the image's authored alpha is taken as the fade-in target.
    /// </summary>
    private float targetAlpha = float.NaN;

    public void Toggle(bool show)
    {
        if (show && !gameObject.activeSelf && image != null)
        {
            if (float.IsNaN(targetAlpha))
            {
                targetAlpha = image.color.a;
            }

            // Only a hidden spinner that is being shown is reset to transparent, so repeat shows
            // don't restart the fade.
            image.color = image.color.SetAlpha(0);
        }

        gameObject.SetActive(show);
    }

    private void Update()
    {
        if (image.color.a < targetAlpha)
        {
            image.color = image.color.SetAlpha(image.color.a + fadeInSpeed * Time.deltaTime);
        }

        // A negative z-rotation turns the image clockwise.
        transform.Rotate(new Vector3(0f, 0f, -spinSpeed * Time.deltaTime));
    }
}
