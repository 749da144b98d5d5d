/*
 * Shows custom tooltips over a hosted web page, replacing the browser's native title tooltips.
 * After each page load, every title attribute is moved into btitle, and mouse move and leave
 * handlers are hooked on the document. Mouse moves track the element under the pointer and arm one
 * shared timer. The timer's Tag holds the element while waiting, the shown window while it is
 * visible, and null when idle. A message filter is active while a window is open: it closes the
 * window on a left click and switches it to detail help on Ctrl+E.
 */
using System;
using System.Windows.Forms;

using System.Drawing;

namespace AlnoLio
{
	class BWBrowserTooltip : IDisposable, IMessageFilter
	{
		private static String TT_ATTRIBUTE = "btitle";
		private static int TT_EXPOSE_DELAY = BWSubsys.BToolTipsExposeDelay;
		/// <summary>
		/// Polling interval while waiting for the pointer to rest; with a delay of 800 the timer
		/// ticks every 200 ms until 800 ms pass without a move.
		/// </summary>
		private static int TT_EXPOSE_TIMEOUT = TT_EXPOSE_DELAY / 4;
		private static int TT_DISPOSE_DELAY = BWSubsys.BToolTipsDisposeDelay;
		/// <summary>
		/// A value of -1 or less disables timed closing of a shown window.
		/// </summary>
		private static int TT_DISPOSE_TIMEOUT = TT_DISPOSE_DELAY;
		private static int TT_PREFERRED_WIDTH = BWSubsys.BToolTipsPreferredWidth;

		private WebBrowser _browser;
		/// <summary>
		/// Tag holds an HtmlElement while a tooltip is pending, the BWTooltipWindow once shown, or
		/// null when idle.
		/// </summary>
		private Timer _timer = new Timer();
		private BWTooltipWindow _ttForm;
		private HtmlElementEventHandler _exitedHandler;
		private HtmlElementEventHandler _movedHandler;
		private Point _docPos = Point.Empty;
		private Point _ttPos = Point.Empty;
		/// <summary>
		/// DateTime ticks of the latest pointer move, compared on each timer tick against
		/// TT_EXPOSE_DELAY.
		/// </summary>
		private long _lastMoveTime;
		private HtmlElement _currentElement = null;

		internal BWBrowserTooltip(WebBrowser b)
		{
			_browser = b;

			_exitedHandler = new HtmlElementEventHandler(handler_Exited);
			_movedHandler = new HtmlElementEventHandler(handler_Moved);

			_timer.Interval = TT_EXPOSE_TIMEOUT;
			_timer.Tick += new EventHandler(_timer_Tick);

			b.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(b_DocumentCompleted);
		}

		internal void handleDocChanged()
		{
			if (_browser.Document == null) return;

			// Emptying title stops the browser's own tooltip, while the text stays readable under
			// TT_ATTRIBUTE for showBTooltips.
			foreach (HtmlElement e in _browser.Document.All)
			{
				var t = e.GetAttribute("title");
				if (!String.IsNullOrEmpty(t))
				{
					e.SetAttribute("title", String.Empty);
					e.SetAttribute(TT_ATTRIBUTE, t);
				}
			}
		}

		void b_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			HtmlDocument doc = _browser.Document;

			handleDocChanged();

			if (doc != null)
			{
				// Removing before adding keeps one subscription even if the same document object
				// raises DocumentCompleted more than once.
				doc.MouseLeave -= _exitedHandler;
				doc.MouseLeave += _exitedHandler;
				doc.MouseMove -= _movedHandler;
				doc.MouseMove += _movedHandler;
			}
		}

		private void showBTooltips(HtmlElement e)
		{
			try
			{
				if (_ttForm != null && !_ttForm.Disposing && !_ttForm.IsDisposed) _ttForm.Close();
				BWTooltipWindow f = new BWTooltipWindow(e.GetAttribute(TT_ATTRIBUTE));

				f.FormClosed += new FormClosedEventHandler(f_FormClosed);
				// Passing the browser as owner keeps the window above it.
				f.Show(_browser);
				_ttPos = _docPos;
				_ttForm = f;

				// The timer is already running from the waiting phase, so changing Tag and
				// Interval turns the next tick into the close tick.
				if (TT_DISPOSE_TIMEOUT > -1)
				{
					_timer.Tag = f;
					_timer.Interval = TT_DISPOSE_TIMEOUT;

				}
				else
				{
					_timer.Tag = null;
					_timer.Stop();
				}

				// Paired with RemoveMessageFilter in f_FormClosed.
				Application.AddMessageFilter(this);
			}
			catch (Exception)
			{
				_timer.Tag = null;
				_timer.Stop();
			}
		}

