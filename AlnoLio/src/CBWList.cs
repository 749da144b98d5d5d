/*
 * Holds the XML element and attribute names of list content, and the comparer that sorts list
 * items by one column. BWList sets the comparer's CSpec and Ascend before each sort.
 */
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections;

using AlnoLio;

namespace AlnoLio
{
    class CBWList
    {
        public const string L_DATA="ldata";
        public const string L_HEAD="lhead";
        public const string L_GROUP="lgroup";
        public const string L_BODY="lbody";
        public const string L_ITEM="li";
        public const string L_COL="lc";
        public const string L_ATTR_GRP="group";
        public const string L_ATTR_SEL="selected";
        public const string L_ATTR_CHECKED="checked";
    }

    class ListItemComparer : IComparer
    {
        public bool Ascend=false;
        public BWColSpec CSpec;

        /// <summary>
        /// Cells of column CSpec._idx are converted from text by the column's converter, so with an
        /// integer converter "9" sorts before "10". Operands swap when Ascend is false, and without
        /// a CSpec every pair answers -1.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (CSpec==null) return -1; 
            ListViewItem lvi0=x as ListViewItem;
            ListViewItem lvi1=y as ListViewItem;
            if (lvi0.SubItems!=null && lvi0.SubItems.Count>0)
            {
                ListViewItem.ListViewSubItem s0=lvi0.SubItems[CSpec._idx];
                ListViewItem.ListViewSubItem s1=lvi1.SubItems[CSpec._idx];
                TypeConverter c=CSpec._typeConv;
                object o0=c.ConvertFromString(s0.Text);
                object o1=c.ConvertFromString(s1.Text);
                return Comparer.Default.Compare(Ascend ? o0: o1, Ascend ? o1: o0);
            }
            return Comparer.Default.Compare(Ascend ? lvi0.Text: lvi1.Text, Ascend ? lvi1.Text: lvi0.Text);
        }
        public bool isSelected(int idx)
        {
            return CSpec!=null && CSpec._idx==idx;
        }

        public void toggleOrder()
        {
            Ascend=!Ascend;
        }
    }
}
