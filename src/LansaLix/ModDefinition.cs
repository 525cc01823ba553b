/*
 * A plain data holder for one mod's name, identifier, flags and file state.
 */
namespace LansaLix
{
public class ModDefinition
{
    public string ModName;

    public object ModIdentifier;

    public bool Enabled;
    public bool CosmeticOnly;

    public ModFileState ModFileState;
}
}
