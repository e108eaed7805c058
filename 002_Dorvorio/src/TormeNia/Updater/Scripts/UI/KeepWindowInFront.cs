/*
 * Makes this object the last sibling every frame, so it draws above its siblings.
 */
using UnityEngine;

namespace TormeNia.Updater.Scripts.UI
{
    public class KeepWindowInFront : MonoBehaviour
    {
        void Update()
        {
            transform.SetAsLastSibling();
        }
    }
}
