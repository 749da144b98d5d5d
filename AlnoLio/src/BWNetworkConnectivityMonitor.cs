/*
 * Blocks callers while the network is down until a user answers a retry-or-cancel prompt, and each
 * overload shows only one prompt at a time from the single shared instance. Callers waiting on the
 * same prompt are released one after another through an AutoResetEvent. Each overload resets the
 * event before starting a new prompt, so a signal left over from the last answer does not let
 * callers through early. Answering Cancel and then Yes calls BWSysUtils.exitSystem.
 */
using System.Windows.Forms;
using System.Threading;

namespace AlnoLio
{
    public class BWNetworkConnectivityMonitor
    {
        private System.Threading.Thread _tMsg;
        private bool _prompting = false;

        public static BWNetworkConnectivityMonitor Default
        {
            get
            {
                if (_instance == null)
                    _instance = new BWNetworkConnectivityMonitor();

                return _instance;
            }
        }

        private static BWNetworkConnectivityMonitor _instance;

        private AutoResetEvent _monitor = new AutoResetEvent(false);

        private BWNetworkConnectivityMonitor()
        {           
        }

        public bool ensureConnectivity(BWSession s)
        {            
            // Offline sessions and a working connection return true without prompting; otherwise
            // false is returned after the prompt, whatever the answer.
            if (s.IsOffline) return true;

            if (WinInet.CheckInternetConnection()) return true;

            Control cc = s.Controller.View;
            // Callers arriving while a prompt is open skip this block and only wait for the same
            // answer.
            if (!_prompting)
            {
                _prompting = true;
                _monitor.Reset();

                BWSysUtils.uiOp(cc, delegate () 
                {                           
                        switch (MessageBox.Show(cc, "Bitte überprüfen Sie die Netzwerkverbindung", "Netzwerkfehler",
                                     MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand))
                        {
                            case DialogResult.Retry:
                                break;

                            case DialogResult.Cancel:
                                if (MessageBox.Show(cc, "Wollen Sie wirklich die Anwendung beenden?",
                                                   "Bitte bestätigen", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                                    BWSysUtils.exitSystem();
                                break;
                        }

                        _prompting = false;
                        // AutoResetEvent releases only one waiter per Set; each released waiter
                        // sets it again so the others are released in turn.
                        _monitor.Set();
                }, 1000);             
            }

            _monitor.WaitOne();
            _monitor.Set();
            return false;
        }

        public bool ensureConnectivity()
        {
            // A null thread means no prompt is open; the dialog then runs on its own thread with
            // no owner window.
            if (_tMsg == null)
            {
                _monitor.Reset();
                _tMsg = new Thread(new ThreadStart(inform));
                _tMsg.Start();
            }
            _monitor.WaitOne();
            _monitor.Set();
            return false;
        }

        private void inform()
        {
            switch (MessageBox.Show("Bitte überprüfen Sie die Netzwerkverbindung", "Netzwerkfehler",
                                     MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand))
            {
                case DialogResult.Retry:
                    break;

                case DialogResult.Cancel:
                    if (MessageBox.Show("Wollen Sie wirklich die Anwendung beenden?",
                                       "Bitte bestätigen", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                        BWSysUtils.exitSystem();
                    break;
            }
            // Cleared before signalling, so the next call after this answer starts a new prompt.
            _tMsg = null;
            _monitor.Set();
        }
    }
}
