/*
 * Holds an Inspector reference to a developer console and declares no behaviour of its own.
 */
using SickDev.DevConsole;
using UnityEngine;

public sealed class FileDragAndDrop : MonoBehaviour
{
	[SerializeField]
	private DevConsole devConsole;
}
