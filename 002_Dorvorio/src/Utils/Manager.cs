/*
 * Forwards a value straight to the target's OnMessage, keeping the same type argument.
 */
using UnityEngine;

namespace Dorvorio.Utils
{
    public class Manager : IManager
    {
        public void SendMessage<T>(IReceiver target, T value)
        {
            target.OnMessage(value);
        }
    }
}
