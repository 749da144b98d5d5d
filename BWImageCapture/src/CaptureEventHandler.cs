/*
 * Declares an event handler taking a sender and CaptureEventArgs.
 */
namespace BWImageCapture
{
    public delegate void CaptureEventHandler(object sender, CaptureEventArgs e);
}
