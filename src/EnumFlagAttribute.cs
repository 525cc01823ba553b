/*
 * Marks a serialized field for a Unity property drawer, with an optional enum name.
 */
using UnityEngine;

public class EnumFlagAttribute : PropertyAttribute
{
    public string enumName;

    public EnumFlagAttribute()
    {
    }

    public EnumFlagAttribute(string name)
    {
        this.enumName = name;
    }
}
