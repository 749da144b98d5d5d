using System.Drawing;
using System.Net;
using System.Net.Sockets;
using AlnoLio;
using Xunit;

public class ResourceServerTests
{
    /// <summary>
    /// The local resource server answers from the client's resources: the resource client reads a
    /// string and an image back; a name that matches nothing, or a request without a name, gets an
    /// empty answer and the server goes on.
    /// </summary>
    [Fact]
    public void ClientReadsResourcesFromLocalServer()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        string prefix = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/bwresource/";
        l.Stop();
        Assert.True(new BWHttpResourceServer(prefix).start());
        BWHttpResourceClient c = new BWHttpResourceClient(prefix);

        Assert.Equal(BWResourceManager.getResource<string>("COM_CONNECTING"), c.getResource<string>("COM_CONNECTING"));
        Assert.Equal(16, c.getResource<Image>("Help").Width);
        Assert.Null(c.getResource<string>("nothing_here"));
        Assert.Empty(new WebClient().DownloadData(prefix));
        Assert.NotEmpty(c.getResource<string>("TypeConfig"));
    }
}
