namespace Dorvorio.Utils
{
    /// <summary>
    /// Sends messages of any type to receivers.
    /// </summary>
    public interface IManager
    {
        void SendMessage<T>(IReceiver target, T value);
    }
}
