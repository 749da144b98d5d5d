/*
 * Records timestamps at check-points and reports the milliseconds between consecutive ones as a
 * single line. BWTimer probes once on construction, each probe appends DateTime.Now, and flush
 * probes again before formatting; BWDummyTimer overrides every operation with a no-op.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AlnoLio {

internal class BWDummyTimer: BWTimer {
  /// <summary>
  /// Shared instance with an empty label; the base constructor's probe() call dispatches to the
  /// no-op override, so it records nothing.
  /// </summary>
  public static BWDummyTimer Default = new BWDummyTimer( String.Empty );
  ///////////////////////////////////////////////////////////////
  // constructor
  ///////////////////////////////////////////////////////////////
  public BWDummyTimer( string label ): base ( label ) { }

  ///////////////////////////////////////////////////////////////
  // methods
  ///////////////////////////////////////////////////////////////
  override public void probe() { }
  override public string flush() { return String.Empty; }
  override public void reset() { }
  override public void sysOut() { }
}

/* BWTimer
 * This is to log the time spent between 2 check-points.
 */
public class BWTimer {
  public static BWTimer getInstance( string label ) { return new BWTimer( label ); }

  private List< DateTime > tdList = new List< DateTime >();
  private String label;

  ///////////////////////////////////////////////////////////////
  // constructor
  ///////////////////////////////////////////////////////////////
  public BWTimer( String label ) {
    this.label = label;
    probe();
  }

  ///////////////////////////////////////////////////////////////
  // methods
  ///////////////////////////////////////////////////////////////
  virtual public void probe() {
    tdList.Add( DateTime.Now );
  }
  static public long getTimeSpan( DateTime t1, DateTime t2 ) {
    TimeSpan ts = ( t2 - t1 );
    // The cast drops the fractional part, so 12.9 ms reports as 12.
    return (long) ts.TotalMilliseconds;
  }
  virtual public string flush() {
    probe();
    StringBuilder sb = new StringBuilder( label );
    sb.Append(": (");
    // Probes at 0, 120 and 450 ms give "label: (120/330/)ms", with a slash after each span.
    for( int i = 0; i < tdList.Count - 1; i++ ) {
      long ls = getTimeSpan( tdList[i], tdList[i + 1] );
      sb.Append( ls ).Append( '/' );
    }
    sb.Append( ")ms" );
    return sb.ToString();
  }
  virtual public void reset() {
    // Also drops the constructor's probe; a flush right after reset has a single entry and yields
    // "label: ()ms".
    tdList.Clear();
  }
  virtual public void sysOut() {
    Console.WriteLine( flush() );
  }
}



} //EOF AlnoLio namespace
