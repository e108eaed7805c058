// Stand-in for Modern UI Pack (Michsky.UI.ModernUIPack, UI components), written from this project's calls.
namespace UnityEngine.UI.Michsky.UI.ModernUIPack
{
    /// <summary>A gradient over a UI graphic; holds the gradient the graphic is tinted with.</summary>
    public class UIGradient : MonoBehaviour
    {
        /// <summary>The gradient.</summary>
        public Gradient EffectGradient = new Gradient
        {
            colorKeys = new[] { new GradientColorKey(Color.black, 0), new GradientColorKey(Color.white, 1) }
        };
    }
}
