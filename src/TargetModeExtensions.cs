/// <summary>
/// Classifies TargetMode values through extension methods. TargetModeIsACardPile is true for the
/// five pile modes, including Hand. GetCardTargetMode maps DropTargetCharacter to SingleTarget, and
/// maps the pile modes, Pyre, RandomInRoom, Room and FrontInRoom to Targetless. Every other mode,
/// including BackInRoom, maps to Other.
/// </summary>
public static class TargetModeExtensions
{
    public static bool TargetModeIsACardPile(this TargetMode targetMode)
    {
        return targetMode == TargetMode.DrawPile ||
                targetMode == TargetMode.Discard ||
                targetMode == TargetMode.Hand ||
                targetMode == TargetMode.Exhaust ||
                targetMode == TargetMode.Eaten;
    }
    
    public static CardTargetMode GetCardTargetMode(this TargetMode targetMode)
    {
        if (targetMode == TargetMode.DropTargetCharacter)
        {
            return CardTargetMode.SingleTarget;
        }

        if (targetMode == TargetMode.Pyre ||
                targetMode == TargetMode.Hand ||
                targetMode == TargetMode.DrawPile ||
                targetMode == TargetMode.Discard ||
                targetMode == TargetMode.Eaten ||
                targetMode == TargetMode.Exhaust ||
                targetMode == TargetMode.RandomInRoom ||
                targetMode == TargetMode.Room ||
                targetMode == TargetMode.FrontInRoom)
        {
            return CardTargetMode.Targetless;
        }

        return CardTargetMode.Other;
    }
}
