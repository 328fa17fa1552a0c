/*
 * Bundles one player's state: a 16-bit id, position, orientation, and the held object's id, goal
 * orientation and position, scale and changed flag.
 */
using System;
using Microsoft.Xna.Framework;

namespace Networking
{
    public struct MessageContainer
    {
        //Playerid
        private Int16 playerID;

        //Playerposition
        private Vector3 playerPos;
        private Quaternion playerOrientation;

        //holding?
        private bool isHolding;
        private int holdingID;
        private Quaternion goalOrientation;
        private Vector3 goalPosition;
        private bool changedHolding;

        //Holding Scale
        private Vector3 holdingScale;
    }
}
