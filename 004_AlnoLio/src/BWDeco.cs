using System;
using System.Drawing;
using System.Xml.Serialization;

namespace AlnoLio
{
	public abstract class BWDeco : BWElement
	{
		[XmlIgnore] public bool _tmpStyle;

		public void handleClick() { throw new NotImplementedException(); }
		public virtual void initFrom(CreateContext ctx) { throw new NotImplementedException(); }
		public virtual void paint(Graphics g, Rectangle r) { throw new NotImplementedException(); }
		public void paint(Graphics g) { throw new NotImplementedException(); }

		public static class Comparer
		{
			public static void doSortAll(BWDeco[] d) { throw new NotImplementedException(); }
		}
	}
}
