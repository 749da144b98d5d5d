using System;
using System.Threading;
using System.Windows.Forms;
using AlnoLio;
using Xunit;

// The camera widget in a dialog from the stand-in server: registered from its own TypeConfig resource, as
// AssemblyCollector registers the DLLs of extensions/widgets, and playing the stand-in device's frames.
public class CaptureWidgetTests {
    static bool pumpUntil(Func<bool> cond) {
        for (int t = 0; t < 15000 && !cond(); t += 20) {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return cond();
    }

    [Fact]
    public void CapturedEventCarriesTheFrameToTheServer() {
        BWCtrlRegistry reg = BWCtrlRegistry.deserialize(typeof(BWImageCapture.BWImageCapture).Assembly);
        if (BWCtrlTypeRegistry.Instance.byXmlName("imagecapture") == null) {
            BWCtrlTypeRegistry.Instance.ctrlTypes.AddRange(reg.ctrltypeset);
        }
        using (AppServer srv = new AppServer())
        using (Form f = new Form { ClientSize = new System.Drawing.Size(720, 500) }) {
            BWController ctrl = new BWController(null, null);
            ctrl.View.Dock = DockStyle.Fill;
            f.Controls.Add(ctrl.View);
            f.Show();
            BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            s.startProcess("camera", null);
            Assert.True(pumpUntil(() => ctrl.DlgContainer.CurrentDialog != null));

            BWImageCapture.BWImageCapture cam = (BWImageCapture.BWImageCapture)ctrl.DlgContainer.CurrentDialog.lookupElement("camPhoto");
            Control lbl = ctrl.View.Controls.Find("lblPhoto", true)[0];
            Button capture = (Button)cam._ctrl.Controls.Find("btnCapture", true)[0];
            Button use = (Button)cam._ctrl.Controls.Find("btnUse", true)[0];
            // the only camera starts by itself; Capture is enabled after its first frame
            Assert.True(pumpUntil(() => capture.Enabled && cam.getCtrl().getFrame() != null));
            capture.PerformClick();
            Assert.Equal(new System.Drawing.Size(1000, 627), cam.getCtrl().getFrame().Size);
            use.PerformClick();

            // the stand-in decodes the event's image data and answers with its size
            Assert.True(pumpUntil(() => lbl.Text.EndsWith("PNG 1000x627")), lbl.Text);
            ctrl.logout(BWSession.LogoutState.UserLogout);
        }
    }
}
