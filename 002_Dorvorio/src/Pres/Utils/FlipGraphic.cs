/*
 * Unity component that uses DOTween to rotate a RectTransform about z over Duration seconds: true
 * turns it to StartRotation and false to EndRotation.
 */
using DG.Tweening;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    public class FlipGraphic : MonoBehaviour
    {
        [SerializeField] private RectTransform _graphic;
        public int StartRotation;
        public int EndRotation;
        public float Duration;
    
        public void Flip(bool flip)
        {
            if(flip)
                _graphic.DORotate(new Vector3(0, 0, StartRotation), Duration);
            else
                _graphic.DORotate(new Vector3(0, 0, EndRotation), Duration);
        }
    }
}
