/*
 * Empty marker attribute for fields, with no data or logic.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{
}
