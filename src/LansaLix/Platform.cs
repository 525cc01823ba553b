/*
 * Static shortcuts to the active platform service's save file system and save directory.
 */
namespace LansaLix
{
public static class Platform
{
    public static ISaveDataFileSystem SaveDataIO                  => AppManager.PlatformServices.SaveDataFileSystem;
    public static ISaveDir SaveDir => AppManager.PlatformServices.SaveDir;
}
}
