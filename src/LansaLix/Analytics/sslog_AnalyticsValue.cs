/*
 * A small family of typed analytics values read through try-style accessors. The base class's
 * accessors all return false with a placeholder out value, and each concrete type overrides
 * exactly one to return true, so a reader probes accessors until one succeeds. ToString gives the
 * wrapped value's text for logging.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Analytics {
  public abstract class AnalyticsValue {
    public virtual bool AsString(out string value) {
      value = string.Empty;
      return false;
    }
    
    public virtual bool AsInt(out int value) {
      value = 0;
      return false;
    }
    
    public virtual bool AsDouble(out double value) {
      value = 0.0d;
      return false;
    }
    public virtual bool AsFloat(out float value) {
      value = 0.0f;
      return false;
    }
    
    public virtual bool AsBool(out bool value) {
      value = false;
      return false;
    }
    
    public virtual bool AsDate(out DateTime value) {
      // The placeholder is the current UTC time, not a fixed date, so only the return value tells
      // whether a date was held.
      value = DateTime.UtcNow;
      return false;
    }

    public virtual bool AsList(out List<AnalyticsValue> value) {
      value = null;
      return false;
    }
  }
  
  public abstract class AnalyticsValueSimple<T> : AnalyticsValue {
    protected T _value = default;
    
    public AnalyticsValueSimple(T value) {
      this._value = value;
    }

    public override string ToString() {
      // Only a reference type such as string can print "null" here; for int, double and the other
      // value types _value is never null.
      return _value == null ? "null" : _value.ToString();
    }
  }
  
  public class AnalyticsValueString : AnalyticsValueSimple<string> {
    public AnalyticsValueString(string value) : base(value) { }
    public override bool AsString(out string value) {
      // A null string still counts as a string and is read as empty.
      value = _value ?? string.Empty;
      return true;
    }
  }
  
  public class AnalyticsValueInt : AnalyticsValueSimple<int> {
    public AnalyticsValueInt(int value) : base(value) { }
    public override bool AsInt(out int value) {
      value = _value;
      return true;
    }
  }
  
  public class AnalyticsValueDouble : AnalyticsValueSimple<double> {
    public AnalyticsValueDouble(double value) : base(value) { }
    public override bool AsDouble(out double value) {
      value = _value;
      return true;
    }
  }
  
  public class AnalyticsValueFloat : AnalyticsValueSimple<float> {
    public AnalyticsValueFloat(float value) : base(value) { }
    public override bool AsFloat(out float value) {
      value = _value;
      return true;
    }
  }
  
  public class AnalyticsValueBool : AnalyticsValueSimple<bool> {
    public AnalyticsValueBool(bool value) : base(value) { }
    public override bool AsBool(out bool value) {
      value = _value;
      return true;
    }
  }
  
  public class AnalyticsValueDate : AnalyticsValueSimple<DateTime> {
    /// <summary>
    /// Offsets are folded into UTC, e.g. 12:00 at +02:00 is stored as 10:00 UTC.
    /// </summary>
    public AnalyticsValueDate(DateTimeOffset value) : base(value.UtcDateTime) { }

    /// <summary>
    /// Without an argument the value is the UTC moment of construction.
    /// </summary>
    public AnalyticsValueDate() : base(DateTime.UtcNow) {
      
    }
    
    public override bool AsDate(out DateTime value) {
      value = _value;
      return true;
    }
  }

  public class AnalyticsValueList : AnalyticsValue
  {
    private List<AnalyticsValue> _value;

    public AnalyticsValueList(IEnumerable<AnalyticsValue> value)
    {
      // The input is copied, so later changes to the source sequence don't show here; null becomes
      // an empty list.
      _value = value != null ? new List<AnalyticsValue>(value) : new List<AnalyticsValue>(0);
    }

    public override bool AsList(out List<AnalyticsValue> value)
    {
      // Hands out the internal list itself, so changes the caller makes to it alter this value.
      value = _value;
      return true;
    }
    
    public override string ToString()
    {
      var stringBuilder = new System.Text.StringBuilder(_value.Count * 16);

      foreach (AnalyticsValue value in _value)
      {
        // Null elements print as "null", and every element is followed by ", ", the last one
        // included.
        stringBuilder.Append(value != null ? value.ToString() : "null");
        stringBuilder.Append(", ");
      }
      return stringBuilder.ToString();
    }
  }
}
