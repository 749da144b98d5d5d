/*
 * Describes a splitter from markup: its orientation and the names of the two sibling controls it
 * sits between. preInitialize passes the orientation to the BWSplitterCtrl and picks a resize
 * cursor. postInitialize looks up both siblings by name among the parent's direct children and
 * hands them to the control.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWSplitter : BWCtrl
	{
        [XmlAttribute("orientation")]
        public string Ori
        {
            // Vertical, the default, is written as null so that XML serialization omits the
            // attribute; on read, Vertical is the fallback given to parseEnum.
            get { return (_orientation == Orientation.Vertical) ? null : _orientation.ToString(); }
            set { _orientation = BWSysUtils.parseEnum<Orientation>(value, Orientation.Vertical); }
        }

        [XmlAttribute("between")]
        public string First
        {
            get { return _cFirst; }
            set { _cFirst    = value; }
        }

        [XmlAttribute("and")]
        public string Second
        {
            get { return _cSecond; }
            set { _cSecond    = value; }
        }

        protected Orientation  _orientation    = Orientation.Vertical;

		private string	_cFirst;
		private string	_cSecond;

        public BWSplitter()
        {
        }


        public override Type getCtrlType(ClientMode mode)
        {
            return typeof(BWSplitterCtrl);
        }

        private BWSplitterCtrl getCtrl()
        {
            return (BWSplitterCtrl) _ctrl;
        }

        public override void preInitialize(CreateContext ctx, Control cc)
        {
            base.preInitialize(ctx, cc);
            getCtrl()._ori    = _orientation;

            // A vertical divider is dragged left and right, so it gets the east-west cursor; a
            // horizontal one gets the north-south cursor.
            switch (_orientation)
            {
                case Orientation.Vertical:
                    getCtrl().Cursor = Cursors.SizeWE;
                    break;
                
                case Orientation.Horizontal:
                    getCtrl().Cursor = Cursors.SizeNS;
                    break;
            }

        }

        public override void postInitialize(CreateContext ctx)
        {
            base.postInitialize(ctx);

            //after this is created we need to link it to the controls
            getCtrl()._cFirst     =   getCtrl().Parent.Controls.Find(_cFirst, false)[0];
            // Find searches only the parent's direct children, and [0] takes the first match. A
            // name with no match leaves an empty array, and indexing it throws.
            getCtrl()._cSecond    =   getCtrl().Parent.Controls.Find(_cSecond, false)[0];
        }
    }
}
