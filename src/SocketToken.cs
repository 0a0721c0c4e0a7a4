/*
 * Holds a connected client's socket and a text field for it.
 */
using System.Net.Sockets;

namespace TeachMidDll
{
    public class SocketToken
    { 
        public Socket ClientSocket { get; set; } 
        public string RecString { get; set; } 
    }
}
