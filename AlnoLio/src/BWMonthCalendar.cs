/*
 * Wraps a MonthCalendar as an XML-configured control. Scroll change and date are kept in fields,
 * with -1 and DateTime.MinValue meaning unset, and pushed to the control by preInitialize, or
 * directly by the setters once the control exists. Date-change and selection events feed the
 * generic event pipeline, which receives the selected range as @date, @start and @end. Two
 * commands reset the range and the scroll step at run time.
 */
namespace AlnoLio
{
   using System;
   using System.Windows.Forms;
   using System.Xml.Serialization;
   using System.ComponentModel;
   using System.Collections;
   using System.Xml;

   public class BWMonthCalendar : BWCtrl
   {
        internal enum EventsSpec
        {
            none,
            validate,
            datechanged,
            dateselected
        }

      private int _scrollChange = -1;
      private DateTime _date = DateTime.MinValue;

      [XmlAttribute("scrollchange", DataType = "int")]
      public int ScrollChange {
         get {
            return _scrollChange;
         }
         set {
            _scrollChange = value;
            if (_ctrl != null)
               getCtrl().ScrollChange = _scrollChange;
         }
      }

      [XmlAttribute("date")]
      public string Date
      {
         get
         {
            return _date.ToString();
         }

         // Text that DateTime.Parse cannot read is swallowed, leaving the stored date and the
         // control unchanged.
         set
         {
            try
            {
               _date = DateTime.Parse(value);
               if (_ctrl != null)
                  getCtrl().SetDate(_date);
            }
            catch (System.Exception)
            {

            }
         }
      }

      public BWMonthCalendarCtrl getCtrl()
      {
         return _ctrl as BWMonthCalendarCtrl;
      }

      public override Type getCtrlType(ClientMode mode)
      {
         return typeof(BWMonthCalendarCtrl);
      }

      /// <summary>
      /// Runs after the base has set up the control and applies only the values that were set.
      /// </summary>
      public override void preInitialize(CreateContext ctx, Control cc)
      {
         base.preInitialize(ctx, cc);

         if (_scrollChange > -1)
            getCtrl().ScrollChange = _scrollChange;
         if (_date != DateTime.MinValue)
            getCtrl().SetDate(_date);
      }

      public override void initEvents()
      {
         base.initEvents();

         supportedEvents.Add(new BWEvent(BWMonthCalendar.EventsSpec.datechanged, "DateChanged"));
         supportedEvents.Add(new BWEvent(BWMonthCalendar.EventsSpec.dateselected, "DateSelected"));
      }

        /// <summary>
        /// For the two calendar events the base result is discarded and the result of the handler
        /// hookup is returned. dateselected also fires when Return is released over the calendar,
        /// with no event arguments, so getEventParams then reads the current selection. Other names
        /// return the base result unchanged.
        /// </summary>
        public override bool initEvent(BWEvent evt)
        {
            bool retVal = base.initEvent(evt);

            switch (BWSysUtils.parseEnum<EventsSpec>(evt.Name))
            {
                case EventsSpec.datechanged:
                    return evt.addHandler(this, evt._sysName,
                        (DateRangeEventHandler)((object o, DateRangeEventArgs e) =>
                        {
                            processEvent(evt, e);
                        }));

                case EventsSpec.dateselected:
                   evt.addHandler(this, evt._sysName,
                        (DateRangeEventHandler)((object o, DateRangeEventArgs e) =>
                        {
                            processEvent(evt, e);
                        }));

                    return evt.addHandler(this, "KeyUp",
                        (KeyEventHandler)((object o, KeyEventArgs e) =>
                        {
                            if (e.KeyCode == Keys.Return)
                            {
                                processEvent(evt, null);
                            }
                        }));

            }   
            return retVal;
        }

      public override ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, object arg, ArrayList args)
      {
         // @date and @start both take the range start. Return-key firings carry no range and fall
         // back to the control's selection.
         if (arg is DateRangeEventArgs)
         {
            DateRangeEventArgs drea = arg as DateRangeEventArgs;
            resolveEventParam(args, "@date", drea.Start);
            resolveEventParam(args, "@start", drea.Start);
            resolveEventParam(args, "@end", drea.End);
         }
         else
         {
            resolveEventParam(args, "@date", getCtrl().SelectionStart);
            resolveEventParam(args, "@start", getCtrl().SelectionStart);
            resolveEventParam(args, "@end", getCtrl().SelectionEnd);
         }
         return base.getEventParams(ctrl, evt, arg, args);
      }

      /// <summary>
      /// Each child node is optional and parsed with DateTime.Parse, which throws on bad text. The
      /// bounds come first, so a date or selection inside the new range is not rejected by the old
      /// one.
      /// </summary>
      public void cmd_setDate(XmlNode cmd, XmlNodeList cmdParams)
      {
         XmlNode n = XMLUtils.selectNode(cmd, "mindate");
         if (n != null)
            getCtrl().MinDate = DateTime.Parse(n.InnerText.Trim());

         n = XMLUtils.selectNode(cmd, "maxdate");
         if (n != null)
            getCtrl().MaxDate = DateTime.Parse(n.InnerText.Trim());

         n = XMLUtils.selectNode(cmd, "date");
         if (n != null)
            getCtrl().SetDate(DateTime.Parse(n.InnerText.Trim()));

         n = XMLUtils.selectNode(cmd, "start");
         if (n != null)
            getCtrl().SelectionStart = DateTime.Parse(n.InnerText.Trim());

         n = XMLUtils.selectNode(cmd, "end");
         if (n != null)
            getCtrl().SelectionEnd = DateTime.Parse(n.InnerText.Trim());
      }

      public void cmd_setScrollChange(XmlNode cmd, XmlNodeList cmdParams)
      {
         XmlNode n = XMLUtils.selectNode(cmd, "scrollchange");
         getCtrl().ScrollChange = XMLUtils.getNumValue(n, 1);
      }
   }
      
   [Designer("AlnoLio.Design.BWCtrlDesigner, AlnoLio.Design")]
   public class BWMonthCalendarCtrl : MonthCalendar
   {
      /// <summary>
      /// Used when no size is given, in place of MonthCalendar's own default.
      /// </summary>
      private static System.Drawing.Size DEF_SIZE = new System.Drawing.Size(200, 200);
      protected override System.Drawing.Size DefaultSize
      {
         get
         {
            return DEF_SIZE;
         }
      }
   }
}
