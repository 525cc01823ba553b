/*
 * Serializable named mapping holding an ordered list of unique key definition names; AddKey
 * filters nulls and duplicates, and Copy makes an independent mapping with the same name.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UserKeyMapping
{
	public UserKeyMapping(string mappingDefName)
	{
		this.mappingDefName = mappingDefName;
	}

	public List<string> GetKeys()
	{
		// Returns the live list, so changes made by the caller alter this mapping.
		return this.keyDefNames;
	}

	public bool HasAnyKeys()
	{
		return this.keyDefNames.Count > 0;
	}

	public bool HasKey(string keyDefName)
	{
		return this.keyDefNames.Contains(keyDefName);
	}

	public bool AddKey(UserKeyMappingHelper.KeyDef keyDef)
	{
		if (keyDef != null && !this.keyDefNames.Contains(keyDef.name))
		{
			this.keyDefNames.Add(keyDef.name);
			return true;
		}
		return false;
	}

	public virtual bool RemoveKey(string keyToRemove)
	{
		return this.keyDefNames.Remove(keyToRemove);
	}

	public UserKeyMapping Copy()
	{
		// Always builds a base UserKeyMapping, so data held by subclasses is not carried over.
		UserKeyMapping userKeyMapping = new UserKeyMapping(this.mappingDefName);
		userKeyMapping.keyDefNames.AddRange(this.keyDefNames);
		return userKeyMapping;
	}

	public override string ToString()
	{
		return this.mappingDefName + ":" + IEnumerableUtility.Print<string>(this.keyDefNames, ", ");
	}

	public string mappingDefName;

	public List<string> keyDefNames = new List<string>();
}
