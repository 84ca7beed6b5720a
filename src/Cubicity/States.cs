/*
 * Lists action states: idle, entering, entering a portal, and hand movements for casting a magnet,
 * dropping an object and firing portal, merge or magnetising shots.
 */
using Microsoft.Xna.Framework;
using DrateDex;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Cubicity
{
    public enum States
    {
        Idle,
        Entering,
        MovingHandCastingMagnet,
        UsingMagnet,
        MovingHandDroppingObject,
        MovingHandFirePortal,
        MovingHandFireMerge,
        MovingHandFireMagnetising,
        EnteringPortal
    }
}