		public bool PreFilterMessage(ref Message m)
		{
			switch (m.Msg)
			{
				case (int)NativeMethods.WindowMessages.WM_KEYDOWN:
					if (Control.ModifierKeys == System.Windows.Forms.Keys.Control)
					{
						// The message is swallowed even when there is no help to show.
						if (m.WParam.ToInt32() == (int)Keys.E)
						{
							// Control + E (toggle detail help)
							if (_currentElement != null)
							{
                                if (_ttForm != null)
                                {
									// Only the first bw:detailhelp descendant of the element under
									// the pointer is used.
									HtmlElementCollection tagEle = _currentElement.GetElementsByTagName("bw:detailhelp");
									if (tagEle.Count > 0)
                                    {
										var enumerator = tagEle.GetEnumerator();
										enumerator.MoveNext();
										HtmlElement child = (HtmlElement)enumerator.Current;

										// Current size is the fallback when the attribute is
										// missing or not a number.
										int detailW = _ttForm.Width;
										int detailH = _ttForm.Height;

										int parsed;
										if (Int32.TryParse(child.GetAttribute("width"), out parsed)) detailW = parsed;
										if (Int32.TryParse(child.GetAttribute("height"), out parsed)) detailH = parsed;

										_ttForm.setDetailMode(child.InnerText, detailW, detailH);
                                    }
                                }
							}

							return true;
						}
					}
					break;
				case (int)NativeMethods.WindowMessages.WM_LBUTTONDOWN:
					if (_ttForm != null)
					{
						// A detail-mode window survives clicks; the click itself is still passed
						// on because the method returns false.
						if(!_ttForm._detailMode) _ttForm.Close();
					}
					break;
			}
			return false;
		}

		void f_FormClosed(object sender, FormClosedEventArgs e)
		{
			_ttForm = null;
			Application.RemoveMessageFilter(this);
		}

		private void _timer_Tick(object sender, EventArgs e)
		{
			// Waiting phase: show only once the pointer has rested longer than TT_EXPOSE_DELAY,
			// otherwise keep ticking.
			if (_timer.Tag is HtmlElement)
			{
				TimeSpan diff = TimeSpan.FromTicks(DateTime.Now.Ticks) - TimeSpan.FromTicks(_lastMoveTime);
				if (diff.TotalMilliseconds > TT_EXPOSE_DELAY)
				{
					showBTooltips(_timer.Tag as HtmlElement);
				}
			}
			else
			{
				// Close phase: the dispose timeout has elapsed for the window recorded in Tag.
				if (_timer.Tag == _ttForm)
				{
					_ttForm.Close();
				}
				_timer.Tag = null;
				_timer.Stop();
			}
		}

		private void handler_Exited(Object sender, HtmlElementEventArgs args)
		{
			HtmlElement toElement = args.ToElement;

			// A null ToElement means the pointer left the document entirely.
			if (toElement == null)
			{
				if (_ttForm != null) _ttForm.Close();
				_timer.Tag = null;
				_timer.Stop();
			}
		}

		/// <summary>
		/// Walks from the element itself up through its ancestors and returns the first with a
		/// non-empty btitle, or null.
		/// </summary>
		private HtmlElement nextBTitleParent(HtmlElement e)
		{
			HtmlElement element = e;
			while (element != null)
			{
				if (!String.IsNullOrEmpty(element.GetAttribute(TT_ATTRIBUTE))) return element;
				element = element.Parent;
			}
			return null;
		}

		private void handler_Entered(HtmlElement e)
		{
			HtmlElement element = nextBTitleParent(e);
			if (element == null) return;

			_lastMoveTime = DateTime.Now.Ticks;

			HtmlElement timerTag = _timer.Tag as HtmlElement;

			// Moving between children of the same titled element keeps the running delay instead
			// of restarting it.
			if (element == timerTag) return; // not entering a new element
			_timer.Tag = null;
			_timer.Stop();
			_timer.Tag = element;
			_timer.Interval = TT_EXPOSE_TIMEOUT;
			_timer.Start();
		}

		private void handler_Exited(HtmlElement eFrom, HtmlElement eTo)
		{
			HtmlElement timerTag = _timer.Tag as HtmlElement;

			// Acts only while a tooltip is pending; a shown window is closed by distance or bounds
			// in handler_Moved.
			if (timerTag != null)
			{
				HtmlElement element = nextBTitleParent(eTo);
				if (element == timerTag) return; // still in an element

				_timer.Tag = null;
				_timer.Stop();
				if (_ttForm != null) _ttForm.Close();
			}
		}

		private void handler_Moved(Object sender, HtmlElementEventArgs args)
		{
			if (_docPos.Equals(args.ClientMousePosition)) return; // not moved

			_docPos = args.ClientMousePosition;
			_lastMoveTime = DateTime.Now.Ticks;

			HtmlElement eNew = _browser.Document.GetElementFromPoint(args.ClientMousePosition);

			if (eNew != _currentElement)
			{
				if (_currentElement != null) handler_Exited(_currentElement, eNew);
				_currentElement = eNew;
				handler_Entered(_currentElement);
			}

			// Client area inset by one pixel, so a pointer on the outermost pixel row or column
			// already counts as outside.
			var ctrlRect = new Rectangle(1, 1, _browser.ClientSize.Width - 2, _browser.ClientSize.Height - 2);

			if (_ttForm != null)
			{
				// Euclidean distance from where the window opened; shown at (100,100) and now at
				// (103,104) gives 5.
				double distance = Math.Sqrt((Math.Pow(_docPos.X - _ttPos.X, 2) + Math.Pow(_docPos.Y - _ttPos.Y, 2)));

				if (distance > BWSubsys.BToolTipsDisposeDistance) _ttForm.Close();
				else if (!ctrlRect.Contains(_docPos)) _ttForm.Close();
			}

			// Leaving the area also cancels a tooltip still waiting to appear.
			if (!ctrlRect.Contains(_docPos))
			{
				_timer.Tag = null;
				_timer.Stop();
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (_ttForm != null) _ttForm.Close();
			_timer.Tag = null;
			_timer.Stop();
			_timer.Dispose();
			_browser = null;
		}

		#endregion
	}
}
