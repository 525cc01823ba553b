/*
 * Holds current, preview, maximum and permanent corruption counts as a value type whose equality
 * compares all four fields.
 */
#pragma warning disable 1718

public struct CorruptionInfo
{
  public int currentCorruption;
  public int currentPreviewCorruption;
  public int maxCorruption;

  public int currentPermanentCorruption;

  public override bool Equals (object obj)
  {
    // Null or a boxed value of any other type fails this pattern and compares unequal.
    if (obj is CorruptionInfo corruptionInfo)
    {
      return currentCorruption == corruptionInfo.currentCorruption && maxCorruption == corruptionInfo.maxCorruption && currentPreviewCorruption == corruptionInfo.currentPreviewCorruption && currentPermanentCorruption == corruptionInfo.currentPermanentCorruption;
    }

    return false;
  }

  public override int GetHashCode()
  {
    return base.GetHashCode();
  }
}
