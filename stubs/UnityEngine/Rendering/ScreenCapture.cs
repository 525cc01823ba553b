// Stand-in for the Unity engine (UnityEngine): ScreenCapture. Nothing is rendered, so a screenshot is an opaque
// black PNG of the screen's size, written to the given path (relative paths: from the working directory).
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            CaptureScreenshot(filename, 1);
        }

        public static void CaptureScreenshot(string filename, int superSize)
        {
            if (string.IsNullOrEmpty(filename)) return;
            int scale = superSize < 1 ? 1 : superSize;
            Texture2D shot = new Texture2D(Screen.width * scale, Screen.height * scale);
            shot.ReadPixels(new Rect(0f, 0f, shot.width, shot.height), 0, 0);
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllBytes(filename, shot.EncodeToPNG());
            }
            catch (IOException e)
            {
                Debug.LogError("Failed to store screen shot (" + filename + "): " + e.Message);
            }
        }
    }
}
