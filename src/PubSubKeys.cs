/// <summary>
/// Serializable holder for the pub/sub publish and subscribe key strings.
/// </summary>
[System.Serializable]
public class PubSubKeys
{
    public string PublishKey;
    public string SubscribeKey;
}
