/*
 * Lets an object get and replace its LanguageSourceData through one property.
 */
using UnityEngine;

namespace I2.Loc
{
	public interface ILanguageSource
	{
		LanguageSourceData SourceData { get; set; }
	}
}
