using System.Net;
using System.Net.Sockets;

/// <summary>A loopback port nothing listens on, for a stand-in or service a test starts.</summary>
internal static class FreePort
{
    public static int Next()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
