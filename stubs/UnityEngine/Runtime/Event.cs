// Stand-in for the Unity engine (UnityEngine): Event, the immediate-mode GUI event being handled. There is no OnGUI
// pass and no input device here, so the current event is a plain one that is not a key event unless set.
namespace UnityEngine
{
    public class Event
    {
        public static Event current { get; set; } = new Event();

        public bool isKey { get; set; }
    }
}
