/*
 * Registers key-down, key-up and character messages with the base filter under the name KEY, with
 * a callback that always returns true.
 */
namespace AlnoLio
{
   using System.Windows.Forms;

   public class KeyFilter : FilterBase
   {
      private static FilterCallback cb = new FilterCallback(doFilter);

      private static int[] msgs = new int[]
        {
            (int)NativeMethods.WindowMessages.WM_KEYDOWN,
            (int)NativeMethods.WindowMessages.WM_KEYUP,
            (int)NativeMethods.WindowMessages.WM_CHAR
      };

      public static bool doFilter(ref Message m)
      {
         return true;
      }

      /// <summary>
      /// Declared after cb and msgs, so both are already set here.
      /// </summary>
      public static KeyFilter Instance = new KeyFilter();

      public KeyFilter() : base("KEY", cb, msgs)
      {
      }
   }
}
