using System.IO;
using AlnoLio;
using Xunit;

public class ImageCacheTests
{
    /// <summary>
    /// A server image named by a dialog is fetched once and kept on disk under its host; the next
    /// start reads it from there (a loader without a session finds it), another host does not, and a
    /// login to a server of another version drops the host's images. An unknown image gives the
    /// placeholder.
    /// </summary>
    [Fact]
    public void DiskCacheReadBackPerHostAndVersion()
    {
        using (AppServer srv = new AppServer())
        {
            BWPersistentImageCache.clear();
            BWController ctrl = new BWController(new UIAdapter(), null);
            BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            Assert.NotNull(s);
            System.Uri u = new System.Uri(srv.Url);
            string hostDir = Path.Combine(BWRuntime.CacheDir, "ImageCache", u.Host + "_" + u.Port);
            Assert.Equal("1.0", File.ReadAllText(Path.Combine(hostDir, "version")));

            Assert.Equal(96, s.ImageCache.get("images/photo.png").Width);
            Assert.True(File.Exists(Path.Combine(hostDir, "images", "photo.png")));
            Assert.Same(BWImageMap.UnknownImage, s.ImageCache.get("images/missing.png"));

            Assert.Equal(96, new BWData(srv.Url).getImage("images/photo.png").Width);
            Assert.Null(new BWData("http://localhost:" + u.Port + "/").getImage("images/photo.png"));

            ctrl.logout(BWSession.LogoutState.UserLogout);
            File.WriteAllText(Path.Combine(hostDir, "version"), "0.9");
            s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            Assert.NotNull(s);
            Assert.Null(new BWData(srv.Url).getImage("images/photo.png"));
            Assert.Equal("1.0", File.ReadAllText(Path.Combine(hostDir, "version")));
            ctrl.logout(BWSession.LogoutState.UserLogout);
        }
    }
}
