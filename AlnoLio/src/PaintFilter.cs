/*
 * Registers paint, erase-background, non-client paint and sync-paint messages with the base filter
 * under the name PAINT, passing no callback.
 */
namespace AlnoLio
{
   using System.Windows.Forms;
   using AlnoLio;

   public class PaintFilter : FilterBase
   {
      private static int[] msgs = new int[]
        {
            (int)NativeMethods.WindowMessages.WM_PAINT,
            (int)NativeMethods.WindowMessages.WM_ERASEBKGND,
            (int)NativeMethods.WindowMessages.WM_NCPAINT,
            (int)NativeMethods.WindowMessages.WM_SYNCPAINT
         };
      public static PaintFilter Instance = new PaintFilter();

      public PaintFilter() : base("PAINT", null, msgs)
      {
      }
   }
}
