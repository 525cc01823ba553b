namespace LansaLix.Analytics
{
    /// <summary>
    /// The property set an analytics event carries. Providers serialize the object as it is, so
    /// implementers expose their properties as public serializable fields.
    /// </summary>
    public interface IAnalyticsProperties
    {
    }
}
