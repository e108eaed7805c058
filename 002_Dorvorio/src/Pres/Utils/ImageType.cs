namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Image file format found from the file's bytes.
    /// </summary>
    public enum ImageType
    {
        Unknown,
        Png,
        Jpg
    }
}
