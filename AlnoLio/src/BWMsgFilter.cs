/*
 * Swallows, before dispatch, every message whose id lies in an inclusive range and whose target
 * window is a given control or one of its descendants. Returning true from PreFilterMessage keeps
 * the message from being dispatched.
 */
using System.Windows.Forms;

namespace AlnoLio
{
   public class BWMsgFilter : IMessageFilter
   {
      protected System.Windows.Forms.Control _ctrl;

      private int _first;
      private int _last;

      public BWMsgFilter(System.Windows.Forms.Control ctrl, int first, int last)
      {
         _ctrl = ctrl;
         _first = first;
         _last = last;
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

      public virtual bool filterMessage(Message msg)
      {
         // With first and last both 0x0200, only mouse moves reach the parent-chain test.
         if (msg.Msg < _first || msg.Msg > _last)
            return false;

         Control cc;

         for (cc = Control.FromHandle(msg.HWnd); cc != null; cc = cc.Parent)
         {
            if (_ctrl == cc)
            {
               return true;
            }
         }
         return false;
      }
   }
}
