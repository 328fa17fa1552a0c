/*
 * Tracks which player holds which object lock and batches lock changes for sending over the
 * network. Granted locks go into the parallel m_playerIDs/m_ObjectIDs table and into the pending
 * allowed lists; rejections are only queued. WriteLockInfo serializes the pending clears, grants
 * and rejections into a packet and then empties them, so each change is sent once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Net;

namespace Screens
{
    public class ObjectLockManager
    {
        /// <summary>
        /// Parallel with m_ObjectIDs: entry i means player i holds object i, and one player can
        /// hold several objects.
        /// </summary>
        private List<Byte> m_playerIDs; 
        private List<int> m_ObjectIDs;

        List<Byte> m_newAllowedPlayers; 
        private List<int> m_newAllowedLockIDs;

        List<Byte> m_newRejectedPlayers; 
        private List<int> m_newRejectedLockIDs;
        private List<Byte> m_playersToClear;
        
        public ObjectLockManager()
        {
            m_playerIDs = new List<byte>();
            m_ObjectIDs = new List<int>();

            m_newAllowedLockIDs = new List<int>();
            m_newAllowedPlayers = new List<byte>();
            m_newRejectedLockIDs = new List<int>();
            m_newRejectedPlayers = new List<byte>();
            m_playersToClear = new List<byte>();
        }

        /// <summary>
        /// False if any requested ID is already locked by any player; an empty list gives true.
        /// </summary>
        public bool AreIDsAvailable(List<int> objectIds)
        {
            for (int i = 0; i < objectIds.Count; ++i)
            {
                if (m_ObjectIDs.Contains(objectIds[i]))
                {
                    return false;
                }
            }
            return true;
        }
        public void LockToID(byte playerID, int objectID, bool isAllowed)
        {
            if (isAllowed)
            {
                m_playerIDs.Add(playerID);
                m_ObjectIDs.Add(objectID);
                m_newAllowedLockIDs.Add(objectID);
                m_newAllowedPlayers.Add(playerID);
            }
            else
            {
                m_newRejectedLockIDs.Add(objectID);
                m_newRejectedPlayers.Add(playerID);
            }
        }

        public void WriteLockInfo(PacketWriter packetWriter)
        {
            // Packet layout: a byte count of cleared players and each player byte, then a byte
            // count and (player byte, object int) pairs for grants, then the same for rejections.
            // Counts are cast to a byte, so each section must stay under 256 entries.
            packetWriter.Write((Byte)m_playersToClear.Count);
            for (int i = 0; i < m_playersToClear.Count; ++i)
            {
                packetWriter.Write(m_playersToClear[i]);
            }
            packetWriter.Write((Byte)m_newAllowedLockIDs.Count);
            for (int i = 0; i < m_newAllowedLockIDs.Count; ++i)
            {
                packetWriter.Write(m_newAllowedPlayers[i]);
                packetWriter.Write(m_newAllowedLockIDs[i]);
            }
            packetWriter.Write((Byte)m_newRejectedLockIDs.Count); 
            for (int i = 0; i < m_newRejectedLockIDs.Count; ++i)
            {
                packetWriter.Write(m_newRejectedPlayers[i]);
                packetWriter.Write(m_newRejectedLockIDs[i]);
            }
            ClearSendCache();
        }

        public void ClearSendCache()
        {
            m_newAllowedLockIDs.Clear();
            m_newAllowedPlayers.Clear();
            m_newRejectedLockIDs.Clear();
            m_newRejectedPlayers.Clear();
            m_playersToClear.Clear();
        }

        public void UnlockAllForPlayer(byte playerID, bool isHost)
        {
            // Only the host queues a clear for sending; the locks are removed locally in either
            // case.
            if (isHost)
            {
                m_playersToClear.Add(playerID);
            }
            // Removes every lock the player holds, one index at a time.
            while (m_playerIDs.Contains(playerID))
            {
                int index = m_playerIDs.IndexOf(playerID);
                m_playerIDs.RemoveAt(index);
                m_ObjectIDs.RemoveAt(index);
            }
        }
    }
}
