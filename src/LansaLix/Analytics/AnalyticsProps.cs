/*
 * A dictionary of named analytics values whose ToString renders each pair as "(key: value), " for
 * log output, trailing separator included; the copy constructor copies the entries but shares the
 * value objects.
 */
using System.Collections.Generic;
using System.Text;

namespace LansaLix.Analytics {
  public class AnalyticsProps : Dictionary<string, AnalyticsValue> {
    public AnalyticsProps() { }
    public AnalyticsProps(int capacity) : base(capacity) { }
    public AnalyticsProps(AnalyticsProps props) : base(props) { }

    public override string ToString() {
      var builder = new StringBuilder(this.Count * 32);
      
      foreach (KeyValuePair<string, AnalyticsValue> keyAndValue in this) {
        builder.Append($"({keyAndValue.Key}: {keyAndValue.Value}), ");
      }
      
      return builder.ToString();
    }
  }
}
