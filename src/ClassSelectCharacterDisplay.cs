/*
 * Shows a character model for one clan slot, either the main clan or the sub clan, when the
 * selected clan index matches its clanIndex, and hides itself otherwise. On first show it gathers
 * every child CharacterState, including inactive ones, activates each and starts its idle. After
 * that only the requested index stays active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClassSelectCharacterDisplay : MonoBehaviour {

	[SerializeField]
	[Range(1f, 7f)]
	private int clanIndex;

	[SerializeField]
	private bool isSubClan;

	private List<CharacterState> characters;

	private void Show(int characterIndex) {
		base.gameObject.SetActive(true);
		if (this.characters == null) {
			this.characters = new List<CharacterState>(base.GetComponentsInChildren<CharacterState>(true));
			using (List<CharacterState>.Enumerator enumerator = this.characters.GetEnumerator()) {
				while (enumerator.MoveNext()) {
					CharacterState characterState = enumerator.Current;
					characterState.gameObject.SetActive(true);
					characterState.PlayIdleWithoutSetup();
				}
			}
		}
		for (int i = 0; i < this.characters.Count; i++) {
			this.characters[i].gameObject.SetActive(i == characterIndex);
		}
		float aspectRatio = (float)Screen.width / (float)Screen.height;
		// On narrower screens the sub-clan model slides right by up to 3 units. At 4:3 (≈1.333)
		// the factor is 0.0833 / 0.25 ≈ 0.333, giving x ≈ 2. At 1.25 or below x = 3, and at 1.5 x
		// = 0. Vector3.Lerp clamps t, so ratios between 1.5 and 1.51 also give 0.
		if (this.isSubClan && aspectRatio <= 1.51f) {
			float wideFactor = Mathf.Max(aspectRatio - 1.25f, 0f);
			wideFactor /= 0.25f;
			base.transform.localPosition = Vector3.Lerp(Vector3.zero, new Vector3(3f, 0f), 1f - wideFactor);
			return;
		}
		base.transform.localPosition = Vector3.zero;
	}

	private void Hide() {
		base.gameObject.SetActive(false);
	}

	public void RefreshForClasses(int mainClanIndex, int subClanIndex, int mainChampionIndex) {
		if ((mainClanIndex == this.clanIndex && !this.isSubClan) || (subClanIndex == this.clanIndex && this.isSubClan)) {
			// A sub-clan slot always shows its first character; only the main slot uses the
			// champion index.
			this.Show(this.isSubClan ? 0 : mainChampionIndex);
			return;
		}
		this.Hide();
	}
}
