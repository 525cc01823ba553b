/*
 * Identifies a downloadable content pack; None is zero, so it is the default value.
 */
namespace LansaLix
{
    public enum DLC
    {
        None = 0,
        Hellforged,
    }
}
