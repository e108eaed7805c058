/*
 * Serializes a set of id-to-sprite well symbols and a Fallback sprite; nothing here keeps the ids
 * unique or sorted.
 */
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Container
{
    public class WellSymbolsContainer : MonoBehaviour
    {
        [SerializeField]
        public WellSymbol[] NewSymbols;
        [SerializeField]
        public Sprite Fallback;
    }
    
    [System.Serializable]
    public class WellSymbol
    {
        public int Id;
        public Sprite Symbol;
    }
}
