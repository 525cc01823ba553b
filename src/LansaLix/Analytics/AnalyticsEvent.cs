namespace LansaLix.Analytics {
  /// <summary>
  /// An AnalyticsEvent contains the name of the event that a provider can make use of to infer 
  /// a destination or metric and provides instance-specific instrumentation as properties to the 
  /// event (e.g. when, where, what).
  /// </summary>
  public class AnalyticsEvent {
    public string         name;
    public AnalyticsProps properties;
  }
}
