/*
 * Loads environment settings from a JSON file, by default in streaming assets, into serialized
 * fields exposed as read-only properties. A missing file leaves every string unset and the
 * environment at Development.
 */
using System;
using System.IO;
using UnityEngine;

public class EnvironmentConfig
{
    public enum NetworkEnvironment : byte
    {
        Development = 1,
        Staging = 2,
        Production = 3,
        PublicTest = 4
    }

    private const string FileName = "EnvironmentConfig.json";

    public static EnvironmentConfig LoadFromFile(string configPath = "")
    {
        EnvironmentConfig eAtmConfig = new EnvironmentConfig();
        if (string.IsNullOrWhiteSpace(configPath))
        {
            configPath = Path.Combine(Application.streamingAssetsPath, FileName);
        }

        if (File.Exists(configPath))
        {
            string jsonString = File.ReadAllText(configPath);
            // JsonUtility fills only the serialized fields, so the Environment property is set
            // from the environment string afterwards.
            JsonUtility.FromJsonOverwrite(jsonString, eAtmConfig);
            // Only exact member names are accepted. For example, "Staging" sets Staging, while "2"
            // parses but fails IsDefined's name check, so the environment stays Development.
            if (Enum.TryParse(eAtmConfig.environment, out NetworkEnvironment environment) && Enum.IsDefined(typeof(NetworkEnvironment), eAtmConfig.environment))
            {
                eAtmConfig.Environment = environment;
            }
        }

        return eAtmConfig;
    }

    [SerializeField]
    string postHogEndpoint;

    [SerializeField]
    string postHogApiKey;

    [SerializeField]
    string apiRoot;

    [SerializeField]
    string apiVersion;

    [SerializeField]
    string pubSubPublishKey;

    [SerializeField]
    string pubSubSubscribeKey;

    [SerializeField]
    string environment;

    [SerializeField]
    string environmentAuthenticationKey;

    public string PostHogEndpoint => postHogEndpoint;
    public string PostHogApiKey => postHogApiKey;

    public string ApiRoot => apiRoot;
    public string ApiVersion => apiVersion;
    public string PubSubPublishKey => pubSubPublishKey;
    public string PubSubSubscribeKey => pubSubSubscribeKey;
    public string EnvironmentAuthenticationKey => environmentAuthenticationKey;
    public NetworkEnvironment Environment { get; private set; } = NetworkEnvironment.Development;
}
