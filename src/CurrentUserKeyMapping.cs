/*
 * Extends a user key mapping so each key name also carries a list of core input control mappings,
 * keeping that dictionary in step with the base key list on add and remove.
 */
using System.Collections.Generic;
using LansaLix;

public sealed class CurrentUserKeyMapping : UserKeyMapping
{
	public CurrentUserKeyMapping(string mappingDefName) : base(mappingDefName)
	{
	}

	public List<CoreInputControlMapping> GetCoreMappings(string keyDefName)
	{
		if (this._keyToCoreMappings.ContainsKey(keyDefName))
		{
			return this._keyToCoreMappings[keyDefName];
		}
		return new List<CoreInputControlMapping>(0);
	}

	public void AddKey(UserKeyMappingHelper.KeyDef keyDef, List<CoreInputControlMapping> coreMappings)
	{
		// The base rejects null and duplicate names, which also keeps Dictionary.Add from throwing
		// on a repeated key.
		if (base.AddKey(keyDef))
		{
			this._keyToCoreMappings.Add(keyDef.name, coreMappings);
		}
	}

	public override bool RemoveKey(string keyToRemove)
	{
		if (base.RemoveKey(keyToRemove))
		{
			this._keyToCoreMappings.Remove(keyToRemove);
			return true;
		}
		return false;
	}

	private Dictionary<string, List<CoreInputControlMapping>> _keyToCoreMappings = new Dictionary<string, List<CoreInputControlMapping>>();
}
