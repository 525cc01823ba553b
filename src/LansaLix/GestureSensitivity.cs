namespace LansaLix
{
    /// <summary>
    /// Timing and distance limits of one gesture. secEventWindow is the time in seconds the gesture
    /// must happen within (a tap is a press released within it; a double tap is two taps within
    /// it). distEventDeadzone is a distance in normalized screen units (or, for sticks and
    /// triggers, in axis units) that movement must stay under, or pass, to count.
    /// </summary>
    public struct GestureSensitivity
    {
        public readonly float secEventWindow;
        public readonly float distEventDeadzone;

        public GestureSensitivity(float secEventWindow, float distEventDeadzone)
        {
            this.secEventWindow = secEventWindow;
            this.distEventDeadzone = distEventDeadzone;
        }
    }
}
