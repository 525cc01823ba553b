using System.Collections.Generic;
using LansaLix.Logging;

namespace LansaLix.Analytics {
  /// <summary>
  /// <para>This class looks and feels like a concrete `AnalyticsProvider` that provides a
  /// consistent API for getting analytics events to the configured `IAnalyticsProvider`.
  /// We use a Proxy object and a static class instead of an interface so that other systems 
  /// don't need to manage a reference to an object in some some central location.</para>
  /// 
  /// <para>Pre-`Init()` calls will be queued and sent when `Init()` is called.</para>
  /// </summary>
  public static class Analytics {
    static IAnalyticsProvider           _provider = new AnalyticsProviderNone();

    static bool                         _initialized;
    static List<AnalyticsEvent>         _preInitEvents = new List<AnalyticsEvent>(MAX_NUM_PRE_INIT_EVENTS);

    const int                           MAX_NUM_PRE_INIT_EVENTS = 20;

    public static bool Initialized => _initialized;

    /// <summary>
    /// Init an AnalyticsProviderNone. Calls to `Track()` do nothing.
    /// </summary>
    public static void InitNone()
    {
      Init(null, null, null);
    }

    /// <summary>
    /// Falls back to AnalyticsProviderNone when no provider is given or its `Init()` throws.
    /// </summary>
    public static void Init(IAnalyticsProvider provider, IAnalyticsEventFactory analyticsEventFactory, AnalyticsProps superProps) {
      if (_initialized) {
        return;
      }
      
      provider ??= new AnalyticsProviderNone();
      _provider = provider;
      
      try {
        _provider.Init(analyticsEventFactory);
      } catch (System.Exception exception) {
        Log.Error(LogGroups.Analytics, $"Analytics Init: {_provider.GetType()}.Init() thew an exception, so we're turning off analytics:\n\n{exception}");
        _provider = new AnalyticsProviderNone();
        _provider.Init(null);
      }
      
      _initialized = true;

      if (superProps != null) {
        _provider.SetSuperProperties(superProps);
      }

      foreach (var preInitEvent in _preInitEvents) {
        _provider.Track(preInitEvent.name, preInitEvent.properties);
      }
      _preInitEvents.Clear();
    }

    public static void Shutdown() {
      _provider.Shutdown();
      _provider = new AnalyticsProviderNone();
      _initialized = false;
    }

    /// <summary>
    /// Pre-`Init()` calls to `Track()` will be queued and sent when `Init()` is called. The default
    /// implementation can buffer up to 20 pre-calls, beyond that they are skipped.
    /// </summary>
    public static void Track(string eventName, AnalyticsProps properties) {
      string didWhat = string.Empty;
      
      if (!_initialized) {
        if (_preInitEvents.Count < MAX_NUM_PRE_INIT_EVENTS) {
          _preInitEvents.Add(new AnalyticsEvent
                             {
                               name       = eventName,
                               properties = properties
                             });
          didWhat = "Buffering";
        } else {
          didWhat = "Skipping";
        }
      } else {
        _provider.Track(eventName, properties);
        didWhat = "Sending";
      }
      Log.Verbose(LogGroups.Analytics, $"Analytics Track: {eventName} [{didWhat}] {properties}");
    }

    public static void Update() {
      _provider.Update();
    }

    public static bool IsNone() {
      return _provider is AnalyticsProviderNone;
    }
  }
}
