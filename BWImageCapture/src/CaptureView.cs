/*
 * Runs a camera capture workflow in a user control: the host fills the camera list and pushes
 * preview frames in, and each user action comes back as an OnCapture event with a CaptureEventArgs
 * action. Choosing a camera or pressing repeat raises Start with the selected index and sets
 * DeviceChanged, and the next frame to arrive enables the capture button. The three buttons switch
 * each other on and off, so the user moves from capture to accept or retake.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

using AlnoLio;

namespace BWImageCapture {
    public partial class CaptureView : UserControl {
        /// <summary>
        /// Raised with no null check by every handler below, so a handler must be attached before
        /// the user can touch the control.
        /// </summary>
        public event CaptureEventHandler OnCapture;
        /// <summary>
        /// Set after each Start request and cleared by the first frame that follows, which keeps
        /// capture disabled until the chosen device delivers a picture.
        /// </summary>
        internal bool DeviceChanged { get; set; }  = false; 
        public CaptureView(){
            this.InitializeComponent();
            this.btnRepeat.Enabled = false;
            this.btnUse.Enabled = false;
            this.btnCapture.Enabled = false;
        }
        /// <summary>
        /// With exactly one camera, setting index 0 fires SelectedIndexChanged, which starts that
        /// camera at once; with several, nothing starts until the user picks one.
        /// </summary>
        public void setCams(List<string> cams) {
            this.cbAvailCams.Items.AddRange(cams.ToArray());
            if(cams.Count == 1) {
                this.cbAvailCams.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Only the first frame after a device change gets past the check; the enable-and-focus
        /// delegate is handed to BWSysUtils.uiOp with the argument 1000.
        /// </summary>
        private void enableCapture(){
            if (this.DeviceChanged) {
                this.DeviceChanged = false;
                BWSysUtils.uiOp(this, new MethodInvoker(delegate () {
                    this.btnCapture.Enabled = true;
                    this.btnCapture.Focus();
                }), 1000);
            }
        }
        /// <summary>
        /// Disposes the previous image, so the control owns every bitmap passed in and callers must
        /// not dispose or reuse it; runs on the caller's thread.
        /// </summary>
        public void setFrame(Bitmap b){
            if (!this.IsDisposed && !this.Disposing) {
                if(pbPreview.Image != null){
                    pbPreview.Image.Dispose();
                }
                pbPreview.Image = b;
                this.enableCapture();
            }
        }
        /// <summary>
        /// Marshals onto the UI thread when needed; if Invoke throws
        /// InvalidAsynchronousStateException, the frame is silently dropped.
        /// </summary>
        public void setFrameAsync(Bitmap b){
            if (!this.IsDisposed && !this.Disposing) {
                Action setFrameAct = delegate () {
                    if(this.pbPreview.Image != null){
                        pbPreview.Image.Dispose();
                    }
                    this.pbPreview.Image = b;
                    this.enableCapture();
                };
                if(this.pbPreview.InvokeRequired){
                    try {
                        this.pbPreview.Invoke(setFrameAct);
                    }catch(InvalidAsynchronousStateException){ }
                }else {
                    setFrameAct();
                }
            }
        }
        public void enableDocMode(bool b) {
            this.checkBoxDoc.Visible = b;
        }
        /// <summary>
        /// Returns the displayed bitmap itself, which the next frame disposes; a caller keeping it
        /// longer needs its own copy.
        /// </summary>
        public Bitmap getFrame() {
            return (this.pbPreview.Image as Bitmap);
        }
        public void loop(){
            this.btnRepeat.PerformClick();
        }
        public void initView() {
            // Clears the form's default button so Enter acts on the focused button.
            this.FindForm().AcceptButton = null;
            this.btnCapture.Focus();
        }

        private void btnCapture_Click(object sender, System.EventArgs e) {
            this.btnRepeat.Enabled = true;
            this.btnUse.Enabled = true;
            this.btnCapture.Enabled = false;
            this.btnUse.Focus();
            this.OnCapture(this, new CaptureEventArgs(CaptureEventArgs.CAction.Capture));
        }

        private void btnRepeat_Click(object sender, EventArgs e){
            this.btnRepeat.Enabled = false;
            this.btnUse.Enabled = false;
            this.OnCapture(this, new CaptureEventArgs(CaptureEventArgs.CAction.Start) { CamIdx = this.cbAvailCams.SelectedIndex });
            this.DeviceChanged = true;
        }

        private void btnUse_Click(object sender, EventArgs e){
            btnRepeat.Enabled = true;
            btnUse.Enabled = false;
            btnCapture.Enabled = false;
            this.OnCapture(this, new CaptureEventArgs(CaptureEventArgs.CAction.Submit));
        }

        private void cbAvailCams_SelectedIndexChanged(object sender, EventArgs e){
            this.btnRepeat.Enabled = false;
            this.btnUse.Enabled = false;
            this.btnCapture.Enabled = false;
            this.OnCapture(this, new CaptureEventArgs(CaptureEventArgs.CAction.Start) { CamIdx = this.cbAvailCams.SelectedIndex });
            this.DeviceChanged = true;
        }

        private void checkBoxDoc_CheckedChanged(object sender, EventArgs e){
            this.OnCapture(this, new CaptureEventArgs(this.checkBoxDoc.Checked ? CaptureEventArgs.CAction.DocMode : CaptureEventArgs.CAction.PlainMode));
        }
    }
}
