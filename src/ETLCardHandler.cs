/*
 * ETLCardLocation is a HadesETLCards folder two directories above Unity's data path.
 */
using System.IO;
using LansaLix;
using UnityEngine;

public sealed class ETLCardHandler : MonoBehaviour 
{
    public const int EDITOR_SCREEN_WIDTH = 1138;
    public const int EDITOR_SCREEN_HEIGHT = 526;
    
    public static string ETLCardLocation => Path.Combine(Application.dataPath, "..", "..", "HadesETLCards");
}
