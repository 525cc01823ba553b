/*
 * Provider that ignores every call, so the static Analytics class can hold it before Init or after
 * a failed Init; only GetSuperProperties returns anything, a new empty set each time.
 */
namespace LansaLix.Analytics {
  internal class AnalyticsProviderNone : IAnalyticsProvider {
    public void Init(IAnalyticsEventFactory analyticsEventFactory) {
      // Do nothing
    }

    public void Shutdown() {
      // Do nothing
    }

    public void SetSuperProperties(AnalyticsProps properties) {
      // Do nothing
    }

    public AnalyticsProps GetSuperProperties() {
      return new AnalyticsProps();
    }

    public void Track(string eventName, AnalyticsProps properties) {
      // Do nothing
    }
    
    public void Update() {
      // Do nothing
    }
  }
}
