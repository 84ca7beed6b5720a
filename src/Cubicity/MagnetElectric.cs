/*
 * Holds a magnet's current state among three values, the object it moves and a portal index that
 * outside code can only read.
 */
namespace Cubicity
{
    class MagnetElectric
    {

        public enum State
        {
            Nothing,
            GettingObject,
            GettingObjectToPortal,
        }

        protected State currentState;

        public GameObject ObjectWillMoveToMagnet
        {
            get;
            set;
        }

        protected int portalIndex;

        public State CurrentState
        {
            get { return currentState; }
            set { currentState = value; }
        }

        public int PortalIndex
        {
            get { return portalIndex; }
        }

        public MagnetElectric()
        {
        }
    }
}
