/*
 * Intercepts Tab key-down messages before they reach controls and moves focus to the target chosen
 * by BWSysUtils.getNextTab. The message is consumed only when such a target is found.
 */
using System;
using System.Windows.Forms;

namespace AlnoLio
{
  public class BWTabKeyCatcher : IMessageFilter
  {
    public const int WM_KEYDOWN = 0x100;
    public Boolean PreFilterMessage(ref Message m)
    {
      if (m.Msg == WM_KEYDOWN)
      {
        //Handle TAB Keycode:
        if ((int)m.WParam == (int)Keys.Tab)
        {
          Control ctl = Control.FromHandle(m.HWnd);
          Control dest = null;
          if (BWSysUtils.getNextTab(ctl, ref dest))
          {
            dest.Focus();
            return true;
          }
        }
      }
      return false;
    }
  }
}
