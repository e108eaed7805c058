/*
 * Immutable holder of ten float figures: original recoverable and remaining amounts for oil, gas,
 * Ngl, Cond and Oe. The figures are get-only, so only a constructor can set them.
 */
namespace Dorvorio.Pres.MapObjects.Utils
{
    public class Reserves
    {
        
        public float OriginalRecoverableOil { get; }
        public float OriginalRecoverableGas { get; }
        public float OriginalRecoverableNgl { get; }
        public float OriginalRecoverableCond { get; }
        public float OriginalRecoverableOe { get; }
        public float RemainingOil { get; }
        public float RemainingGas { get; }
        public float RemainingNgl { get; }
        public float RemainingCond { get; }
        public float RemainingOe { get; }
        
        /// <summary>
        /// Leaves every figure at 0, which callers cannot tell apart from a real zero.
        /// </summary>
        public Reserves() { }

        /// <summary>
        /// Arguments are stored as given, in the same order as the properties and with no range
        /// checks, so negative or NaN values pass through.
        /// </summary>
        public Reserves(float originalRecoverableOil, float originalRecoverableGas, float originalRecoverableNgl,
            float originalRecoverableCond, float originalRecoverableOe, float remainingOil, float remainingGas, float remainingNgl, float remainingCond, float remainingOe)
        {
            OriginalRecoverableOil = originalRecoverableOil;
            OriginalRecoverableGas = originalRecoverableGas;
            OriginalRecoverableNgl = originalRecoverableNgl;
            OriginalRecoverableCond = originalRecoverableCond;
            OriginalRecoverableOe = originalRecoverableOe;
            RemainingOil = remainingOil;
            RemainingGas = remainingGas;
            RemainingNgl = remainingNgl;
            RemainingCond = remainingCond;
            RemainingOe = remainingOe;
        }
    }
}
