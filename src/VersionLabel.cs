/*
 * Shows a build-version label only in some environments: always in Development, never in
 * Production, and otherwise only on platforms that support mouse and keyboard. When shown, the
 * label reads the first line of watermark.txt in streaming assets, falls back to a fixed string
 * when the file is absent, and formats the result into the label.
 */
using LansaLix;
using System;
using System.IO;
using TMPro;
using UnityEngine;

public sealed class VersionLabel : MonoBehaviour
{
    [SerializeField]
    private TMP_Text label;

    [SerializeField]
    private string format;

    private string content;

    private void Start()
    {
        bool show;

        switch (AppManager.EnvironmentConfig.Environment)
        {
            case EnvironmentConfig.NetworkEnvironment.Development:
                show = true;
                break;

            case EnvironmentConfig.NetworkEnvironment.Production:
                show = false;
                break;

            default:
                show = AppManager.PlatformServices.SupportsFeature(PlatformFeature.MouseAndKeyboard);
                break;
        }

        // Deactivates the whole GameObject when the label should be hidden.
        gameObject.SetActive(show);

        if (show)
        {
            string version = "SS";
            string filePath = Path.Combine(Application.streamingAssetsPath, "watermark.txt");
            if (File.Exists(filePath))
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    // ReadLine returns null for an empty file, and string.Format then renders it
                    // as empty.
                    version = sr.ReadLine();
                }
            }

            // The version text fills the {0} placeholder in the serialized format string.
            content = string.Format(format, version);
            label?.SetTextSafe(content, true);
        }
    }
}
