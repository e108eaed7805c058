namespace Dorvorio.IO.Serialization
{
    /// <summary>
    /// A stored piece of text that can be read and replaced.
    /// </summary>
    public interface IText
    {
        string Value();
        void ChangeTo(string value);
    }
}
