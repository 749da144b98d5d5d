/*
 * Reports inactivity: once started, a timer fires after a quiet period, tells the controller's UI
 * to go inactive and stops itself, while each userActivity call pushes the deadline back.
 */
using System.Threading;

namespace AlnoLio
{
    public class BWActivityWatchdog
    {
        private static BWActivityWatchdog _default;

        public static BWActivityWatchdog Default
        {
            get
            {
                if (_default == null)
                    _default = new BWActivityWatchdog();
                return _default;
            }
        }

        /// <summary>
        /// Delay in milliseconds; 300000 is five minutes until start supplies a timeout in seconds.
        /// </summary>
        private int _delay = 300000;
        private int _actions = 0;
        private Timer _timer;

        public BWActivityWatchdog()
        {
        }

        public void userActivity()
        {
            // Does nothing before start or after the timer has fired, since both leave _timer
            // null.
            if (_timer != null)
                _timer.Change(_delay, _delay);
        }

        public void start(BWController c, int timeout)
        {
            if (timeout > 0)
                _delay = 1000*timeout;
            if (_timer == null)
            {
                // The callback runs on a thread-pool thread and disposes the timer, so start must
                // be called again to watch for the next idle period.
                _timer = new Timer(state =>
                {
                    BWLog.dbg(System.DateTime.Now.ToShortTimeString() + " lazy state");
                    c.UIController.setInactive();
                    stop();
                    _actions = 0;
                });
                _timer.Change(_delay, _delay);
            }
        }

        public void stop()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        public int Actions
        {
            get { return _actions; }
            set { _actions= value;}
        }
    }
}
