using System;
using System.Collections.Generic;
using System.IO;
using AlnoLio;
using QuadaTecApp;
using Xunit;

public class ProcessDataTests
{
    /// <summary>
    /// A file larger than a chunk goes to the process with sendFileChunk and arrives whole (the
    /// stand-in hands back what it got); a small one goes with setProcessData in its format.
    /// </summary>
    [Fact]
    public void FileSentInChunksArrivesWhole()
    {
        using (AppServer srv = new AppServer())
        {
            BWController ctrl = new BWController(new UIAdapter(), null);
            BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            s.startProcess("data", null);
            Assert.True(AppServer.waitFor(() => s.Procs.Count == 1));
            int ph = s.Procs[0].ProcessHandle;

            byte[] data = new byte[2 * MainForm.CHUNK_SIZE + 1234];
            new Random(8).NextBytes(data);
            string path = Path.Combine(Path.GetTempPath(), "upload.bin");
            File.WriteAllBytes(path, data);
            List<int> progress = new List<int>();
            Assert.True(MainForm.sendProcessFile(s, ph, path, (int)BWProcData.Code.ARBITRARY, progress.Add));
            Assert.Equal(new[] { 49, 99, 100 }, progress);
            Assert.Equal(data, s.getProcessData(ph, 0, "", "").Data);

            File.WriteAllText(path, "small");
            Assert.True(MainForm.sendProcessFile(s, ph, path, (int)BWProcData.Code.PDF, null));
            Assert.Equal((int)BWProcData.Code.PDF, s.getProcessData(ph, 0, "", "").Format);
            File.Delete(path);
            ctrl.logout(BWSession.LogoutState.UserLogout);
        }
    }
}
