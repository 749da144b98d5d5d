/*
 * Maps an XML "splitcontainer" element onto a WinForms SplitContainer and puts the first two
 * deserialized compound panes into Panel1 and Panel2. createControl builds the control and then
 * createChildren, which hooks paint and panel-resize handlers and creates the panes. preInitialize
 * applies orientation, the fixed panel and the splitter distance, and adds a BWSplitController
 * when the split is vertical and has a slide element. Panel resizes lay out each pane's elements
 * again. Container resizes reapply the configured distance until the user drags the splitter. The
 * splitchanged event reports SplitterDistance as @val and is suppressed while the controller
 * animates.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace AlnoLio
{
	[XmlRoot("splitcontainer", Namespace=BWXmlNamespace.EXTENDED_HTML, IsNullable=false)]
	[XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML, TypeName="splitcontainer")]
	public class BWSplitContainer : BWCtrl
	{
		/// <summary>
		/// Choice identifiers for panes; "compound" is the only value, so each SPTypeArray entry
		/// pairs with a BWCompound.
		/// </summary>
		public enum SPTypes 
		{
			compound,
		} //end SPTypes

		#region extended Members
		/// <summary>
		/// Created only in preInitialize, for a vertical split with a slide element; otherwise it
		/// stays null, which initEvent and dispose both check.
		/// </summary>
		private BWSplitController _controller = null;
		#endregion

		#region XML serialization members
		/// <summary>
		/// "h", in any case, gives a horizontal split; any other non-null value gives a vertical
		/// one; null leaves the control's default.
		/// </summary>
		[XmlAttribute("split")]		
		public string _split;

		[XmlAttribute("splitcolor")]
		public string _splitColor;
		/// <summary>
		/// When true, Panel1 keeps its size while the container resizes.
		/// </summary>
		[XmlAttribute("fixed", DataType="boolean")]
		[DefaultValue(false)]
		public bool _fixed=false;
		/// <summary>
		/// Either a plain integer in pixels or a number followed by "%"; see applySplitterDistance.
		/// </summary>
		[XmlAttribute("distance")]
		public string _distance;

		/// <summary>
		/// Raw slide element; preInitialize reads its values into the controller.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElement("slide", Namespace=BWXmlNamespace.EXTENDED_HTML)]
		public System.Xml.XmlNode _nSlide;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public SPTypes[] SPTypeArray;		
		/// <summary>
		/// Only the first two entries are turned into controls; getElementByPath and postInitialize
		/// still visit all of them.
		/// </summary>
		[System.Xml.Serialization.XmlChoiceIdentifier("SPTypeArray")]
		[System.Xml.Serialization.XmlElementAttribute("compound", typeof(BWCompound))]
		public BWCompound[] panes;

		#endregion


		#region override class methods

		public override System.Type getCtrlType(ClientMode mode)
		{
			return typeof(System.Windows.Forms.SplitContainer);
		}
		public override Control createControl(CreateContext ctx)
		{
			Control cc = base.createControl(ctx);
			// Tag links the WinForms control back to this element; the child context then makes
			// this element and cc the parent of the panes.
			cc.Tag = this;

			// store the parent element as (weak) parent container. this
			// guarantees that it can be found even when references are set to null.
			WeakParent = ctx._pe;

			CreateContext sctx = new CreateContext(this, cc, ctx._vis, ctx._ses);

			// if we have any childs, handle them now
			createChildren(sctx);

			return cc;
		}

		/// <summary>
		/// When panes is null, nothing is hooked, including the split-colour paint handler. Each
		/// pane is created and preinitialized before it is added to its panel.
		/// </summary>
		public virtual void createChildren(AlnoLio.CreateContext ctx)
		{
			if(panes!=null)
			{
				SplitContainer sc = _ctrl as SplitContainer;
				sc.Paint += new System.Windows.Forms.PaintEventHandler(this.sc_Paint);
				sc.Panel1.SizeChanged+=new EventHandler(Panel1_SizeChanged);
				sc.Panel2.SizeChanged+=new EventHandler(Panel2_SizeChanged);

				// here we handle only the first 2 compounds - more are not supported

				if(panes.Length > 0)
				{
					Control ccChild = panes[0].createControl(ctx);
					panes[0].preInitialize(ctx, ccChild);
					sc.Panel1.Controls.Add(ccChild);		
				}
				if(panes.Length > 1)
				{
					Control ccChild = panes[1].createControl(ctx);
					panes[1].preInitialize(ctx, ccChild);
					sc.Panel2.Controls.Add(ccChild);
				}
			}
		}

		/// <summary>
		/// The colour string is converted on every paint and fills only the splitter rectangle,
		/// over whatever the control itself drew there.
		/// </summary>
		private void sc_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(!string.IsNullOrEmpty(_splitColor))
			{
				SplitContainer sc = _ctrl as SplitContainer;
				System.Drawing.SolidBrush sb = new System.Drawing.SolidBrush((System.Drawing.Color)BWColorConverter.Default.ConvertFromString(_splitColor));
				e.Graphics.FillRectangle(sb, sc.SplitterRectangle);
			}
		}

		/// <summary>
		/// When the base finds an element, the panes are searched from the next cursor position.
		/// When it finds none, only a one-segment path is searched in the panes at the same cursor,
		/// and longer paths return null. The first pane that matches wins; otherwise the base
		/// result is returned.
		/// </summary>
		public override BWElement getElementByPath(string[] path, int cursor)
		{
			// see BWElement::getElementByPath(string[] path, int cursor)
			BWElement	be = base.getElementByPath (path, cursor);
			int childCursor;
			if(be==null)
			{
				// If we got no element but have gotten as far as we could
				// descend, we decend into our children.
				if(path.Length == 1)
					childCursor = cursor;
				else
					return be;
			}
			else
			{
				childCursor = cursor + 1;
			}

			if(panes!=null)
			{
				foreach(BWCompound bec in panes)
				{
					BWElement found = bec.getElementByPath(path,childCursor);
					if(found!=null)
						return found;
				}
			}

			return be;
		}

		private void layoutPanel(int idx)
		{
			// Skips a pane that is missing or has no control yet, for example when a resize
			// arrives before createChildren finishes.
			BWElement be = (panes==null || panes.Length<=idx ? null : panes[idx]);
			if(be!=null && be._ctrl!=null)
			{
				SplitContainer sc = _ctrl as SplitContainer;
				Panel ctrlParent = (idx==0 ? sc.Panel1 : sc.Panel2);
				// Each element is sized to the panel: it runs its own layout first when ASMode is
				// non-zero, then adjustLayout may change the rectangle before it becomes the
				// control's bounds.
				BWCompoundLayouter.boundsTraverse(new BWElement[] {be}, ctrlParent, ctrlParent.Bounds.Size, true, delegate(BWElement lbe, ref System.Drawing.Rectangle lber, int x0, int y0)
				{
					// Adjust the bounds for the element according to the compounds layout.
					if(lbe.Layout.ASMode!=0) lbe._doLayout(lbe._ctrl, lber.Size, true);
					lbe.adjustLayout(ref lber);
					lbe._ctrl.Bounds = lber;
					return false;
				 
				});
			}
		}

		private void Panel1_SizeChanged(object sender, EventArgs e)
		{
			layoutPanel(0);
		}

		private void Panel2_SizeChanged(object sender, EventArgs e)
		{
			layoutPanel(1);
		}

		public override void preInitialize(AlnoLio.CreateContext ctx, Control cc)
		{
			base.preInitialize(ctx, cc);
			SplitContainer sc = _ctrl as SplitContainer;
			if(_split!=null)
				sc.Orientation = (_split.Equals("h", StringComparison.CurrentCultureIgnoreCase) ? Orientation.Horizontal : Orientation.Vertical);
			if(_fixed)
				sc.FixedPanel = FixedPanel.Panel1;
			if(!string.IsNullOrEmpty(_distance))
			{
				// Distance is applied on resize rather than once here, so a percentage follows the
				// container size.
				sc.SizeChanged+=new EventHandler(sc_SizeChanged);
				sc.SplitterMoving+=new SplitterCancelEventHandler(sc_SplitterMoving);
			}

			if(sc.Orientation==Orientation.Vertical && _nSlide!=null)
			{
				_controller = new BWSplitController(sc);
				
				string[] attrVals;

				// attrVals follows the order of the name array, and absent values stay null and
				// keep the controller defaults. Malformed interval, actionHeight or persistLbl
				// values throw from Parse.
				XMLUtils.tryGetNodeValues(_nSlide, out attrVals, new string[] { "lblShow", "lblHide", "step", "interval", "actionHeight", "persistLbl" });

				if (attrVals[0] != null) _controller.LabelShow = attrVals[0];
				if (attrVals[1] != null) _controller.LabelHide = attrVals[1];
				if (attrVals[3] != null) _controller.SlideInterval = int.Parse(attrVals[3]);
				if (attrVals[4] != null) _controller.ActionHeight = int.Parse(attrVals[4]);
				if (attrVals[5] != null && true.Equals(bool.Parse(attrVals[5])))
					_controller.persistSlidingBadge();

				// An integer step means pixels per tick. "25%" is stored as -25, which the
				// controller reads as a percentage of the starting distance. A value that is
				// neither is ignored.
				if (attrVals[2] != null)
				{
					int step;
					if (int.TryParse(attrVals[2], out step))
					{
						_controller.SlideStep = step;
					}					
					else if (attrVals[2].EndsWith("%"))
					{
						_controller.SlideStep = -int.Parse(attrVals[2].Substring(0, attrVals[2].Length - 1));
					}
				}

			}
		}

		/// <summary>
		/// Any drag clears the configured distance, so later container resizes keep the user's
		/// position instead of snapping back.
		/// </summary>
		private void sc_SplitterMoving(object sender, SplitterCancelEventArgs e)
		{
			_distance=null;
		}

		/// <summary>
		/// Passes post-initialization on to every pane after the base class has run.
		/// </summary>
		public override void postInitialize(CreateContext ctx)
		{
			base.postInitialize(ctx);
			if(panes!=null)
			{
				foreach(BWCompound bc in panes)
				{					
					bc.postInitialize(ctx);
				}
			}
		}

		#endregion

		private void sc_SizeChanged(object sender, EventArgs e)
		{
			applySplitterDistance();
		}

		private void applySplitterDistance()
		{
			if(string.IsNullOrEmpty(_distance))
				return;

			int px = 0;
			SplitContainer sc = _ctrl as SplitContainer;
			// A plain integer is used as pixels unchanged; strings that are neither an integer nor
			// end in "%" leave the distance alone.
			if (int.TryParse(_distance, out px))
			{
				sc.SplitterDistance = px;
			}
			else if (_distance.EndsWith("%"))
			{
				// The percentage is taken of the container width, or of its height for a horizontal
				// split; for example "30%" on a 500 px wide vertical split gives 150.
				sc.SplitterDistance = int.Parse(_distance.Substring(0, _distance.Length - 1)) * (sc.Orientation == Orientation.Horizontal ? sc.Size.Height : sc.Size.Width) / 100;
			}
		}

		#region Events

		internal enum EventsSpec
		{
			none,
			splitchanged
		}
		
		public override void initEvents()
		{
			base.initEvents();
			supportedEvents.Add(new BWEvent("splitchanged"));
		}

		public override bool initEvent(BWEvent evt)
		{
			bool result = base.initEvent (evt);			
			EventsSpec spc = BWSysUtils.parseEnum(evt.Name, EventsSpec.none);
			switch(spc)
			{
				case EventsSpec.splitchanged:
					// Only splitchanged attaches a handler, to SplitterMoved. Moves made by a
					// running slide animation are skipped so that intermediate steps do not raise
					// the event.
					return evt.addHandler(this, "SplitterMoved", EventSync.blocking, new SplitterEventHandler(delegate(object o, SplitterEventArgs e)
					{
						if(_controller==null || !_controller.Animating)
						processEvent(evt, null);
					}));				
			}
			return result;
		}

		public override ArrayList getEventParams (BWCtrl ctrl, BWEvent evt, object arg, ArrayList args)
		{
			SplitContainer sc = _ctrl as SplitContainer;
			// @val is resolved to the current splitter distance before the base adds its own
			// parameters.
			resolveEventParam(args, "@val", sc.SplitterDistance);
			return base.getEventParams(ctrl, evt, arg, args);
		}

		#endregion
	
		#region cmd_methods
		public void cmd_slideIn(System.Xml.XmlNode n, XmlNodeList cmdArgs)
		{
			string[] attrVals;
			if (XMLUtils.trySelectNodeVals(n, out attrVals, new string[] {"interval"}))
			{
				// Reapplies the configured distance, which does nothing once a drag has cleared
				// it.
				applySplitterDistance();
			}
		}

		public void cmd_slideOut(System.Xml.XmlNode n, XmlNodeList cmdArgs)
		{
			string[] attrVals;
			if (XMLUtils.trySelectNodeVals(n, out attrVals, new string[] {"interval"}))
			{
				SplitContainer sc = _ctrl as SplitContainer;
				// Collapses Panel1 at once, with no animation through the controller.
				sc.SplitterDistance = 0;
			}
		}
		#endregion

		#region IDisposable Members

		public override void dispose(bool full)
		{
			// The controller is disposed first so its handlers leave the container before the base
			// class tears down the control.
			if (_controller != null)
			{
				_controller.Dispose();
				_controller = null;
			}

			base.dispose(full);
		}

		#endregion
	}
}
