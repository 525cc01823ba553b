/*
 * What to do at the end of a path: loop, reverse or stop.
 */
namespace PathCreation
{
    public enum EndOfPathInstruction
    {
        Loop,
        Reverse,
        Stop
    }
}
