/*
 * Measures how different two colours look: each RGB colour is turned into linear light, then into
 * CIE XYZ and then into CIE L*a*b*, and the result is the straight-line distance between the two
 * Lab points. The conversion helpers are private, static and keep no state, so calls need no
 * particular order.
 */
using System;
using Color = System.Windows.Media.Color;

namespace Мозайкер
{
    public static class ColorService
    {
        ///Получение цветовой разницы double
        public static float GetDistanceBetweenColors(Color clr1, Color clr2)
        {
            Lab clr1Lab = ConvertRGBtoLab(clr1);
            Lab clr2Lab = ConvertRGBtoLab(clr2);

            double deltaL = clr1Lab.L - clr2Lab.L;
            double deltaA = clr1Lab.a - clr2Lab.a;
            double deltaB = clr1Lab.b - clr2Lab.b;

            // The result is the Euclidean distance in Lab. For black against white, L is 0 and 100
            // and a and b are 0 in both, so the result is 100.
            double distance = Math.Sqrt(deltaL * deltaL + deltaA * deltaA + deltaB * deltaB);
            return (float)distance;
        }
        ///RGB -> LAB
        private static Lab ConvertRGBtoLab(Color clr)
        {
            XYZ xyz = ConvertRGBtoXYZ(clr);
            return ConvertXYZtoLab(xyz);
        }
        ///RGB -> XYZ
        private static XYZ ConvertRGBtoXYZ(Color clr)
        {
            byte valR = clr.R;
            byte valG = clr.G;
            byte valB = clr.B;

            double var_R = (valR + 0.0) / 255;
            double var_G = (valG + 0.0) / 255;
            double var_B = (valB + 0.0) / 255;

            // Undoes the sRGB gamma. Channel values up to 10 of 255 fall below 0.04045 and are
            // scaled linearly, while 11 and above go through the power curve. A value of 255 gives
            // exactly 1.
            if (var_R > 0.04045)
                var_R = Math.Pow((var_R + 0.055) / 1.055, 2.4);
            else
                var_R = var_R / 12.92;
            if (var_G > 0.04045)
                var_G = Math.Pow((var_G + 0.055) / 1.055, 2.4);
            else
                var_G = var_G / 12.92;
            if (var_B > 0.04045)
                var_B = Math.Pow((var_B + 0.055) / 1.055, 2.4);
            else
                var_B = var_B / 12.92;

            // Scaling to 0–100 makes pure white come out as X 95.05, Y 100 and Z 108.9, which is
            // close to the reference white that ConvertXYZtoLab divides by.
            var_R = var_R * 100;
            var_G = var_G * 100;
            var_B = var_B * 100;

            double valX = var_R * 0.4124 + var_G * 0.3576 + var_B * 0.1805;
            double valY = var_R * 0.2126 + var_G * 0.7152 + var_B * 0.0722;
            double valZ = var_R * 0.0193 + var_G * 0.1192 + var_B * 0.9505;

            return new XYZ() { X = valX, Y = valY, Z = valZ };
        }
        ///XYZ -> LAB
        private static Lab ConvertXYZtoLab(XYZ xyz)
        {
            double var_X = xyz.X;
            double var_Y = xyz.Y;
            double var_Z = xyz.Z;

            // The D65 reference white.
            double ref_X = 95.047;
            double ref_Y = 100;
            double ref_Z = 108.883;

            double var_XRef = var_X / ref_X;
            double var_YRef = var_Y / ref_Y;
            double var_ZRef = var_Z / ref_Z;

            // Below the cutoff, the cube root is replaced by a straight line. Zero input therefore
            // gives 16/116, so black ends with L 0 rather than -16.
            if (var_XRef > 0.008856)
                var_XRef = Math.Pow(var_XRef, 1.0 / 3);
            else
                var_XRef = 7.787 * var_XRef + 16.0 / 116;

            if (var_YRef > 0.008856)
                var_YRef = Math.Pow(var_YRef, 1.0 / 3);
            else
                var_YRef = 7.787 * var_YRef + 16.0 / 116;

            if (var_ZRef > 0.008856)
                var_ZRef = Math.Pow(var_ZRef, 1.0 / 3);
            else
                var_ZRef = 7.787 * var_ZRef + 16.0 / 116;

            double valL = 116 * var_YRef - 16;
            double valA = 500 * (var_XRef - var_YRef);
            double valB = 200 * (var_YRef - var_ZRef);

            return new Lab() { L = valL, a = valA, b = valB };
        }
    }
}
