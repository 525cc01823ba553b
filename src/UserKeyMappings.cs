/*
 * Holds the full set of user key mappings and, after Unity deserializes it, renames outdated
 * entries using the migration table. Lookups go by mapping name or by contained key name and
 * return the first match or null. Copy duplicates each mapping, so edits to the copy leave the
 * original untouched.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

[Serializable]
public class UserKeyMappings : ISerializationCallbackReceiver
{
	public UserKeyMappings Copy()
	{
		UserKeyMappings userKeyMappings = new UserKeyMappings();
		this.keyMappings.ForEach(delegate(UserKeyMapping m)
		{
			userKeyMappings.keyMappings.Add(m.Copy());
		});
		return userKeyMappings;
	}

	public UserKeyMapping FindMappingDef(string mappingDefName)
	{
		return this.keyMappings.Find((UserKeyMapping m) => m.mappingDefName == mappingDefName);
	}

	public UserKeyMapping FindFirstMappingOfKey(string keyDefName)
	{
		foreach (UserKeyMapping userKeyMapping in this.keyMappings)
		{
			if (userKeyMapping.HasKey(keyDefName))
			{
				return userKeyMapping;
			}
		}
		return null;
	}

	public bool Add(UserKeyMapping mapping)
	{
		// Checks reference identity, so a separate mapping with an existing name is still added;
		// the migration avoids that by looking names up first.
		if (!this.keyMappings.Contains(mapping))
		{
			this.keyMappings.Add(mapping);
			return true;
		}
		return false;
	}

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		// For example, a saved Escape mapping with keys A and B becomes Settings and Cancel
		// mappings each holding A and B; a target name that already exists keeps its mapping
		// unchanged, and the Escape entry is removed either way.
		foreach (KeyValuePair<string, List<string>> keyValuePair in UserKeyMappings.MIGRATE_MAPPINGS)
		{
			UserKeyMapping userKeyMapping = this.FindMappingDef(keyValuePair.Key);
			if (userKeyMapping != null)
			{
				Log.Debug(LogGroups.Engine, string.Format("Migrating key mapping {0} to {1}.", userKeyMapping, IEnumerableUtility.Print<string>(keyValuePair.Value, ", ")));
				foreach (string mappingDefName in keyValuePair.Value)
				{
					if (this.FindMappingDef(mappingDefName) == null)
					{
						UserKeyMapping userKeyMapping2 = userKeyMapping.Copy();
						userKeyMapping2.mappingDefName = mappingDefName;
						this.Add(userKeyMapping2);
					}
				}
				this.keyMappings.Remove(userKeyMapping);
			}
		}
	}

	private static readonly Dictionary<string, List<string>> MIGRATE_MAPPINGS = new Dictionary<string, List<string>>
	{
		{
			InputManager.Controls.Escape.ToString(),
			new List<string>
			{
				InputManager.Controls.Settings.ToString(),
				InputManager.Controls.Cancel.ToString()
			}
		},
		{
			"EndTurn",
			new List<string>
			{
				InputManager.Controls.ContextAction.ToString()
			}
		}
	};

	public List<UserKeyMapping> keyMappings = new List<UserKeyMapping>();
}
