/*
 * Shows exactly one of completeRoot or incompleteRoot, according to the flag passed to Set.
 */
using UnityEngine;

public class SPChallengeRecordUI : MonoBehaviour
{
	#region Inspector Variables
	
	[SerializeField] GameObject completeRoot = default;
	[SerializeField] GameObject incompleteRoot = default;
	
	#endregion
	
	#region Public Methods

	public void Set(bool complete)
	{
		completeRoot.SetActive(complete);
		incompleteRoot.SetActive(!complete);
	}

	#endregion
}
