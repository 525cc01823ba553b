using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Resizes textures in place on the CPU. The texture must be readable.
    /// </summary>
    public static class TextureScale
    {
        /// <summary>
        /// Resamples the texture to newWidth x newHeight with bilinear filtering: each new pixel
        /// blends the four source pixels around the point it maps to.
        /// </summary>
        public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
        {
            if (texture == null || newWidth <= 0 || newHeight <= 0) {
                return;
            }

            int oldWidth = texture.width;
            int oldHeight = texture.height;
            Color[] source = texture.GetPixels();
            Color[] result = new Color[newWidth * newHeight];

            if (oldWidth > 0 && oldHeight > 0 && source != null && source.Length >= oldWidth * oldHeight) {
                // Maps new pixel centres onto the old grid, so edges stay aligned.
                float ratioX = (float)oldWidth / newWidth;
                float ratioY = (float)oldHeight / newHeight;

                for (int y = 0; y < newHeight; ++y) {
                    float srcY = Mathf.Clamp((y + 0.5f) * ratioY - 0.5f, 0f, oldHeight - 1);
                    int y0 = (int)srcY;
                    int y1 = Mathf.Min(y0 + 1, oldHeight - 1);
                    float fy = srcY - y0;

                    for (int x = 0; x < newWidth; ++x) {
                        float srcX = Mathf.Clamp((x + 0.5f) * ratioX - 0.5f, 0f, oldWidth - 1);
                        int x0 = (int)srcX;
                        int x1 = Mathf.Min(x0 + 1, oldWidth - 1);
                        float fx = srcX - x0;

                        Color bottom = Lerp(source[y0 * oldWidth + x0], source[y0 * oldWidth + x1], fx);
                        Color top = Lerp(source[y1 * oldWidth + x0], source[y1 * oldWidth + x1], fx);
                        result[y * newWidth + x] = Lerp(bottom, top, fy);
                    }
                }
            }

            texture.Reinitialize(newWidth, newHeight);
            texture.SetPixels(result);
            texture.Apply();
        }

        private static Color Lerp(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }
}
