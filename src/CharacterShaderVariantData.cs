/*
 * Pairs a named material variant with a list of property descriptions, so that the variant's
 * values can be applied to a character through a MaterialPropertyBlock. SetCharacterProperties
 * reads each listed property from the variant material under its original name and writes it into
 * the block under its renamed name. The property list is serialized but hidden from the inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[CreateAssetMenu(fileName = "CharacterShaderVariantX", menuName = "Hades/CharacterShaderVariantData", order = 2512)]
public class CharacterShaderVariantData : ScriptableObject
{
	/// <summary>
	/// Describes one property to copy: the name to read on the variant material, the name to write
	/// in the block, and which typed getter and setter to use.
	/// </summary>
	[System.Serializable]
	public class ShaderProperty
	{
		public string     nameOriginal;
		public string     nameRenamed;
		public ShaderPropertyType type;
		public bool       external;
	}

	
	
	private static readonly string _matPropNameMainTex      = "_MainTex";
	private static readonly string      _mainShaderAssetPath = "Assets/ui/Character/shaders/CharacterSpineShader.shader";


	[SerializeField]
	private string           _variantName;

	[SerializeField]
	private Material         _materialVariant;
	
	[SerializeField, HideInInspector]
	private List<ShaderProperty> _properties;

	private static readonly List<string> _externalProps = new List<string>()
	{
		"_GradientTopWorldY",
		"_GradientBottomWorldY",
	};

	public Material GetMaterial()
	{
		return _materialVariant;
	}

	public void SetCharacterProperties(MaterialPropertyBlock characterMatProps)
	{
		// Without a variant material there is nothing to read, so the block is left untouched.
		if (_materialVariant == null)
			return;
		
		foreach (var materialProperty in _properties)
		{
			// Property types without a case here are skipped.
			switch (materialProperty.type)
			{
				case ShaderPropertyType.Color:
				{
					characterMatProps.SetColor( materialProperty.nameRenamed, _materialVariant.GetColor( materialProperty.nameOriginal ) );	
					break;
				}
					
				case ShaderPropertyType.Vector:
				{
					characterMatProps.SetVector( materialProperty.nameRenamed, _materialVariant.GetVector( materialProperty.nameOriginal ) );
					break;
				}
					
				// Range properties are stored as floats, so both types share SetFloat.
				case ShaderPropertyType.Float:
				case ShaderPropertyType.Range:
				{
					characterMatProps.SetFloat( materialProperty.nameRenamed, _materialVariant.GetFloat( materialProperty.nameOriginal ) );
					break;
				}
					
				case ShaderPropertyType.Texture:
				{
					var texture = _materialVariant.GetTexture( materialProperty.nameOriginal ) ;
					// A missing texture is not written, so whatever the block already holds under
					// that name is kept.
					if(texture != null)
						characterMatProps.SetTexture(materialProperty.nameRenamed, texture);
					break;
				}
			}
		}
	}
}
