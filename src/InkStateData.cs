/// <summary>
/// Holds per-story class data, which Reset clears to null.
/// </summary>
public class InkStateData
{
    public ClassData classData;

    public void Reset()
    {
        classData = null;
    }
}
