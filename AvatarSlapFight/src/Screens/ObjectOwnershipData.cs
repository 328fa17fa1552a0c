using Renderer;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Screens
{
    /// <summary>
    /// Tracks which network player owns each object id, and decides which of the objects owned here
    /// need sending this frame.
    /// </summary>
    public class ObjectOwnershipData
    {
        const int WAIT_TIMER = 500;
        GameScreen m_screen;

        //Ownership incrementing id
        List<int> m_objectIds;  //Object ownership ids, currently hard added in order
        /// <summary>
        /// m_nextSend is indexed in parallel with m_myObjectIds. Both are added to together in
        /// AddObject, so they must stay the same length.
        /// </summary>
        List<int> m_nextSend;   //The next time the network should be updated with the object
        List<int> m_myObjectIds; //My owned object ids
        List<byte> m_playerOwners; //Maps the object ownership id to the player id


        List<int> m_objectIDsToSend; //The prepared list to send this frame
        List<int> m_objectPropertiesIDsToSend; //The prepared list to send this frame


        public ObjectOwnershipData(GameScreen screen)
        {
            m_screen = screen;
            m_objectIds = new List<int>();
            m_nextSend = new List<int>();
            m_myObjectIds = new List<int>();
            m_playerOwners = new List<byte>();

            m_objectIDsToSend = new List<int>();
            m_objectPropertiesIDsToSend = new List<int>();
        }

        /// <summary>
        /// The send lists are rebuilt every update. Lists returned by the getters are the same
        /// instances, so their contents change on the next call.
        /// </summary>
        public void Update(TimeTracker gameTime)
        {
            m_objectIDsToSend.Clear();
            m_objectPropertiesIDsToSend.Clear();
            for (int i = 0; i < m_myObjectIds.Count; i++)
            {
                if (m_screen.Scene.IsEntity(m_myObjectIds[i]))
                {
                    var ent = m_screen.Scene.GetEntity(m_myObjectIds[i]);
                    // The timer only counts down while the entity is active. A resting object is
                    // not resent, and its countdown resumes when it moves again.
                    if (ent.IsActive)
                    {
                        m_nextSend[i] -= gameTime.ElapsedMilli;
                        // Each active owned object is resent at most once every WAIT_TIMER (500
                        // ms). The timer restarts from 500, not from the overshoot.
                        if (m_nextSend[i] <= 0)
                        {
                            m_objectIDsToSend.Add(m_myObjectIds[i]);
                            m_nextSend[i] = WAIT_TIMER;
                        }
                    }

                    if (m_screen.Scene.GetShape(ent).IsUpdatedProperties)
                    {
                        m_objectPropertiesIDsToSend.Add(m_myObjectIds[i]);
                    }
                }
                else
                {
                    // An id that is not an entity is looked up as a joint. Joints only send
                    // property changes, never the timed position updates.
                    if (m_screen.Scene.GetJoint(m_myObjectIds[i]).IsUpdatedProperties)
                    {
                        m_objectPropertiesIDsToSend.Add(m_myObjectIds[i]);
                    }
                }
            }
        }

        public void AddObject(int objectID, bool isSelf, byte ownerPlayerID)
        {
            // Every object is recorded with its owner. Only objects owned here get a send timer,
            // which starts at 500 ms, so the first send waits one full interval.
            m_objectIds.Add(objectID);
            m_playerOwners.Add(ownerPlayerID);
            if (isSelf)
            {
                m_nextSend.Add(WAIT_TIMER);
                m_myObjectIds.Add(objectID);
            }
        }

        /// <summary>
        /// A deleted object is no longer sent, so its id leaves the owned list.
        /// </summary>
        public void RemoveObject(int objectID)
        {
            int index = m_myObjectIds.IndexOf(objectID);
            if (index >= 0)
            {
                m_myObjectIds.RemoveAt(index);
                m_nextSend.RemoveAt(index);
            }
        }

        public void WriteOwnership(PacketWriter writer)
        {
        }

        public void ReadOwnerships(PacketReader reader)
        {
        }

        public List<int> GetOwnershipUpdates()
        {
            return m_objectIDsToSend;
        }

        public List<int> GetOwnedEditedProperties()
        {
            return m_objectPropertiesIDsToSend;
        }
    }
}
