/*
 * Watches every mouse move in the application and reports when the pointer enters or leaves a
 * given control, with its child controls counted as part of it. The constructor registers the
 * filter. Each WM_MOUSEMOVE aimed at a window other than the last one re-tests containment, and
 * the callback runs only when the inside/outside state flips. Messages always pass on.
 */
using System;
using System.Windows.Forms;

namespace AlnoLio
{
   public class BWHoverFilter : IMessageFilter
   {
      public delegate void FilterCallback(bool enter);
      public const int WM_MOUSEMOVE = 0x0200;
      public const int WM_MOUSEHOVER = 0x02A1;
      public const int WM_MOUSELEAVE = 0x02A3;

      private Control _ctrl;
      private FilterCallback _cb;
      private IntPtr _curHandle;
      private bool _isSelfOrChildMsg;

      public BWHoverFilter(Control ctrl, FilterCallback cb)
      {
         _ctrl = ctrl;
         _cb = cb;
         Application.AddMessageFilter(this);
      }

      public void dispose()
      {
         Application.RemoveMessageFilter(this);

         _ctrl = null;
      }

      public bool PreFilterMessage(ref Message msg)
      {
         return filterMessage(msg);
      }

      /// <summary>
      /// Walks from the window's WinForms control up its Parent chain. A handle that maps to no
      /// WinForms control gives null and counts as outside.
      /// </summary>
      private bool isSelfOrChildMsg(Message msg)
      {
         Control cc;

         for (cc = Control.FromHandle(msg.HWnd); cc != null; cc = cc.Parent)
         {
            if (_ctrl == cc)
               return true;
         }
         return false;
      }

      public bool filterMessage(Message msg)
      {
         if (msg.Msg != WM_MOUSEMOVE)
            return false;

         // Moves within the same window are skipped, so containment is re-tested once per window
         // change.
         if (msg.HWnd != _curHandle)
         {
            _curHandle = msg.HWnd;
            if (isSelfOrChildMsg(msg))
            {
               if (!this._isSelfOrChildMsg)
                  _cb(true);
               this._isSelfOrChildMsg = true;
            }
            else
            {
               if (this._isSelfOrChildMsg)
                  _cb(false);
               this._isSelfOrChildMsg = false;
            }
         }
         return false;
      }
   }
}
