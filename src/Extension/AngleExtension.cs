/*
 * Rounds a radian angle to the given number of decimal places in degrees and returns radians
 * again.
 */
using System;

namespace SoldeVan.Extension
{
    static class AngleExtension
    {
        internal static double RoundAngleInDegress(this double angle, int digit = 0)
        {
            double angleDegres = Math.Round((angle / Math.PI * 180), digit);
            return (angleDegres / 180) * Math.PI;
        }
    }
}
