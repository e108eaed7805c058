namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Small numeric helpers.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// Maps the value linearly from the source range onto the target range, clamped to the
        /// target's ends (FloatRange.RemapValue), e.g. 0.5 from 0..1 onto 0.1..1 gives 0.55.
        /// </summary>
        public static float RemapValue(FloatRange source, FloatRange target, float value)
        {
            return FloatRange.RemapValue(source, target, value);
        }

        /// <summary>
        /// FloatRange.RemapValueFixed called on the source range: the value mapped from the source
        /// onto the target range, both taken in ascending order.
        /// </summary>
        public static float RemapValueFixed(this FloatRange source, FloatRange target, float value)
        {
            return FloatRange.RemapValueFixed(source, target, value);
        }

        /// <summary>
        /// Same mapping as RemapValue.
        /// </summary>
        public static float RemapFloatRange(FloatRange source, FloatRange target, float value)
        {
            return FloatRange.RemapValue(source, target, value);
        }

        /// <summary>
        /// NaN and infinities become 0; other values stay.
        /// </summary>
        public static float SanitizeFloat(float value)
        {
            return float.IsNaN(value) || float.IsInfinity(value) ? 0f : value;
        }
    }
}
