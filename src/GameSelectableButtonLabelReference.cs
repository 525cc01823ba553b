/*
 * Exposes a button's TextMeshPro label as a public field.
 */
using TMPro;
using UnityEngine;

public class GameSelectableButtonLabelReference : MonoBehaviour
{
	public TextMeshProUGUI label;
}
