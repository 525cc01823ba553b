/// <summary>
/// Builds shader property names for a layered card-effect material by joining the "_Layer" prefix,
/// a layer number and a suffix. For example, layer 3 with Tex gives "_Layer3Tex". The enum overload
/// uses the suffix's enum name as the text. Layer count constants and effect type codes are kept
/// alongside for callers.
/// </summary>
public static class CardEffectsMaterial
{
    public enum EffectType
    {
        None = 0,
        Texture = 1,
        Distortion = 2,
        FlowingTexture = 3,
        MovingTexture = 4,
        Dissolve = 5,
        Glow = 6,
    }

    public enum ShaderPropSuffix
    {
        Type,
        Tex,
        Motion,
        Mask,
        ColorTint,
        LinearOffset,
        LinearSpeed,
        Tilt,
        RotationSpeed,
        Scale,
        PosOffset,
        Stretch,
        Additive,
        Enabled,
        TransUVOrigins,
        TransUVAxesLayer,
        TransUVAxesMoving
    }

    public static readonly string SHADER_PROP_PREFIX = "_Layer";
    public static readonly int BASE_LAYER_ID = 1;
    public static readonly int FIRST_LAYER_ID = 2;
    public static readonly int NUM_LAYERS = 8;
    public static readonly int NUM_LAYERS_PASS_1 = 4;

    public static string ShaderPropName(int layer, string suffix)
    {
        return SHADER_PROP_PREFIX + layer + suffix;
    }

    public static string ShaderPropName(int layer, ShaderPropSuffix suffix)
    {
        return ShaderPropName(layer, suffix.ToString());
    }
}
