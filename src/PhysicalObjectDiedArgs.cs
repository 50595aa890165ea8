/*
 * Event arguments carrying the single physical object reported dead to the handlers of a died
 * event.
 */
using System;

namespace BrariRa.Pong
{
    public class PhysicalObjectDiedArgs : EventArgs
    {
        public readonly PhysicalObject DeadObject;

        #region Constructors (1) 

        public PhysicalObjectDiedArgs(PhysicalObject deadObject)
        {
            DeadObject = deadObject;
        }

        #endregion Constructors 
    }
}
