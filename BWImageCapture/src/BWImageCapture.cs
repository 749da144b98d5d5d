/*
 * Shows a live camera feed in a CaptureView and turns one frame into a still image that is sent to
 * the host as a base64 PNG event parameter. initCapture lists the video input devices and hooks
 * the view's OnCapture actions; Start opens a VideoCaptureDevice whose NewFrame callback runs each
 * frame through enhanceFrame and back into the view. In plain mode each frame is mirrored and a
 * fixed 1.59:1 guide rectangle is drawn on it. In document mode a DocCropper outlines large light
 * quadrilaterals, and on capture it warps one into a 400x300 image. IsLooping, MaskBounds and
 * DocCropper are shared between the frame callback and the view actions, so the order in which
 * those actions set them matters.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using AlnoLio;
using AForge.Video.DirectShow;
using AForge.Video;
using AForge.Imaging.Filters;
using AForge;
using AForge.Math.Geometry;
using AForge.Imaging;
using System.ComponentModel;

namespace BWImageCapture
{
    /// <summary>
    /// Control wrapper whose fields are written by the view's capture actions and read by the frame
    /// callback while the device runs.
    /// </summary>
    public class BWImageCapture : BWCtrl
    {

        /// <summary>
        /// Null means plain mode. It is created by the DocMode action and cleared by PlainMode, and
        /// both enhanceFrame and the Capture action branch on it.
        /// </summary>
        private DocCropper DocCropper;

        /************************************************************************
         *   Devices collection
         ************************************************************************/
        private FilterInfoCollection CaptureDevice;
        /************************************************************************
         *   Capture device
         ************************************************************************/

        private VideoCaptureDevice CameraDevice = null;

        /************************************************************************
        *   Document  mode (scanner), detect shape
        ************************************************************************/

        private bool IDocMode = false;
        /// <summary>
        /// Serialized as the "docmode" attribute. It is read only when initCapture passes it to
        /// enableDocMode, so it has to be set before preInitialize to have any effect.
        /// </summary>
        [Browsable(false)]
        [XmlAttribute("docmode")]
        public bool DocMode
        {
            set { 
                IDocMode = value; 
            }
            get { return IDocMode; }
        }

        /// <summary>
        /// One filter instance shared by every mirrorImage call. Calls are serialized by locking on
        /// this object.
        /// </summary>
        private AForge.Imaging.Filters.Mirror MoveMirror = new AForge.Imaging.Filters.Mirror(false, true);

        /// <summary>
        /// Loop capture vs  capture single frame
        /// </summary>
        private bool IsLooping = false;

        /// <summary>
        /// Moniker of the device held in CameraDevice. Start compares against it to decide whether
        /// the open device can be reused.
        /// </summary>
        private string CurrentMoniker = null;

        /// <summary>
        /// Guide rectangle for plain mode, computed lazily from the first frame after each Start.
        /// RectangleF.Empty marks it as not yet computed.
        /// </summary>
        private RectangleF MaskBounds;
        /// <summary>
        /// Width of the guide pen, also used by getTransferImage as the border trimmed from each
        /// side of the cropped image.
        /// </summary>
        private static int SECT_PEN_SIZE = 2;
        private static Pen SECT_PEN = new Pen(Brushes.Green, SECT_PEN_SIZE);

        /// <summary>
        /// Named frame sizes. Only XVGA is requested, by the Start action.
        /// </summary>
        private static Dictionary<VideoStd, Size> VideoRes = new Dictionary<VideoStd, Size>() {{ VideoStd.VGA, new Size(640, 480)},
                                                                                          { VideoStd.XVGA, new Size(1024, 768)},
                                                                                           { VideoStd.HD, new Size(1280, 720)},
                                                                                            { VideoStd.FULL_HD, new Size(1920, 1080)}};
        private enum VideoStd
        {
            VGA,
            XVGA,
            HD,
            FULL_HD
        }
        
		
		/// <summary>
		/// Event kinds this control can raise. Only captured is registered, in initEvents.
		/// </summary>
		internal enum EventsSpec
        {
            none,
			captured
        }
        
        /********************************************************************/
        
        public BWImageCapture() : base() {

            
        }

        /// <summary>
        /// Initialize test GUI
        /// </summary>
        public void initTest(){
            _ctrl = new CaptureView();
        }

        /// <summary>
        /// Get CaptureView control object
        /// </summary>
        /// <returns></returns>
        public CaptureView getCtrl()
        {
            // The as-cast gives null when _ctrl is not a CaptureView, and every caller then
            // dereferences it.
            return _ctrl as CaptureView;
        }

        public override Type getCtrlType(ClientMode mode)
        {
            return typeof(CaptureView);
        }

        public override void initEvents()
        {
            base.initEvents();

			 // Registers the event that the Submit action looks up by name and fires with the
			 // current frame.
			 supportedEvents.Add(new BWEvent(EventsSpec.captured, "Captured"));
        }

        public override ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, object arg, ArrayList args)
        {
            
            // A bitmap argument is PNG-encoded in memory and bound to "@imgdata" as unbroken
            // base64 before the base class resolves the rest. Any other argument passes straight
            // through.
            if (arg is Bitmap)
            {
                // html img format
                     using (MemoryStream ms = new MemoryStream())
                    {
                        Bitmap bm = (arg as Bitmap);
                        bm.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        String imageDataStr = Convert.ToBase64String(ms.ToArray(), Base64FormattingOptions.None);
                        resolveEventParam(args, "@imgdata", imageDataStr);         
            }
            }

            return base.getEventParams(ctrl, evt, arg, args);
        }


        public override void preInitialize(CreateContext ctx, Control cc)
        {
            base.preInitialize(ctx, cc);
            // Wires the view before base initialization finishes, which requires _ctrl to already
            // hold a CaptureView.
            initCapture(this.getCtrl());
        }

        public override void postInitialize(CreateContext ctx)
        {
            base.postInitialize(ctx);

            // initView is not called here directly but handed to BWSysUtils.processLater with 300
            // and this control.
            BWSysUtils.processLater<BWImageCapture>(300, this, (BWImageCapture a) =>
            {
                getCtrl().initView();
            });
        }

        /// <summary>
        /// Start capture from a camera  
        /// </summary>
        /// <param name="view"></param>
        public void initCapture(CaptureView view)
        {

            // Only sets the view's initial mode. The DocCropper itself appears only when the view
            // reports a DocMode action.
            view.enableDocMode(IDocMode);
            view.OnCapture += (object e, CaptureEventArgs ca) =>
            {
                BWEvent evt;


                switch (ca.Action)
                {
                    case CaptureEventArgs.CAction.Start:

                        // CamIdx indexes CaptureDevice, which lines up with the list passed to
                        // setCams because both come from the same enumeration in the same order.
                        string _moniker = CaptureDevice[ca.CamIdx].MonikerString;
                        // Switching to another camera stops the old device and detaches the
                        // handler, so a stale device cannot keep feeding frames.
                        if (CameraDevice != null && !_moniker.Equals(CurrentMoniker))
                        {
                            CameraDevice.Stop();
                            CameraDevice.NewFrame -= FinalFrame_NewFrame;
                            CameraDevice = null;
                        }

                        if (CameraDevice == null)
                        {
                            // start capture
                            CameraDevice = new VideoCaptureDevice(CaptureDevice[ca.CamIdx].MonikerString);

                            // Asks for 1024x768 by picking the first capability with exactly that
                            // frame size.
                            Size reqRes = VideoRes[VideoStd.XVGA];
                            var wcaps = CameraDevice.VideoCapabilities.Where(c =>
                            {
                                var fsz = c.FrameSize;
                                return fsz.Equals(reqRes);
                            });

                            VideoCapabilities reqcap = wcaps.FirstOrDefault();

                            // If no capability matches, the device keeps its default resolution.
                            if (reqcap != null)
                            {
                                CameraDevice.VideoResolution = reqcap;
                            }
                            CameraDevice.NewFrame += FinalFrame_NewFrame;
                        }
                        // Forces calcMaskBounds to run again on the next frame, since the new
                        // device's frame size may differ.
                        MaskBounds = RectangleF.Empty;
                        CurrentMoniker = _moniker;

                        IsLooping = true;
                        // A reused device is restarted here after Capture has signalled it to
                        // stop.
                        CameraDevice.Start();
                        break;
                    case CaptureEventArgs.CAction.DocMode:
                        // Seeds the cropper with the view's current frame. The next
                        // setCurrentImage replaces that frame.
                        this.DocCropper = new DocCropper(getCtrl().getFrame());
                        break;
                    case CaptureEventArgs.CAction.PlainMode:
                        this.DocCropper = null;
                        break;

                    case CaptureEventArgs.CAction.Submit:
                        // Fires "captured" with the view's current frame, which getEventParams
                        // turns into "@imgdata", and then calls loop on the view.
                        evt = getEventByName("captured");
                        if (evt != null)
                        {
                            processEvent(evt, getCtrl().getFrame());
                        }

                        getCtrl().loop();
                        // send image
                        break;
                    case CaptureEventArgs.CAction.Capture:
                        // stop
                        IsLooping = false;
                        // IsLooping is cleared before the stop signal, so frames still arriving
                        // are ignored by FinalFrame_NewFrame and cannot overwrite the frame being
                        // captured.
                        CameraDevice.SignalToStop();
                        // Document mode runs the cropper with final set to true on the current
                        // frame and hands the view a clone of the result.
                        if (DocCropper != null){                            
                            getCtrl().setFrame((Bitmap)DocCropper.setCurrentImage(getCtrl().getFrame(), true).Clone());
                            }
                        else
                        {
                            // Plain mode crops the guide rectangle. If mirroring fails, the view
                            // keeps its current frame.
                            Bitmap transferImage = getTransferImage();
                            if (transferImage != null)
                            {
                                getCtrl().setFrame(transferImage);
                            }
                        }
                        break;
                    case CaptureEventArgs.CAction.Stop:
                        break;
                }
            };

            // get list of all cameras
            CaptureDevice = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            // Camera names are collected in enumeration order, so the view's selection index maps
            // back into CaptureDevice.
            List<string> cams = new List<string>();
            foreach (FilterInfo ca in CaptureDevice)
            {
                cams.Add(ca.Name);
            }
            view.setCams(cams);
        }


        /* Mirror image horizontally to give proper perspective */
        private Bitmap mirrorImage(Bitmap b)
        {
            // Flips the bitmap in place and returns the same instance. The lock keeps the frame
            // callback and the Capture action from using the shared filter at once.
            try
            {
                lock (MoveMirror)
                {
                    MoveMirror.ApplyInPlace(b);
                }
                return b;
            }
            catch (UnsupportedImageFormatException)
            {
                // Null tells callers the pixel format is not supported by the filter, and both
                // callers then skip the frame.
                return null;
            }
        }

        private void enhanceFrame(Bitmap img)
        {                 
            // Works on a copy, so the bitmap passed in by the device is left untouched and the
            // copy can be handed to the view.
            Bitmap img2 = AForge.Imaging.Image.Clone(img);
            Bitmap rslt=null;
            if (DocCropper != null)
            {
               // When detection succeeds, setCurrentImage returns a new bitmap, so the copy is
               // disposed. When it fails, it returns the copy itself, which must be kept.
               rslt = DocCropper.setCurrentImage(img2, false);
               if (rslt != img2)
               {
                   img2.Dispose();
               }

            } else { 
            // Plain mode mirrors img2 in place, so rslt and img2 are the same bitmap, and the
            // guide drawn on img2 shows up in rslt.
            rslt = mirrorImage(img2);
            if (rslt == null)
            {
                return;
            }
                            
            // Computed once per Start, from the first mirrored frame.
            if (MaskBounds.IsEmpty)
            {
                MaskBounds = calcMaskBounds(img2);
            }
            RectangleF rect = MaskBounds;
            using (Graphics g = Graphics.FromImage(img2))
            {
                g.DrawRectangle(SECT_PEN, rect.X, rect.Y, rect.Width, rect.Height);
            }

        }
            // Frames processed while a capture is underway are not pushed to the view.
            if (IsLooping)
            {
                getCtrl().setFrame(rslt);
            }


        }

        /// <summary>
        /// Largest centred 1.59:1 rectangle with a 10-pixel margin on the limiting side. For
        /// 1024x768 the ratio 1.33 is under 1.59, so w=1004, h=631.45, x=10, y=68. For 1920x1080,
        /// h=1060, w=1685.4, x=117, y=10.
        /// </summary>
        private RectangleF calcMaskBounds(Bitmap img)
        {
            float asp = 1.59f;
            float pad = 10;
            float h, w, x, y;

            if ((float)img.Width / img.Height < asp)
            {
                w = img.Width - 2f * pad;
                h = w / asp;
            }
            else
            {
                h = img.Height - 2f * pad;
                w = h * asp;
            }
            // The subtraction and halving are integer arithmetic, so odd remainders round down, as
            // in (768-631)/2=68.
            x = (img.Width - (int)w) / 2;
            y = (img.Height - (int)h) / 2;

            return new RectangleF(x, y, w, h);
        }

        private Bitmap getTransferImage()
        {

            // Mirrors a clone of the view's current frame, then cuts out the guide rectangle
            // computed for that frame's size.
            Bitmap mirrored = mirrorImage((Bitmap)getCtrl().getFrame().Clone());
            if (mirrored == null) return null;

            float pad = SECT_PEN_SIZE;
            RectangleF maskBounds = calcMaskBounds(mirrored);

            // The output is 2*pad smaller in each dimension and is drawn at -pad, so pad pixels
            // are trimmed on every side. For 1024x768 the mask of 1004x631.45 gives a 1000x627
            // image.
            Bitmap result = new Bitmap((int)(maskBounds.Width - 2 * pad), (int)(maskBounds.Height - 2 * pad));
            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(mirrored,
                    -pad,
                    -pad,
                    maskBounds,
                    GraphicsUnit.Pixel);
            }
            return result;
        }

                
        
        private void FinalFrame_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            // Frames are processed only while the device runs and no capture is underway.
            if (CameraDevice.IsRunning && IsLooping)
            {               
                enhanceFrame(eventArgs.Frame);
            }
        }

        #region Commands
        public void cmd_captureImage(XmlNode cmd, XmlNodeList cmdArgs)
        {
            
        }
        #endregion


        #region Test


        public void runTest(Control parent)
        {
            // Builds and wires a view inside the given parent without the deferred initView call
            // used by postInitialize.
            var vs = new CaptureView();
            vs.Dock = DockStyle.Fill;
            parent.Controls.Add(vs);
            _ctrl = vs;
            initCapture(vs);

        }

        #endregion


        #region Dispose

        public override void dispose(bool full)
        {
            // Stops the device only if Start ever created one.
            if (CameraDevice != null)
            {
                // Stop capture
                CameraDevice.Stop();
            }

            base.dispose(full);
        }
        #endregion
    }


    /// <summary>
    /// Carries a view action to OnCapture. CamIdx defaults to 0 and is read only for Start.
    /// </summary>
    public class CaptureEventArgs : EventArgs
    {
        public enum CAction
        {
            Start,
            Stop,
            Capture,
            Submit,
            DocMode,
            PlainMode
        }

        private CAction _action;
        private int _camIdx;


        public CaptureEventArgs(CAction a)
        {
            _action = a;
        }

        public CAction Action { set { _action = value; } get { return _action; } }
        public int CamIdx { set { _camIdx = value; } get { return _camIdx; } }
    }


    /// <summary>
    /// Finds large light quadrilaterals in a frame, outlining them in preview or warping one into a
    /// flat 400x300 image on capture. The state carried between calls is currentImage, the last
    /// input or result.
    /// </summary>
    class DocCropper
    {

        /********************************/

        private Bitmap currentImage;


        /***************************************/

        // set color ranges to look for
        private ColorFiltering colorFilter =
          new ColorFiltering(new IntRange(0, 50), new IntRange(0, 50), new IntRange(0, 50));
        // create quadrilateral transformation filter
        SobelEdgeDetector sobelDetector = new SobelEdgeDetector();
        SimpleQuadrilateralTransformation transformFilter =
            new SimpleQuadrilateralTransformation();
        ContrastStretch contrastFilter = new ContrastStretch();
        Sharpen sharpenFilter = new Sharpen();
        Pen shapePen = new Pen(Color.Red, 2);
        SimpleShapeChecker shapeChecker = new SimpleShapeChecker();


        /// <summary>
        /// The bitmap is only stored here and processed on the next markDocFrame call.
        /// </summary>
        public DocCropper(Bitmap currentImage)
        {
            this.currentImage = currentImage;

        }

        public DocCropper()
        {
            this.currentImage = null;
        }

        /// <summary>
        /// Returns true and replaces currentImage with a new bitmap on success. On any exception it
        /// returns false and leaves currentImage as the input.
        /// </summary>
        public bool markDocFrame(bool final) { 
            
            if (currentImage != null) { 
            try
            {
                
                // Works on a copy of the input, and every filter below runs on that copy.
                Bitmap img = new Bitmap(currentImage);
                BitmapData bitmapData = img.LockBits(
                                              new Rectangle(0, 0, img.Width, img.Height),
                                              ImageLockMode.ReadWrite,
                                              img.PixelFormat);

                   // Blacks out the pixels inside the range (each channel 0..50), so only the
                   // lighter areas, such as a page on a dark ground, remain as blobs.
                   colorFilter.FillOutsideRange = false;

                    // filter for distinct colors
                    colorFilter.ApplyInPlace(bitmapData);

                    // find objects

                    BlobCounter blobCounter = new BlobCounter();
                    // Ignores blobs smaller than 100x100 pixels, so only page-sized regions are
                    // tested for corners.
                    blobCounter.FilterBlobs = true;
                    blobCounter.MinHeight = 100;
                    blobCounter.MinWidth = 100;
                    blobCounter.ProcessImage(bitmapData);
                    Blob[] blobs = blobCounter.GetObjectsInformation();

                    // unlock image
                    img.UnlockBits(bitmapData);
                    // Keeps the filtered copy, which all warps read from, apart from img, which
                    // final mode replaces with each warp.
                    Bitmap source = img;

                    // check objects' type and highlight distinct quadrilaterals
                    using (Graphics g = Graphics.FromImage(img))
                    {
                      
                        for (int i = 0, n = blobs.Length; i < n; i++)
                        {
                            List<IntPoint> edgePoints = blobCounter.GetBlobsEdgePoints(blobs[i]);
                        List<IntPoint> corners;
                        // use the shape checker to extract the corners
                            
                            if (shapeChecker.IsQuadrilateral(edgePoints, out corners))
                            {
                            // Each quadrilateral found overwrites the previous warp, so the last
                            // one in blob order becomes the result.
                            if (final) {

                                foreach (IntPoint point in corners) {
                                }

                                         // When the first corner is lower than the second, the
                                         // list is rotated by one. For example,
                                         // [(10,200),(12,5),(300,8),(305,210)] becomes
                                         // [(12,5),(300,8),(305,210),(10,200)], which starts at
                                         // the upper corner before it is mapped onto the output.
                                         if (corners[0].Y > corners[1].Y)
                                        {
                                            corners = corners.Skip(1).Concat(corners.Take(1)).ToList();
                                        }


                                        // set source shape
                                       transformFilter.SourceQuadrilateral = corners;
                                        // set destination image size
                                        transformFilter.NewWidth = 400;
                                        // The output size is fixed at 400x300 whatever the
                                        // detected shape's size.
                                        transformFilter.NewHeight = 300;
                                        // apply transformation filter

                                        Bitmap warped = transformFilter.Apply(source);
                                        // Disposes the previous warp, but never source, which
                                        // later warps still read.
                                        if (img != source)
                                        {
                                            img.Dispose();
                                        }
                                        img = warped;
                                        // Contrast stretching and sharpening are applied only to
                                        // the warped output.
                                        contrastFilter.ApplyInPlace(img);


                                        sharpenFilter.ApplyInPlace(img);


                                    }
                            else { 
                                        // draw quadrilateral
                                            g.DrawPolygon(shapePen, ToPointsArray(corners));
                                    }
                                }
                        }
                    }

                    // After a final warp, the filtered copy is no longer needed. In preview mode
                    // img is source, now carrying the red outlines, so it is kept.
                    if (img != source)
                    {
                        source.Dispose();
                    }
                    currentImage = img;
                    return true;
                }
            catch (Exception)
            {
                // failed getting the frame
                }
            
            }

            // Also reached when no image has been set.
            return false;
}

        /// <summary>
        /// Converts AForge IntPoint corners to System.Drawing points so DrawPolygon can use them.
        /// </summary>
        private System.Drawing.Point[] ToPointsArray(List<IntPoint> points)
        {
            System.Drawing.Point[] array = new System.Drawing.Point[points.Count];

            for (int i = 0, n = points.Count; i < n; i++)
            {
                array[i] = new System.Drawing.Point(points[i].X, points[i].Y);
            }

            return array;
        }


        /// <summary>
        /// Stores the caller's bitmap and runs detection. The result is either a new bitmap or the
        /// caller's own bitmap when detection throws, which callers tell apart by reference.
        /// </summary>
        public Bitmap setCurrentImage(Bitmap currentImage, bool final)
        {


           this.currentImage = currentImage;

           markDocFrame(final);

            return this.getCurrentImage();

        }

        public Bitmap getCurrentImage()
        {
            return this.currentImage;
        }



    }


}
