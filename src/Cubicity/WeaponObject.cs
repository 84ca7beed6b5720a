/*
 * Declares WeaponObject as a GameObject subclass that adds no members of its own.
 */
namespace Cubicity
{
    internal class WeaponObject : GameObject
    {
    }
}
