namespace Dorvorio.IO.Serialization
{
    /// <summary>
    /// The JSON form of a value: read back into the value with ToNiceObject.
    /// </summary>
    public interface ISerializable<T>
    {
        T ToNiceObject();
    }
}
