/*
 * Reads the build number from the build_number text resource, records the running platform's name,
 * and gives both as JSON from ToString.
 */
using UnityEngine;

[System.Serializable]
public class BuildVersion
{
    public const string NoVersion = "-1";

    public string number;
    public string platform;

    public BuildVersion(bool suppressExceptions = false)
    {
        TextAsset buildNumber = Resources.Load<TextAsset>("build_number");
        // Without the resource the number is "-1".
        if (buildNumber == null)
        {
            number = NoVersion;
        }
        else
        {
            number = buildNumber.text;
            // Unloads the asset once its text has been read.
            Resources.UnloadAsset(buildNumber);
        }

        platform = Application.platform.ToString();
    }

    public override string ToString()
    {
        return JsonUtility.ToJson(this);
    }
}
