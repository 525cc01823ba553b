using LansaLix;

/// <summary>
/// Marks the train's furnace (the pyre), where Ediface places effects aimed at it.
/// </summary>
public sealed class FurnaceAnchor : BaseAnchor
{
    public override void OnDrawGizmos()
    {
        DrawAnchorGizmos("FurnaceAnchor.png");
    }
}
