// Stand-in for the SickDev DevConsole plugin (SickDev.DevConsole): the console component the game
// holds an inspector reference to, and EntryOptions, the look of a printed console entry. The console
// has no UI here.
using UnityEngine;

namespace SickDev.DevConsole
{
    public class EntryOptions
    {
        public Color color = Color.white;
    }

    public class DevConsole : MonoBehaviour
    {
    }
}
