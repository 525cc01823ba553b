/*
 * Every environment, production included, resolves to one fixed editor-save folder under the root.
 */
using System.IO;

public sealed class SaveDirEditor : SaveDirStandalone
{
	private const string EditorSaveDir = "editor-save";

	public SaveDirEditor(EnvironmentConfig.NetworkEnvironment environment) : base(environment)
	{
	}

	/// <summary>
	/// Returning this type keeps the editor layout when GetProductionSaveDir requests a production
	/// copy.
	/// </summary>
	protected override ISaveDir CopyForEnvironment(EnvironmentConfig.NetworkEnvironment environment)
	{
		return new SaveDirEditor(environment);
	}

	protected override string GetEnvironmentDirectory()
	{
		return Path.Combine(GetRootDirectory(), EditorSaveDir);
	}
}
