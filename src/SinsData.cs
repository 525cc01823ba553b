/// <summary>
/// Relic data for sins; it differs from RelicData only by reporting "RelicType_Sin" as its type
/// key.
/// </summary>
public sealed class SinsData : RelicData
{
    public override string RelicTypeKey => "RelicType_Sin";
}
