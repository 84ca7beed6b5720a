/*
 * Scales floats and vectors by one fixed ratio: multiplying goes from metres to pixels, dividing
 * goes back.
 */
using Microsoft.Xna.Framework;

namespace DrateDex
{
    /// <summary>
    /// Converts between display units (pixels on the 1920 x 1080 layout) and simulation units (metres).
    /// </summary>
    public static class ConvertUnits
    {
        /// <summary>
        /// One hundred pixels per metre: 0.5 m draws as 50 px, and 1920 px spans 19.2 m.
        /// </summary>
        const float displayUnitsToSimUnitsRatio = 100f;

        public static float ToDisplayUnits(this float simUnits)
        {
            return simUnits * displayUnitsToSimUnitsRatio;
        }

        public static Vector2 ToDisplayUnits(this Vector2 simUnits)
        {
            return simUnits * displayUnitsToSimUnitsRatio;
        }

        /// <summary>
        /// Same result as the extension form; the vector is read through the reference and left
        /// unchanged.
        /// </summary>
        public static Vector2 ToDisplayUnits(ref Vector2 simUnits)
        {
            return simUnits * displayUnitsToSimUnitsRatio;
        }

        public static float ToSimUnits(this float displayUnits)
        {
            return displayUnits / displayUnitsToSimUnitsRatio;
        }

        public static float ToSimUnits(this int displayUnits)
        {
            // The int is divided by a float constant, so 250 gives 2.5, not a truncated 2.
            return displayUnits / displayUnitsToSimUnitsRatio;
        }

        public static Vector2 ToSimUnits(this Vector2 displayUnits)
        {
            return displayUnits / displayUnitsToSimUnitsRatio;
        }

        public static Vector2 ToSimUnits(ref Vector2 displayUnits)
        {
            return displayUnits / displayUnitsToSimUnitsRatio;
        }
    }
}
