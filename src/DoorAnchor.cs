using LansaLix;

/// <summary>
/// Marks a door of the train section: where units enter or leave a floor. Ediface sorts the doors
/// by height, so door N is the Nth lowest.
/// </summary>
public sealed class DoorAnchor : BaseAnchor
{
    public override void OnDrawGizmos()
    {
        DrawAnchorGizmos("DoorAnchor.png");
    }
}
