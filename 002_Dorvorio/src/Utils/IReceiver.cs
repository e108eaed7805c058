namespace Dorvorio.Utils
{
    /// <summary>
    /// Receives messages of any type that a manager sends.
    /// </summary>
    public interface IReceiver
    {
        void OnMessage<T>(T value);
    }
}
