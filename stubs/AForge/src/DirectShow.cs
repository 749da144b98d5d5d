// Stand-in for AForge.NET's AForge.Video.DirectShow (a camera, i.e. a device): each video input is a folder of
// image files, played in a loop as camera frames. The folders are the ones named by the environment variable
// AFORGE_FRAMES (separated by the path separator, ':' here) followed by the folder "frames" beside this assembly.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using AForge.Video;

namespace AForge.Video.DirectShow {
    public static class FilterCategory {
        /// <summary>The category of video inputs (cameras).</summary>
        public static readonly Guid VideoInputDevice = new Guid("5f0e3c61-7a0b-4b8e-9c1d-a4f0c0de0001");
    }

    /// <summary>One device: its display name and the moniker that opens it (here the full path of its frames folder).</summary>
    public class FilterInfo {
        private readonly string name;
        private readonly string moniker;

        internal FilterInfo(string name, string moniker) {
            this.name = name;
            this.moniker = moniker;
        }

        public string Name {
            get { return name; }
        }

        public string MonikerString {
            get { return moniker; }
        }
    }

    /// <summary>The devices of a category: one video input for each frames folder holding image files.</summary>
    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo> {
        internal const string FramesVariable = "AFORGE_FRAMES";
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };

        public FilterInfoCollection(Guid category) : base(find(category)) {
        }

        private static List<FilterInfo> find(Guid category) {
            List<FilterInfo> found = new List<FilterInfo>();
            if (category != FilterCategory.VideoInputDevice) {
                return found;
            }
            List<string> folders = new List<string>();
            string setting = Environment.GetEnvironmentVariable(FramesVariable);
            if (!string.IsNullOrEmpty(setting)) {
                folders.AddRange(setting.Split(new char[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries));
            }
            string asmPath = typeof(FilterInfoCollection).Assembly.Location;
            string asmDir = string.IsNullOrEmpty(asmPath) ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(asmPath);
            folders.Add(Path.Combine(asmDir, "frames"));

            foreach (string folder in folders) {
                string full = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
                if (imageFiles(full).Length > 0 && !found.Exists(fi => fi.MonikerString == full)) {
                    found.Add(new FilterInfo(Path.GetFileName(full), full));
                }
            }
            return found;
        }

        /// <summary>The image files of a folder in name order; none when the folder does not exist.</summary>
        internal static string[] imageFiles(string folder) {
            if (!Directory.Exists(folder)) {
                return new string[0];
            }
            List<string> files = new List<string>();
            foreach (string f in Directory.GetFiles(folder)) {
                if (Array.IndexOf(ImageExtensions, Path.GetExtension(f).ToLowerInvariant()) >= 0) {
                    files.Add(f);
                }
            }
            files.Sort(StringComparer.Ordinal);
            return files.ToArray();
        }
    }

    /// <summary>A frame size that a device offers.</summary>
    public class VideoCapabilities {
        private readonly Size frameSize;

        internal VideoCapabilities(Size frameSize) {
            this.frameSize = frameSize;
        }

        public Size FrameSize {
            get { return frameSize; }
        }
    }

    /// <summary>
    /// A camera playing the image files of its folder in a loop, a few frames a second, on a background thread.
    /// Each frame is scaled to the chosen VideoResolution (by default the size of the first file) and raised
    /// as a 24 bpp RGB bitmap through NewFrame.
    /// </summary>
    public class VideoCaptureDevice {
        private const int FrameInterval = 200;
        private static readonly Size[] StandardSizes = { new Size(640, 480), new Size(1024, 768), new Size(1280, 720) };

        /// <summary>One playing run: SignalToStop ends it, and Start after that begins a new one at once.</summary>
        private class Run {
            public volatile bool StopSignalled;
            public Thread Thread;
        }

        private readonly string[] files;
        private readonly VideoCapabilities[] capabilities;
        private VideoCapabilities resolution;
        private Run run;

        public event NewFrameEventHandler NewFrame;

        public VideoCaptureDevice(string deviceMoniker) {
            files = FilterInfoCollection.imageFiles(deviceMoniker);
            List<Size> sizes = new List<Size>();
            if (files.Length > 0) {
                using (Bitmap first = load(files[0])) {
                    sizes.Add(first.Size);
                }
            }
            foreach (Size s in StandardSizes) {
                if (!sizes.Contains(s)) {
                    sizes.Add(s);
                }
            }
            capabilities = sizes.ConvertAll(s => new VideoCapabilities(s)).ToArray();
        }

        /// <summary>The frame sizes offered; the first is the size of the folder's first file.</summary>
        public VideoCapabilities[] VideoCapabilities {
            get { return capabilities; }
        }

        /// <summary>The frame size used from the next Start; null keeps the first offered size.</summary>
        public VideoCapabilities VideoResolution {
            get { return resolution; }
            set { resolution = value; }
        }

        /// <summary>True while the playing thread lives, also after SignalToStop until it has ended.</summary>
        public bool IsRunning {
            get {
                Run r = run;
                return r != null && r.Thread.IsAlive;
            }
        }

        public void Start() {
            Run r = run;
            if (files.Length == 0 || (r != null && r.Thread.IsAlive && !r.StopSignalled)) {
                return;
            }
            Size size = (resolution ?? capabilities[0]).FrameSize;
            r = new Run();
            r.Thread = new Thread(() => play(r, size));
            r.Thread.IsBackground = true;
            r.Thread.Name = "VideoCaptureDevice";
            run = r;
            r.Thread.Start();
        }

        /// <summary>Asks the playing thread to end and returns at once.</summary>
        public void SignalToStop() {
            Run r = run;
            if (r != null) {
                r.StopSignalled = true;
            }
        }

        /// <summary>Ends playing and waits for the thread (not when called from a NewFrame handler).</summary>
        public void Stop() {
            SignalToStop();
            Run r = run;
            if (r != null && r.Thread != Thread.CurrentThread) {
                r.Thread.Join(2000);
            }
        }

        private void play(Run r, Size size) {
            List<Bitmap> frames = new List<Bitmap>();
            try {
                foreach (string f in files) {
                    using (Bitmap src = load(f)) {
                        Bitmap frame = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
                        using (Graphics g = Graphics.FromImage(frame)) {
                            g.DrawImage(src, 0, 0, size.Width, size.Height);
                        }
                        frames.Add(frame);
                    }
                }
                for (int i = 0; !r.StopSignalled; i = (i + 1) % frames.Count) {
                    using (Bitmap frame = AForge.Imaging.Image.Clone(frames[i])) {
                        NewFrameEventHandler handler = NewFrame;
                        if (handler != null) {
                            handler(this, new NewFrameEventArgs(frame));
                        }
                    }
                    Thread.Sleep(FrameInterval);
                }
            }
            finally {
                frames.ForEach(b => b.Dispose());
            }
        }

        /// <summary>Reads an image file into a bitmap of its own, so the file is not held open.</summary>
        private static Bitmap load(string file) {
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(file)))
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms)) {
                return new Bitmap(img);
            }
        }
    }
}
