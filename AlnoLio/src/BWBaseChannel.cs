/*
 * Abstract base for channels that deliver server data to listeners. connect stores the URI,
 * session and compression mode, then waits the configured poll delay before running the subclass's
 * handleConnection. Subclasses report through notifyDataAvailable, notifyClosed and
 * notifyResponsive, which raise the three events. A notification is dropped when no handler is
 * attached, so setCallbacks has to run before connect, as the factory does. notifyDataAvailable
 * decodes the payload with the stored compression mode before passing it on.
 */
using System;
using System.Windows.Forms;

namespace AlnoLio
{
    public abstract class BWBaseChannel : IBWChannel
    {
        protected Uri _uri;
        protected BWCompression.Mode _cprMode;
        protected BWSession _ses;
        protected abstract void handleConnection();
        public abstract void cancel();
        public abstract bool useCmdCycles();
        public abstract BWChannelType getType();
        public abstract BWCmdUnit getCurrentUnit();
        public abstract void pushRequest(BWCmdEntry ce);
        public abstract bool hasPendingRequests();

        public event BWChannelResponsiveCallback OnResponsive;

    public event BWChannelDataSetReadyCallback OnDataSetReady;
    /// <summary>
    /// Besides the decoded text, decode gives back tm through its out parameter; listeners receive
    /// tm together with the caller's responseTime.
    /// </summary>
    protected void notifyDataAvailable(object data, int responseTime)
    {
      int tm;
      string sdata  = BWSession.decode(data, _cprMode, out tm);
      
      if (OnDataSetReady != null)
        OnDataSetReady( sdata, tm, responseTime);
    }

    public event BWChannelClosedCallback OnChannelClosed;
    protected void notifyClosed(int reason)
    {
      if (OnChannelClosed != null)
        OnChannelClosed(reason);
    }

    protected void notifyResponsive()
    {
      if (OnResponsive != null)
                OnResponsive();
    }

    public void setCallbacks(BWChannelResponsiveCallback crb, BWChannelDataSetReadyCallback cb, BWChannelClosedCallback ccc)
    {
      if (crb != null)
        OnResponsive += crb;

      if (cb != null)
        OnDataSetReady += cb;

      if (ccc != null)
        OnChannelClosed += ccc;
    }

    public virtual void connect(Uri u, BWSession s, BWCompression.Mode cp)
    {
      _uri      = u;
      _cprMode  = cp;
      _ses      = s;

      
      // connect returns at once. handleConnection runs later as a continuation of the delay task,
      // typically on a thread-pool thread rather than the caller's thread.
      int delay = BWConfig.Com.getValue(3000, "xmlrpc", "polldelay");
      //
      //  Set default poll interval to 3000ms
      //
      System.Threading.Tasks.Task.Delay(delay).ContinueWith(t => {  handleConnection();  } ); 

    }

    }
}
