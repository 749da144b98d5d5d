/*
 * Runs one background thread that drains a synchronized queue of BWCmdEntry objects and has each
 * one processed by its session. Duplicates are merged or dropped on the way in according to each
 * entry's EntryMode. add enqueues under the queue's lock and signals a ManualResetEvent, and the
 * worker waits on that event whenever the queue is empty. With the bundlerequest setting on, all
 * waiting entries are taken at once and handed to the first entry's session as one bundle. stop
 * sets the quit flag, empties the queue and wakes the worker so its loop ends.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace AlnoLio
{
    /// <summary>
    /// BWCmdQueue contains all RAP requests
    /// </summary>
    public class BWCmdQueue
    {
        // queue storage
        private Queue queue;
        private Queue sync_queue;

        // synchronisation
        private ManualResetEvent waitForCmd;
        private Thread thread;
        private bool _quit = false;
        private bool _hip = true;   // HandleInProgress
        
        public static bool post(BWSession s, BWCmdEntry cmd)
        {
            return post(s, cmd, cmd._timeout);
        }

        public static bool post(BWSession s, BWCmdEntry cmd, int t)
        {
            return post(s, cmd, t, false);
        }

        public static bool post(BWSession s, BWCmdEntry cmd, bool blocking)
        {
            return post(s, cmd, -1, blocking);
        }
        
        public static bool post(BWSession s, BWCmdEntry cmd, int t, bool blocking)
        {
            if(s != null && cmd != null)
            {
                // Every call overwrites the entry's timeout, session and blocking flag. The
                // two-argument form keeps the timeout already on the entry, and the bool form sets
                // it to -1.
                cmd._timeout = t;
                cmd._session = s;
                cmd._blocking = blocking;

                return cmd.post();
            }
            return false;
        }

        #region Properties
        public bool IsResponsive { get{ return !this._quit; } }
        public bool HandleInProgress 
        {
            get {return _hip;} 
            set {_hip = value;}
        }
        #endregion

        public BWCmdQueue()
        {
            this.queue = new Queue();
            this.sync_queue = Queue.Synchronized(this.queue);
            this.waitForCmd = new ManualResetEvent(false);

            start(ThreadPriority.Normal);
        }

        public bool start(ThreadPriority p)
        {
            // A live worker is never replaced, and the method returns false.
            if(thread != null && thread.IsAlive) return false;
            ThreadStart threadStart = new ThreadStart(this.process);
            this.thread = new Thread(threadStart);
            this.thread.IsBackground = true;
            this.thread.Priority = p;
            this.thread.SetApartmentState(ApartmentState.STA);
            this.thread.Start();

            return true;
        }

        public bool stop()
        {                   
            if(thread == null || !thread.IsAlive || _quit) return false;
            try
            {
                _quit = true;

                // The queue is emptied under its lock. Set then wakes a worker blocked in WaitOne,
                // so it sees _quit and leaves the loop.
                lock(this.sync_queue.SyncRoot)
                {   
                    this.sync_queue.Clear();                            
                }
                this.waitForCmd.Set();   
                return true;
            }
            catch(Exception){return false;}
        }

        private bool enqueue(BWCmdEntry cmd)
        {
            if(cmd._mode == BWCmdEntry.EntryMode.consolidated)
            {
                // A waiting, not-in-progress entry that equals the new one takes the new
                // arguments, and the new entry is not queued. Only the latest arguments are sent.
                foreach(object o in sync_queue)
                {
                    BWCmdEntry c = o as BWCmdEntry;
                    if(!c._inProgress) 
                    {
                        if(c.equals(cmd)) 
                        {
                            c._args = cmd._args;
                            return false;
                        }
                    }
                }
            }
            else if(cmd._mode == BWCmdEntry.EntryMode.unique)
            {
                // Unique entries are compared against every queued entry, in progress or not.
                foreach(object o in sync_queue)
                {
                    BWCmdEntry c = o as BWCmdEntry;
                    if(c.equals(cmd)) return false;
                }
            }

            this.sync_queue.Enqueue(cmd);
            return true;
        }
        
        public BWCmdEntry @add(BWCmdEntry cmd)
        {
            // After stop the entry is returned without being queued. The return value is always
            // cmd, whether it was queued, merged or dropped.
            if(_quit) return cmd;
            lock(this.sync_queue.SyncRoot)
            {
                if(enqueue(cmd)) 
                {
                    // Setting the event inside the lock pairs with the worker's Reset under the
                    // same lock, so a command added just after the worker found the queue empty
                    // still wakes it.
                    this.waitForCmd.Set();  //notify worker
                }
            }
            return cmd;
        }

        /// <summary>
        /// Thread worker function
        /// </summary>
        private void process()
        {
            try
            {
                // The setting is read once when the thread starts and defaults to true.
                bool canBundleReq = BWSubsys.Default.getValue<Boolean>(true, "system", "bundlerequest");
                List<BWCmdEntry> cmdbundle = canBundleReq ? new List<BWCmdEntry>() : null;
                while(!_quit)
                {
                    BWCmdEntry cmd = null;
                    lock(this.sync_queue.SyncRoot)
                    {
                        if(sync_queue.Count > 0)    
                        {
                            cmd = (BWCmdEntry)sync_queue.Dequeue();
                            // Entries of the AUTO_CLIENT_SID session are always processed alone,
                            // even when others are waiting.
                            if(cmd._session.SessionID == BWConst.AUTO_CLIENT_SID)
                            {
                                // prevent spurious client requests to be bundled
                            }
                            else if(canBundleReq && sync_queue.Count > 0)
                            {
                                // Example: with A, B and C queued, all three leave as one bundle,
                                // and cmd is cleared so the bundle branch runs. A single waiting
                                // entry is processed on its own.
                                cmdbundle.Add(cmd);
                                while(sync_queue.Count > 0) cmdbundle.Add((BWCmdEntry)sync_queue.Dequeue());
                                cmd = null;
                            }
                        }
                    } 
                    if(cmd != null)
                    {
                        // The delay is in milliseconds and is spent outside the lock, so callers
                        // can keep adding.
                        if(cmd._delay > 0) Thread.Sleep(cmd._delay);
                        try 
                        {
                            while(!cmd.process());  //loop indefinitely on sync client req ~ wait for change 
                        }
                        catch(Exception x){BWLog.error("Command execution failed", x);}
                    } 
                    else if(cmdbundle != null && cmdbundle.Count > 0)
                    {
                        BWSession s = cmdbundle[0]._session;
                        if(s != null)       
                        {
                            try
                            {
                                while(!s.processCmdBundle(cmdbundle)); //loop indefinitely on sync client req ~ wait for change 
                            }
                            catch(Exception x){BWLog.error("CommandBundle execution failed", x);}
                        }
                        // The bundle is cleared even when the first entry has no session, which
                        // drops all of its entries.
                        cmdbundle.Clear();
                    }
                
                    bool empty;
                    lock(this.sync_queue.SyncRoot)
                    {
                        // Checking and resetting in one locked step keeps a concurrent add from
                        // being lost. If entries remain, the loop goes round again without
                        // waiting.
                        empty = sync_queue.Count == 0;
                        if(empty) this.waitForCmd.Reset();
                    }
                    if(empty)
		            {
                        this.waitForCmd.WaitOne();  //wait for at least one command
		            }
                }

                BWLog.dbg("exit command queue");   
            }
            catch(Exception x){BWLog.fatalError("exit command queue", x);}
        }
    }
}
