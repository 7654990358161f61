/*
 * Finds a free TCP port by binding a short-lived IPv4 socket to loopback and reading back the port
 * the system assigned.
 */
using System.Net;
using System.Net.Sockets;

namespace QuaraTix.Api
{
    public static class NetworkUtilities
    {
        #region Variables

        private static readonly IPEndPoint DefaultLoopbackEndpoint = new IPEndPoint(IPAddress.Loopback, port: 0);

        #endregion




        #region Methods

        public static int GetAvailablePort()
        {
            using Socket socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Port 0 asks the operating system to choose an unused port; the socket's disposal
            // frees it again.
            socket.Bind(DefaultLoopbackEndpoint);
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        #endregion
    }
}
