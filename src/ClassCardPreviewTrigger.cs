/*
 * Marks a UI sub-component as a class card preview trigger, with a flag for the main class.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class ClassCardPreviewTrigger : MonoBehaviour, IGameUISubComponent
{
	[SerializeField] public bool isMainClass;
}
