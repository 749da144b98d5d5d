/*
 * Stands in for whichever session is current. The event processor, dispatcher and command queue
 * are taken from the controller's current session on every access, and the proxy's own base
 * objects serve only while no session is current.
 */
namespace AlnoLio
{
    public class BWProxySession : BWSession
    {
        public BWProxySession(BWController ctrl)
            : base(ctrl, string.Empty, string.Empty, string.Empty, 0, null, -1)
        {

        }
        /// <summary>
        /// Re-read on each use, so switching the current session redirects later calls without
        /// rebuilding the proxy.
        /// </summary>
        BWSession Target
        {
            get
            {
                return _controller.CurrentSession;
            }
        }

        public override BWEventProcessor EventProcessor
        {
            get
            {
                if (Target != null)
                    return Target.EventProcessor;
                else
                    return base.EventProcessor;
            }
        }

        public override BWXmlDataDispatcher Dispatcher
        {
            get
            {
                if (Target != null)
                    return Target.Dispatcher;
                else
                    return base.Dispatcher;
            }
            
        }
        public override BWCmdQueue CmdQueue
        {
            get
            {
                if (Target != null)
                    return Target.CmdQueue;
                else
                    return base.CmdQueue;
            }
        }
    }
}
