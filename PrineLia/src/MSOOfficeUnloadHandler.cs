using System.Threading;

namespace PrineLia
{
    /// <summary>
    /// The MSO hook via FileStream access, i.e. checking incoming OnBeforeUnload. 
    /// 
    /// Microsoft Word has no document events,thus we need this to have a OnUnload
    /// and OnClose. This hook is not MSO but was made for it.
    /// </summary>
    public class MSOOfficeUnloadHandler
    {
        /// <summary>
        /// Supplies the watched path and receives the final unload event; the constructor
        /// dereferences it at once, so it must not be null.
        /// </summary>
        private NordeLor.DocEventListener _del;

        /// <summary>
        /// Passed unchanged into the OnUnload event so the listener can tell which document was
        /// released.
        /// </summary>
        private NordeLor.DocumentInfo _docInfo;

        /// <summary>
        /// Set if within checking handler.
        /// </summary>
        public bool Checking = false;


        /// <summary>
        /// Pass two arguments.
        /// </summary>
        /// <param name="del">Listener.</param>
        /// <param name="docInfo">Preset document information.</param>
        public MSOOfficeUnloadHandler(
            NordeLor.DocEventListener del, NordeLor.DocumentInfo docInfo)
        {
            _del = del;
            _docInfo = docInfo;
            NordeLor.Office.Log("UnloadHandler FilePath: " + del.GetPath());
        }

        /// <summary>
        /// Start checking OnUnload.
        /// </summary>
        public void StartChecking()
        {
            // Set before the thread starts and never cleared in this class.
            Checking = true;
            Thread t = new Thread(() => Handle_WaitForAfterUnload());
            // As a background thread, the wait loop does not keep the process alive at shutdown if
            // the document is never released.
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Experimental Lock test.
        /// </summary>
        /// <param name="filePath">Path to file with lock.</param>
        /// <returns>True or false.</returns>
        public static bool CheckFileLock (string filePath)
        {
            // An exclusive read-write open with FileShare.None succeeds only when no other handle,
            // such as Word's, is open on the file.
            try
            {
                // The handle is closed at once, so a successful probe holds no lock of its own.
                System.IO.File.Open(filePath, System.IO.FileMode.Open,
                    System.IO.FileAccess.ReadWrite, System.IO.FileShare.None).Close();
            }
            catch (System.IO.IOException)
            {
                /* The file is unavailable because it is:
                 * still being written to
                 * or being processed by another thread
                 * or does not exist (has already
                 * been processed). 
                 */
                return true;
            }
            catch (System.UnauthorizedAccessException)
            {
                // A read-only file cannot be opened for writing, so probe it with read access.
                try
                {
                    System.IO.File.Open(filePath, System.IO.FileMode.Open,
                        System.IO.FileAccess.Read, System.IO.FileShare.None).Close();
                }
                catch (System.IO.IOException)
                {
                    return true;
                }
                catch (System.UnauthorizedAccessException)
                {
                    return true;
                }
            }
            // Only a file that opened exclusively counts as released. A missing file also reads as
            // locked, because FileNotFoundException derives from IOException.
            return false;
        }


        /// <summary>
        /// Reports OnUnload only after the file lock is released and the listener is no longer
        /// busy, in that order.
        /// </summary>
        private void Handle_WaitForAfterUnload()
        {
            // Polls every 50 ms with no timeout, so this thread waits for as long as the file
            // stays locked or missing.
            while (CheckFileLock(_del.GetPath()))
            {
                Thread.Sleep(50);
            }
            // Delay
            while (_del.IsBusy())
            {
                // Waits for the listener's current work to finish so Disposed is not delivered
                // while it is busy.
                Thread.Sleep(10);
            }
            // Raised at most once per StartChecking call, on this worker thread rather than the
            // caller's.
            _del.Disposed(new NordeLor.DocEvent(_docInfo, "OnUnload"));
        }


    }
}
