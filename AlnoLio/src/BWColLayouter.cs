/*
 * Defines column width specifications and a helper that applies them to a column view. BWColSpec
 * parses a width string into a pixel value, a percentage, an auto size or a share of the remaining
 * space, and picks a type converter for the column's values. BWColLayouter.setData collects specs
 * from a collection of column objects, hooks the view's SizeChanged only when some width depends
 * on the visible area, and asks the view to update. applyColWidths then spreads a given total
 * width over the specs in two passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;

namespace AlnoLio
{
    public class BWColSpec
    {
        internal BWStyle _style;
        internal int _width;
        internal int _idx;
        public string _id;
        public TypeConverter _typeConv;
        /// <summary>
        /// Maps the type names "date" and "num" to DateTime and Int32. Any other or null type gets
        /// a string converter.
        /// </summary>
        private static Dictionary<string, System.Type> ColTypeDict;
        internal int _minWidth = 0;         //pixels
        /// <summary>
        /// A column marked modified keeps whatever width the view has. _layout is set whenever
        /// applyColWidths assigns a width.
        /// </summary>
        internal bool _modified = false;
        internal bool _layout = false;
        internal bool _perc = false;

        static BWColSpec()
        {
            ColTypeDict = new Dictionary<String,Type>();
            ColTypeDict.Add("date", typeof(System.DateTime));
            ColTypeDict.Add("num", typeof(Int32));
        }

        public BWColSpec(BWStyle s, string ws, string id, string type)
        {
            _style = s;
            _id = id;
            // Examples: "*" gives -1, "30%" gives 30 with _perc set, "120px" gives 120, "80" gives
            // 80, and null or "abc" gives 0. Int32.Parse throws a FormatException when the text
            // before % or px is not a number.
            if(ws == null)
            {
                _width = 0;     // no width spec -> uses ratio of remaining width
            }
            else if(ws.Equals("*"))
            {
                _width = -1;    // remaining width
            }
            else if(ws.EndsWith("%"))
            {
                _width = Int32.Parse(ws.Substring(0, ws.Length - 1));
                _perc = true;
            }
            else if(ws.EndsWith("px"))
            {
                _width = Int32.Parse(ws.Substring(0, ws.Length - 2));  // explicit pixel value
            }
            else
            {
                if(!Int32.TryParse(ws, out this._width)) this._width = 0;   //interpret as pixel value         
            }
            Type colType;
            if(type != null && ColTypeDict.TryGetValue(type, out colType)) 
                this._typeConv = TypeDescriptor.GetConverter(colType);
            else
                this._typeConv = TypeDescriptor.GetConverter(typeof(String));
        }

    }

    public class BWColLayouter
    {
        List<BWColSpec> _cList = new List<BWColSpec>();
        ColumnViewIfc _view = null;
        EventHandler _sizeHandler = null;

        public BWColLayouter()
        {

        }

        public void dispose()
        {
            _cList.Clear(); 
            // removeInternalHandlers runs before _view is cleared because it needs the view to
            // detach the handler.
            _cList = null;
            removeInternalHandlers();
            _view = null;
        }

        public void clear()
        {
            _cList.Clear();
        }

        private void view_SizeChanged(object sender, EventArgs e)
        {
            // Passes false on a resize, where setData passes true on first load.
            _view.updateColWidth(false);
        }

        /// <summary>
        /// only add handlers if size is dynamically changed, not just on startup
        /// </summary>
        public void addInternalHandlers()
        {
            // The handler is attached at most once, and only when some column is a percentage or a
            // star width.
            if (_sizeHandler == null)
            {
                if (needsDynamicLayout())
                {
                    _sizeHandler = new EventHandler(view_SizeChanged);
                    _view.getColView().SizeChanged += _sizeHandler;
                }
            }
        }

        public void removeInternalHandlers()
        {
            if (_sizeHandler != null)
            {
                _view.getColView().SizeChanged -= _sizeHandler;
                _sizeHandler = null;
            }
        }

        public void setData(ColumnViewIfc view, System.Collections.ICollection col, String tag)
        {
            _view = view;
            _cList.Clear();
            int i = 0;
            foreach (object o in col)
            {
                // The property named by tag is found ignoring case. Objects without it, or whose
                // value is not a BWColSpec, are skipped and use no index, so _idx numbers the
                // found specs 0, 1, 2 and so on.
                PropertyDescriptor p = TypeDescriptor.GetProperties(o).Find(tag, true);
                if (p != null)
                {
                    BWColSpec c = p.GetValue(o) as BWColSpec;
                    if (c != null)
                    {
                        c._idx = i++;
                        _cList.Add(c);
                    }
                }
            }

            addInternalHandlers();
            _view.updateColWidth(true);
        }    
        
        /// <summary>
        /// Checks if we have to recompute col widths on visisble area change
        /// </summary>
        /// <returns></returns>
        public bool needsDynamicLayout()
        {
            foreach (BWColSpec col in _cList)
            {
                if (col._perc) return true;         // % width is dynamic by its nature
                if (col._width < 0) return true;    // * width is dynamic by its nature
            }
            return false;
        }
    
        public void applyColWidths(int maxWidth)
        {
            List<BWColSpec> eatMeWidths = null;   //columns with * as width value
            int notFilledWidth = maxWidth;
            int remainingWidth = notFilledWidth;

            //initial pass sets all explicitly sized cols and collects those whith remaining width per group
            foreach (BWColSpec col in _cList)
            {
                // The checks run in this order, so a user-modified column keeps its current view
                // width whatever its spec. A "0%" spec falls into the auto-size case.
                if(col._modified) 
                    remainingWidth -= _view.getColWidth(col._idx);  //explicitly sized
                else if (col._width == 0)
                    remainingWidth -= _view.getColWidth(col._idx);  //implicit auto size
                else if (col._width < 0)
                {
                    if (eatMeWidths == null) eatMeWidths = new List<BWColSpec>();
                    eatMeWidths.Add(col); //defer for second round
                }
                else if (col._perc)
                {
                    // Integer arithmetic, for example 33% of 500 gives 165.
                    int width = col._width * maxWidth / 100;
                    col._layout = true;
                    _view.setColWidth(col._idx, width);
                    remainingWidth -= width;
                }
                else
                {
                    col._layout = true;
                    _view.setColWidth(col._idx, col._width);
                    remainingWidth -= col._width;
                }
            }

            //second round asigns remaining width max(minWidth, width / (count - res cols))
            if (eatMeWidths != null && eatMeWidths.Count > 0)
            {
                if (remainingWidth > 0)
                {
                    // Example: maxWidth 500 with a 100 px column, a 20% column, an auto column 60
                    // wide and two star columns. That leaves 500 − 100 − 100 − 60 = 240, so each
                    // star column gets 120, or its minimum width if that is larger.
                    int width = remainingWidth / eatMeWidths.Count;
                    foreach (BWColSpec col in eatMeWidths)
                    {
                        col._layout = true;
                        _view.setColWidth(col._idx, Math.Max(col._minWidth, width));
                    }
                }
                else
                {
                    foreach (BWColSpec col in eatMeWidths)
                    {
                        col._layout = true;
                        // With no room left, each star column gets 10 px or its minimum width,
                        // whichever is larger.
                        _view.setColWidth(col._idx, Math.Max(col._minWidth, 10));
                    }
                }
            }
        }
    }

}
