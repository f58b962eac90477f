/*
 * Event data that hands a newly accepted client socket to handlers through the read-only Client
 * property.
 */
using System.Net.Sockets;

namespace VPrintServer
{
    public class ClientConnectEventArgs : System.EventArgs
    {
        private readonly Socket _client;

        public ClientConnectEventArgs(Socket client)
        {
            _client = client;
        }

        public Socket Client
        {
            get { return _client; }
        }
    }
}
