/// <summary>
/// Analytics names for a granted item and its type; IsEmpty is true for a null or empty item name,
/// as in a default-constructed result.
/// </summary>
public struct GrantResult
{
  public string itemAnalyticsName;
  public string typeAnalyticsName;

  public GrantResult(string itemAnalyticsName, string typeAnalyticsName)
  {
    this.itemAnalyticsName = itemAnalyticsName;
    this.typeAnalyticsName = typeAnalyticsName;
  }

  public bool IsEmpty => string.IsNullOrEmpty(this.itemAnalyticsName);
}
