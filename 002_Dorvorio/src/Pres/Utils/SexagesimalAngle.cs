/*
 * Splits a signed angle into whole degrees, minutes and seconds plus fractional parts, together
 * with a hemisphere letter, for DDM and DMS display. The constructor wraps the angle into [-180,
 * 180], takes the letter from the wrapped sign and works on the absolute value. Final values come
 * from a whole-seconds breakdown. Example: 40.446117 gives 145606 total seconds, so 40°, 26', 46",
 * with SecondDecimals 0.02 and MinuteDecimals 0.767.
 */
using System;
using System.Globalization;
using Dorvorio.Core.Utils;
using Dorvorio.Shared.Models.Internal.Utils;

namespace Dorvorio.Pres.Utils
{
    public class SexagesimalAngle
    {
        public int Degrees { get; internal set; } 
        public double Minutes { get; internal set; } 
        public double MinuteDecimals { get; internal set; } 
        public double Seconds  { get; internal set; }
        public double SecondDecimals { get; internal set; } 
        public double Milliseconds { get; internal set; }
        public char Orientation { get; internal set; }
        private GlobeAxis _axis;

        public SexagesimalAngle(double angleInDegrees, GlobeAxis axis)
        {
            _axis = axis;
            Orientation = CoordinateConversions.Orientation(axis, angleInDegrees);
        
            // Force the angle to be on the range [-180, 180].
            while (angleInDegrees < -180.0)
                angleInDegrees += 360.0;
            // Example: longitude 190 wraps to -170 and becomes W.
            while (angleInDegrees > 180.0)
                angleInDegrees -= 360.0;

            Orientation = CoordinateConversions.Orientation(axis, angleInDegrees);

            angleInDegrees = Math.Abs(angleInDegrees);

            // Extract degrees.
            Degrees = (int)Math.Floor(angleInDegrees);

            // Normalize (remove degrees and truncate).
            double normalized = angleInDegrees - Degrees;

            // Extract minutes and seconds.
            var normalizedSecs = 3600 * normalized;
            Seconds = normalizedSecs % 60;
            Minutes = normalizedSecs / 60;

            // Normalize seconds.
            normalized = normalized * 3600.0 - normalizedSecs;
            // Extract milliseconds.
            Milliseconds = 1000 * normalized;

            // Second version
        
            int iTotalSeconds = (int)(angleInDegrees * 3600);
            // These are the fractional parts of the total seconds and total minutes. They are
            // added back onto the whole seconds and minutes when the text is formatted.
            double secondDecimals = angleInDegrees * 3600 % 1;
            double minuteDecimals = angleInDegrees * 60 % 1;
        
            // Integer division peels off whole degrees, then whole minutes. The remainder is left
            // as whole seconds.
            int iDegrees = iTotalSeconds / 3600;
            iTotalSeconds %= 3600;
            int iMinutes = iTotalSeconds / 60;
            iTotalSeconds %= 60;

            Degrees = iDegrees;
            Minutes = iMinutes;
            MinuteDecimals = minuteDecimals;
            Seconds = iTotalSeconds;
            SecondDecimals = secondDecimals;
        }
    
        public override string ToString() => ToStringDMS(CoordinateConversions.NFI);

        public string ToStringDDM(NumberFormatInfo nfi)
        {
            string strM = Conversions.DoubleToFloat(Minutes, nfi.NumberDecimalDigits).ToString("N", nfi);
            // Example: the angle above prints as "40° 26.7670'N".
            return $"{Degrees}° {(Minutes + MinuteDecimals):F4}'{Orientation}";
        }
    
        public string ToStringDMS(NumberFormatInfo nfi)
        {
            string strM = Conversions.DoubleToFloat(Minutes, nfi.NumberDecimalDigits).ToString("N", nfi);
            // Example: the angle above prints as "40° 26' 46.02\"N".
            return $"{Degrees}° {Minutes:00}' {(Seconds + SecondDecimals):F2}\"{Orientation}";
        }

    }
}
