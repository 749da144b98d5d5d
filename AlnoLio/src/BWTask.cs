/*
 * Runs a callback on a new background STA thread, or inline on the caller, then hands its return
 * value to a ready-callback. The process overloads resolve a priority and pack both callbacks, a
 * target and a description into a BWTaskContext, which threadFunc unpacks on the worker. When the
 * target is a Control, or a BWElement whose _ctrl is one, the ready-callback is marshalled onto
 * that control's UI thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace AlnoLio {
internal class BWTaskContext {
  public BWTaskCallback TaskCB;
  public BWTaskReadyCallback TaskReadyCB;
  public Object Target; 
  public string Description; 
  public BWTaskContext( BWTaskCallback cb, BWTaskReadyCallback rcb, Object target, string descr ) { 
    TaskCB = cb; TaskReadyCB = rcb; Target = target; Description = descr;
  }
} // EOF BWTaskContext

public class BWTask {
  public const string TT_NAME = "TBWTask";
  /// <summary>
  /// Maps a 0–10 scale onto thread priorities in bands of two: 9 or 10 give Highest, 7–8
  /// AboveNormal, 5–6 Normal, 3–4 BelowNormal, anything lower Lowest.
  /// </summary>
  public static ThreadPriority mapPriority( int p ) {
    if      (p > 8) return ThreadPriority.Highest;
    else if (p > 6) return ThreadPriority.AboveNormal;
    else if (p > 4) return ThreadPriority.Normal;
    else if (p > 2) return ThreadPriority.BelowNormal;
    else            return ThreadPriority.Lowest;
  }

  public static bool needsInvoke() {
    return true;
  }

  public static Thread process( BWTaskCallback tcb, BWTaskReadyCallback trcb, Object target, string description ) {
    return process( ThreadPriority.BelowNormal, tcb, trcb, target, description );
  }

  public static Thread process( int p, BWTaskCallback tcb, BWTaskReadyCallback trcb, Object target, string description ) {
    // Above 10 no thread is made: the task and its ready-callback run synchronously on the caller
    // and null is returned.
    if (p > 10) {
      threadFunc( new BWTaskContext(tcb, trcb, target, description) );
      return null;
    } else
      return process( mapPriority(p), tcb, trcb, target, description );
  }

  public static Thread process( ThreadPriority p, BWTaskCallback tcb, BWTaskReadyCallback trcb, Object target, string description ) {
    BWTaskContext ctx = new BWTaskContext( tcb, trcb, target, description );
    // needsInvoke returns true, so this overload starts a thread on every call.
    if (needsInvoke()) {
      ParameterizedThreadStart ts = new ParameterizedThreadStart( threadFunc );
      Thread task = new Thread(ts);
      task.IsBackground = true;
      // The apartment state has to be set before Start, which throws otherwise.
      task.SetApartmentState(ApartmentState.STA);
      task.Name = TT_NAME;
      task.Priority = p;
      task.Start( ctx );
      return task;
    } else {
      threadFunc( ctx );
      return null;
    }
  }

  private static void threadFunc( object o ) {
    Object func_ret = null;
    BWTaskContext ctx = o as BWTaskContext;
    try {
      func_ret = ctx.TaskCB.DynamicInvoke();
      if (ctx.TaskReadyCB != null) {
        if (ctx.Target != null) {
          Control c = null;
          if      (ctx.Target is BWElement)         c = (ctx.Target as BWElement)._ctrl;
          else if (ctx.Target is System.Windows.Forms.Control)  c = ctx.Target as Control;
          // Control.Invoke blocks this worker until the ready-callback finishes on the UI thread;
          // a disposed control, or one that needs no marshalling, gets the callback run directly
          // below on the current thread.
          if (c != null && !c.Disposing && !c.IsDisposed && c.InvokeRequired) {
            c.Invoke( ctx.TaskReadyCB, func_ret);
            return;
          }
        }
        ctx.TaskReadyCB.DynamicInvoke( func_ret );
      }
     } catch( Exception ex ) {
       // Failures in either callback are logged with the task description and not rethrown.
       BWLog.error("Failed task: "+ctx.Description, ex );
     }
  }

} // EOF BWTask

} //EOF
