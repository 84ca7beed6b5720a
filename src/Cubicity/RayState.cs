/*
 * Counts how many rays hit, from none to four; each member's integer value equals its number of
 * hits.
 */
using Microsoft.Xna.Framework;
using DrateDex;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Cubicity
{
    enum RayState
    {
        HitNoPortals,
        OneRayHit,
        TwoRaysHit,
        ThreeRaysHit,
        FourRaysHit
    }
}
