namespace Larper64
{
    /// <summary>
    /// How the frame texture is sampled. Point comes first, so it is the default value.
    /// </summary>
    public enum VideoFilter
    {
        Point,
        Bilinear
    }
}
