using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AlnoLio
{
	/// <summary>
	/// A decoration that its compound paints: it has no control of its own, _ctrl is the host control
	/// and its bounds come from the host's layout pass.
	/// </summary>
	public abstract class BWDeco : BWElement
	{
		[XmlIgnore] public bool _tmpStyle;

		private Rectangle _bounds = Rectangle.Empty;

		protected override Control create(CreateContext ctx)
		{
			initFrom(ctx);
			return null;
		}

		/// <summary>
		/// A click on a text decoration moves the focus to the control it is bound to.
		/// </summary>
		public void handleClick()
		{
			Control t = this is BWDecoText ? ((BWDecoText)this)._ctrlTarget : null;
			if (t != null && t.CanFocus) t.Focus();
		}

		/// <summary>
		/// Binds the decoration to the host control; without a style of its own it takes the style
		/// templates that apply to it, for initFrom only (_tmpStyle).
		/// </summary>
		public virtual void initFrom(CreateContext ctx)
		{
			_ctrl = ctx._pc;
			_session = ctx._ses;
			if (ctx._pe != null) WeakParent = ctx._pe;
			if (_style == null)
			{
				_style = BWStyleFactory.create(this);
				_tmpStyle = _style != null;
			}
			if (_layout != null && _ctrl != null)
			{
				_bounds = _layout.getBounds(_ctrl.ClientSize);
				adjustLayout(ref _bounds);
			}
		}

		public override void setBounds(Rectangle r, int x0, int y0)
		{
			_bounds = new Rectangle(r.X + x0, r.Y + y0, r.Width, r.Height);
		}

		public override void refresh()
		{
			if (_ctrl != null && !_ctrl.IsDisposed) _ctrl.Invalidate(_bounds);
		}

		public virtual void paint(Graphics g, Rectangle r)
		{
			BWStyle.drawStyleBorders(_style, g, r);
		}

		public void paint(Graphics g)
		{
			paint(g, _bounds);
		}

		public override void dispose(bool full)
		{
			_ctrl = null;
			_session = null;
		}

		public static class Comparer
		{
			private static int rank(BWDeco d)
			{
				if (d is BWOpaqueDeco) return 0;
				if (d is BWImage) return 1;
				if (d is BWDecoText) return 3;
				return 2;
			}

			/// <summary>
			/// Orders decorations for painting: filled shapes first, then images, frames and lines,
			/// and text last; equal kinds keep their document order.
			/// </summary>
			public static void doSortAll(BWDeco[] d)
			{
				for (int i = 1; i < d.Length; i++)
				{
					BWDeco k = d[i];
					int j = i - 1;
					while (j >= 0 && rank(d[j]) > rank(k))
					{
						d[j + 1] = d[j];
						j--;
					}
					d[j + 1] = k;
				}
			}
		}
	}
}
