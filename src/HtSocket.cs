using System;
using System.Collections.Generic;
using System.Collections;
using System.Net.Sockets;

namespace TeachMidDll
{   
    /// <summary>
    /// Shared table of connected TCP clients keyed by remote endpoint text. Add, Remove, Count and
    /// the callers that enumerate htClient lock on SyncRoot; GetItem does not take the lock.
    /// </summary>
    class HtSocket
    {
        public static readonly HtSocket Instance = new HtSocket();
        public Hashtable htClient = new Hashtable();
        private HtSocket()
        {   
        }
        public void Add( string key, SocketToken token)
        {
            lock (htClient.SyncRoot)
            {
                // Using the indexer means a repeated key replaces the stored token instead of
                // throwing.
                htClient[key] = token;
            }
        }

        public void Remove(string key)
        {
            lock (htClient.SyncRoot)
            {
                htClient.Remove(key);
            }
        }

        public int Count()
        {
            lock (htClient.SyncRoot)
            {
                return htClient.Count;
            }
        }

        public SocketToken GetItem(string key)
        {
             
            if (htClient.Contains(key))
            {
                return htClient[key] as SocketToken;
            }
            else
            {
                return null;
            }
        }
    }
}
