/*
 * Resolves named parameters to text or to nullable plural counts within a context, and loads typed
 * assets from bundles.
 */
namespace I2.Loc
{
	public interface ILocalizationParamsManager
    {
		string GetParameterValue (string Param, ILocalizationParameterContext context);
        int?   GetParameterPluralAmount (string param, ILocalizationParameterContext context);
    }

	public interface IResourceManager_Bundles
	{
		UnityEngine.Object LoadFromBundle( string path, System.Type assetType );
	}
}
