/*
 * Registers mouse moves and left, right and middle button down, up and double-click messages with
 * the base filter under the name MOUSE, with a callback that always returns true.
 */
namespace AlnoLio
{
   using System.Windows.Forms;

   public class MouseFilter : FilterBase
   {

      private static FilterCallback cb = new FilterCallback(doFilter);

      private static int[] msgs = new int[]
        {
            (int)NativeMethods.WindowMessages.WM_MOUSEMOVE ,
            (int)NativeMethods.WindowMessages.WM_LBUTTONDOWN, 
            (int)NativeMethods.WindowMessages.WM_LBUTTONUP, 
            (int)NativeMethods.WindowMessages.WM_LBUTTONDBLCLK, 
            (int)NativeMethods.WindowMessages.WM_RBUTTONDOWN, 
            (int)NativeMethods.WindowMessages.WM_RBUTTONUP, 
            (int)NativeMethods.WindowMessages.WM_RBUTTONDBLCLK, 
            (int)NativeMethods.WindowMessages.WM_MBUTTONDOWN, 
            (int)NativeMethods.WindowMessages.WM_MBUTTONUP, 
            (int)NativeMethods.WindowMessages.WM_MBUTTONDBLCLK
        };

      public static bool doFilter(ref Message m)
      {
         return true;
      }

      /// <summary>
      /// Static initialisers run in textual order, so cb and msgs are already set when this
      /// instance's constructor hands them to the base.
      /// </summary>
      public static MouseFilter Instance = new MouseFilter();

      public MouseFilter() : base("MOUSE", cb, msgs)
      {
      }
   }
}
