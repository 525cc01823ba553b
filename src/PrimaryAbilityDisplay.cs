/*
 * Shows a character's primary ability as an attack value with an attack icon, a heal amount with a
 * heal icon, or a no-attack icon. Setting from CharacterData or CharacterState clears the display
 * first through Reset. The integer Set overload remembers its arguments so that SetShowMaxAttack
 * can redraw the label with or without the unmodified value. While modifiable is false, every Set
 * overload and Reset leave the display untouched.
 */
using LansaLix;
using TMPro;
using UnityEngine;

public sealed class PrimaryAbilityDisplay : MonoBehaviour
{
	public enum AttackColor
	{
		Normal = 0,
		Increase = 1,
		Decrease = 2
	}

	[Header("Colors")]
	[SerializeField]
	private Color startingColor = Color.white;

	[SerializeField]
	private Color increaseColor = Color.green;

	[SerializeField]
	private Color decreaseColor = Color.red;

	[SerializeField]
	private GameObject attackIcon;

	[SerializeField]
	private GameObject healAbilityIcon;

	[SerializeField]
	private GameObject noAttackIcon;

	[SerializeField]
	private TMP_Text abilityLabel;

	[Header("Attack Key Strings")]
	[SerializeField]
	[LocalizedTextKey]
	private string attackStandardKey;

	[SerializeField]
	[LocalizedTextKey]
	private string attackMultistrikeKey;

	[SerializeField]
	[LocalizedTextKey]
	private string attackMaxKey;

	private bool modifiable = true;

	private bool showMaxAttack;

	/// <summary>
	/// Arguments of the last integer Set call, replayed by SetShowMaxAttack.
	/// </summary>
	private bool cachedCanAttack;

	private int cachedAttack;

	private int cachedNumAttacks;

	private int cachedUnmodifiedAttack;

	private AttackColor cachedAttackColor;

	public void Start()
	{
		// Takes the label's designer-set color as the Normal color, replacing the serialized
		// default.
		if (abilityLabel != null)
		{
			startingColor = abilityLabel.color;
		}
	}

	public void SetModifiable(bool modifiable)
	{
		this.modifiable = modifiable;
	}

	public void Reset()
	{
		if (modifiable)
		{
			attackIcon.SetActive(value: false);
			healAbilityIcon.SetActive(value: false);
			noAttackIcon.SetActive(value: false);
			abilityLabel.color = startingColor;
			abilityLabel.gameObject.SetActive(value: false);
		}
	}

	public void Set(CharacterData characterData, string attackDamage, Color setColor)
	{
		if (!modifiable)
		{
			return;
		}
		Reset();
		// Attacking takes priority; otherwise a healer effect is shown, otherwise the no-attack
		// icon.
		if (characterData.GetCanAttack())
		{
			abilityLabel.SetTextSafe(attackDamage);
			abilityLabel.color = setColor;
			abilityLabel.gameObject.SetActive(value: true);
			attackIcon.SetActive(value: true);
			return;
		}
		CardEffectData healerEffect = characterData.GetHealerEffect();
		if (healerEffect != null)
		{
			healAbilityIcon.SetActive(value: true);
			abilityLabel.SetTextSafe("{0}", healerEffect.GetParamInt());
			abilityLabel.gameObject.SetActive(value: true);
		}
		else
		{
			noAttackIcon.SetActive(value: true);
		}
	}

	public void Set(CharacterState characterState)
	{
		if (!modifiable)
		{
			return;
		}
		Reset();
		if (characterState.GetCanAttack())
		{
			// Goes through the integer overload so the values are cached for SetShowMaxAttack; the
			// color here is always Normal.
			Set(canAttack: true, characterState.GetAttackDamage(), characterState.GetNumAttacks(), characterState.GetAttackDamageWithoutStatusEffectBuffs(), AttackColor.Normal);
			return;
		}
		CardEffectState healerEffect = characterState.GetHealerEffect();
		if (healerEffect != null)
		{
			healAbilityIcon.SetActive(value: true);
			abilityLabel.SetTextSafe(healerEffect.ToStringIntOrIntRange(false), true);
			abilityLabel.gameObject.SetActive(value: true);
		}
		else
		{
			noAttackIcon.SetActive(value: true);
		}
	}

	private Color GetColor(AttackColor color)
	{
		// Values outside the enum fall back to the starting color.
		return color switch
		{
			AttackColor.Normal => startingColor, 
			AttackColor.Increase => increaseColor, 
			AttackColor.Decrease => decreaseColor, 
			_ => startingColor, 
		};
	}

	public void Set(bool canAttack, int attack, int numAttacks, int unmodifiedAttack, AttackColor attackColor)
	{
		if (!modifiable)
		{
			return;
		}
		cachedCanAttack = canAttack;
		cachedAttack = attack;
		cachedNumAttacks = numAttacks;
		cachedUnmodifiedAttack = unmodifiedAttack;
		cachedAttackColor = attackColor;
		// When canAttack is false this overload draws nothing and only updates the cache, so
		// whatever was shown before stays visible.
		if (canAttack)
		{
			// Example: attack 5 with 3 strikes uses the multistrike format with arguments 5 and 3;
			// with 1 strike the standard format gets the same two arguments.
			string formatKey = ((numAttacks > 1) ? attackMultistrikeKey : attackStandardKey);
			string text = string.Format(formatKey.Localize(), attack, numAttacks);
			// Both the current and the unmodified values are formatted with the same key, then
			// combined by the attackMaxKey format, current text first.
			if (showMaxAttack)
			{
				string unmodifiedAttackText = string.Format(formatKey.Localize(), unmodifiedAttack, numAttacks);
				text = string.Format(attackMaxKey.Localize(), text, unmodifiedAttackText);
			}
			abilityLabel.SetTextSafe(text);
			abilityLabel.color = GetColor(attackColor);
			abilityLabel.gameObject.SetActive(value: true);
			attackIcon.SetActive(value: true);
		}
	}

	public void SetShowMaxAttack(bool value)
	{
		showMaxAttack = value;
		// Redraws from cached values; before any integer Set call the cache holds defaults with
		// canAttack false, so nothing is drawn.
		Set(cachedCanAttack, cachedAttack, cachedNumAttacks, cachedUnmodifiedAttack, cachedAttackColor);
	}
}
