/// <summary>
/// Marks a system that offers itself to others through DepInjector. Clients receive providers
/// through IClient and keep the ones they need with DepInjector.MapProvider.
/// </summary>
public interface IProvider
{
}
