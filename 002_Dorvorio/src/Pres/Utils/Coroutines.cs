/*
 * Small helpers for Unity coroutines: a timed wait, and chaining an action to run after another
 * coroutine finishes.
 */
using System.Collections;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    public static class Coroutines
    {
        public static IEnumerator Wait(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        /// <summary>
        /// Steps the earlier enumerator to its end and yields each of its values for Unity to
        /// handle, then calls the action once.
        /// </summary>
        public static IEnumerator Then(this IEnumerator previousActions, System.Action action)
        {
            while (previousActions.MoveNext())
            {
                yield return previousActions.Current;
            }

            action();
        }
    }
}
