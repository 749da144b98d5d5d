// Stand-in for AForge.NET's AForge.Video: the new-frame event of a video source.
using System;
using System.Drawing;

namespace AForge.Video {
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    /// <summary>One frame of a video source. The bitmap belongs to the source and is disposed after the handlers return.</summary>
    public class NewFrameEventArgs : EventArgs {
        private readonly Bitmap frame;

        internal NewFrameEventArgs(Bitmap frame) {
            this.frame = frame;
        }

        public Bitmap Frame {
            get { return frame; }
        }
    }
}
