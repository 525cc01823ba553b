/// <summary>
/// Accumulates attack and health deltas; Add sums another adjustment into this one and ignores a
/// null argument.
/// </summary>
public class CharacterStatAdjustment
{
    public int attackAdjustment = 0;
    public int healthAdjustment = 0;

    public void Add(CharacterStatAdjustment other)
    {
        if (other != null)
        {
            attackAdjustment += other.attackAdjustment;
            healthAdjustment += other.healthAdjustment;
        }
    }
}
