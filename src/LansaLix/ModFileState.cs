/*
 * Whether a mod's files are installed or missing.
 */
namespace LansaLix
{
	public enum ModFileState {
		Installed,
		Missing,
	}
}
