/*
 * A float interval whose From may be greater than To. Min, Max and IsInversed expose the order.
 * Most queries first call Fixed, which swaps the ends into ascending order on the struct it runs
 * on and returns that ordered copy. The static helpers remap values between ranges, clamp or
 * combine ranges, and tween one range into another with DOTween. Equality is exact on both ends.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    public struct FloatRange : IEquatable<FloatRange>
    {
        public float From { get; private set; }
        public float To { get; private set; }
        
        public float Min => Mathf.Min(From, To);
        public float Max => Mathf.Max(From, To);
        
        public bool IsInversed => To < From;
        
        public static FloatRange Infinite => new FloatRange(float.NegativeInfinity, float.PositiveInfinity);
        public static FloatRange InfiniteReversed => new FloatRange(float.PositiveInfinity, float.NegativeInfinity);
        public static FloatRange One => new FloatRange(0, 1);
        public static FloatRange Zero => new FloatRange(0, 0);

        /// <summary>
        /// Keeps the given order, so a reversed range stays reversed.
        /// </summary>
        public FloatRange(float from, float to) : this(from, to, false)
        { }
        
        /// <summary>
        /// Example: (5, 2, true) is stored as (2, 5), while (5, 2, false) stays (5, 2).
        /// </summary>
        public FloatRange(float from, float to, bool fixOrder)
        {
            var inverse = fixOrder && from > to;
            From = inverse ? to : from;
            To = inverse ? from : to; 
        }
        
        /////////////////////////////////////////////////////////
#region Public functions: Basic functionality
        
        public bool Includes(float value)
        {
            // Both ends are inclusive.
            var fixedRange = Fixed();
            return fixedRange.From <= value && value <= fixedRange.To;
        }

        public bool Includes(FloatRange value)
        {
            var fixedRange = Fixed();
            var otherRange = value.Fixed();

            return otherRange.From >= fixedRange.From && otherRange.To <= fixedRange.To;
        }
        
        /// <summary>
        /// Passes From as the lower bound and To as the upper bound without reordering them.
        /// </summary>
        public float Clamp(float value)
        {
            return Mathf.Clamp(value, From, To);
        }
        
        public FloatRange Reverse()
        {
            return new FloatRange(To, From);
        }

        /// <summary>
        /// Writes the swap into this struct, so calling Includes, Range, Overlaps, Intersection or
        /// Center on a variable leaves that variable in ascending order.
        /// </summary>
        public FloatRange Fixed()
        {
            var inverse = From > To;
            var from = inverse ? To : From;
            var to = inverse ? From : To;
            
            From = from;
            To = to;

            return this;
        }
        
        public float Range()
        {
            var fixedRange = Fixed();
            return Mathf.Abs(fixedRange.From - fixedRange.To);
        }

        /// <summary>
        /// Touching ends count as overlap: [0,1] and [1,2] overlap.
        /// </summary>
        public bool Overlaps(FloatRange range)
        {
            var fixedRange = Fixed();
            var otherRange = range.Fixed();

            if (fixedRange.Includes(otherRange.To) ||
                fixedRange.Includes(otherRange.From))
            {
                return true;
            }

            if (otherRange.Includes(fixedRange.To) || 
                otherRange.Includes(fixedRange.From))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A range with no overlap returns Zero, which cannot be told apart from an overlap of
        /// exactly [0,0]. Example: [0,5] and [3,8] give [3,5].
        /// </summary>
        public FloatRange Intersection(FloatRange other)
        {
            if (!Overlaps(other))
            {
                return Zero;
            }

            var fixedRange = Fixed();
            var otherRange = other.Fixed();
            
            return new FloatRange(Mathf.Max(fixedRange.From, otherRange.From), Mathf.Min(fixedRange.To, otherRange.To));
        }
        
        /// <summary>
        /// Example: [6,2] is ordered to [2,6], giving 2 + 4/2 = 4.
        /// </summary>
        public float Center()
        {
            return Fixed().From + (Range()/2f);
        }
        
        /// <summary>
        /// Neither range is reordered, so the inputs should already be ascending.
        /// </summary>
        public static FloatRange Clamp(FloatRange original, FloatRange restriction)
        {
            return new FloatRange(Mathf.Max(original.From, restriction.From), Mathf.Min(original.To, restriction.To));
        }

        /// <summary>
        /// Uses each range's Min and Max, so reversed inputs still give an ascending result
        /// covering all of them.
        /// </summary>
        public static FloatRange AggregateOuter(params FloatRange[] ranges)
        {
            return new FloatRange(
                Mathf.Min(ranges.Select(r => r.Min).ToArray()),
                Mathf.Max(ranges.Select(r => r.Max).ToArray())
            );
        }

        /// <summary>
        /// Takes a value in a given range and gives the corresponding place on another range
        /// For example. If we re-map the value 5 x=from=[0, 10] y=to=[0, 100] it will output 50
        /// </summary>
        public static float RemapValue(FloatRange source, FloatRange target, float value)
        {
            // From: http://stackoverflow.com/a/929107
            // value to percentage.
            float total = source.To - source.From; //getting distance between specific values
            // Mathf.Lerp clamps its factor to [0,1], so out-of-range values stick to the target
            // ends. Example: 15 in [0,10] mapped to [0,100] gives 100.
            float value_norm = (value - source.From ) / total;
            
            return Mathf.Lerp(target.From, target.To, value_norm); // return target.GetPercentage(percentage) = target value lower value + (percentage * distance)
        }

        /// <summary>
        /// Calculates the value of a value, lowies and extremeties are swapped if inversed
        /// </summary>
        public static float RemapValueFixed(FloatRange source, FloatRange target, float value)
        {
            // Both ranges are ordered first, so a reversed target is remapped as if ascending.
            FloatRange sFixed = source.Fixed();
            FloatRange tFixed = target.Fixed();
                
            return RemapValue(sFixed, tFixed, value);
        }
        #endregion
        
        
        /////////////////////////////////////////////////////////
#region Public functions: Less basic
        
        public bool IsZero()
        {
            // This is exact float equality with (0, 0).
            return Equals(Zero);
        }
        
        public bool IsAnyNaN()
        {
            return float.IsNaN(From) || float.IsNaN(To);
        }
        
        public bool IsAllNaN()
        {
            return float.IsNaN(From) && float.IsNaN(To);
        }
#endregion

        
        /////////////////////////////////////////////////////////
#region Comparison, equals, hash, interfaces
        
        
        /// <summary>
        /// Adds a value to both ends of the range
        /// </summary>
        public static FloatRange operator + (FloatRange a, float b)
        {
            return new FloatRange(a.From + b, a.To + b);
        }

        public static FloatRange operator - (FloatRange a, float b)
        {
            return new FloatRange(a.From - b, a.To - b);
        }

        /// <summary>
        /// A negative factor swaps the order, for example (1, 2) * -1 = (-1, -2).
        /// </summary>
        public static FloatRange operator * (FloatRange a, float b)
        {
            return new FloatRange(a.From * b, a.To * b);
        }

        public static FloatRange operator / (FloatRange a, float b)
        {
            return new FloatRange(a.From / b, a.To / b);
        }
        
        /// <summary>
        /// Uses Equals, so a NaN end equals another NaN end here, since float.Equals treats NaN as
        /// equal to NaN.
        /// </summary>
        public static bool operator == (FloatRange a, FloatRange b)
        {
            return a.Equals(b);
        }

        public static bool operator != (FloatRange a, FloatRange b)
        {
            return !(a == b);
        }
        
        public override string ToString()
        {
            return $"({From} to {To})";
        }
#endregion

        /// <summary>
        /// Tweens a hidden time value from 0 to 1 over duration. Each update lerps both ends
        /// between the two ranges and reports the result. The returned Tween lets the caller
        /// control or kill the tween.
        /// </summary>
        public static Tween DoRange(FloatRange fromRange, FloatRange toRange, float duration, Action<FloatRange> onChanged)
        {
            float time = 0;
            return DOTween.To(
                () => time,
                t =>
                {
                    time = t;
                    var l = new FloatRange(Mathf.Lerp(fromRange.From, toRange.From, t), Mathf.Lerp(fromRange.To, toRange.To, t));
                    onChanged?.Invoke(l);
                },
                1,
                duration);
        }

        public bool Equals(FloatRange other)
        {
            if (From.Equals(other.From))
                return To.Equals(other.To);
            return false;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FloatRange))
                return false;
            var r = (FloatRange) obj;
            return Equals(r);
        }

        public override int GetHashCode()
        {
            return From.GetHashCode() * 397 ^ To.GetHashCode();
        }
    }
}
