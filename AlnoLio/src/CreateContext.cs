/*
 * Holds the parent element, parent control, session and visibility flag used while building
 * controls, and batches child edits in a pending list. The first add or remove copies the parent's
 * current children into that list, and nothing reaches the parent until applyControls runs.
 * getSnap and assign save and restore the four context fields but not the pending list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AlnoLio
{
    public class CreateContext
    {
        public BWElement _pe;         //parent element

        public Control _pc;          //parent control

        public BWSession _ses;        //session

        public bool _vis;             //visible

        /// <summary>
        /// Null means no pending edits; otherwise this is the full intended child list for _pc.
        /// </summary>
        private List<Control> _controls; //controls batch

        public CreateContext(BWElement pe, Control pc, bool vis, BWSession ses)
        {
            _pe = pe;
            _pc = pc;
            _vis = vis;
            _ses = ses;
        }

        public void addControl(Control c)
        {
            // Seeding from the existing children keeps them, because applyControls clears the
            // parent before adding this list back.
            if (_controls == null)
            {
                _controls = new List<Control>();
                foreach (Control cc in _pc.Controls)
                    _controls.Add(cc);
            }
            _controls.Add(c);
        }


        public void removeControl(Control c)
        {
            if (_controls == null)
            {
                _controls = new List<Control>();
                foreach (Control cc in _pc.Controls)
                    _controls.Add(cc);
            }

            _controls.Remove(c);
        }

        public void applyControls()
        {
            if (_controls != null)
            {
                // The whole list replaces the children in one step; resetting to null makes the
                // next edit reseed from the parent.
                _pc.Controls.Clear();
                _pc.Controls.AddRange(_controls.ToArray());
                _controls.Clear();
                _controls = null;
            }
        }

        public CreateContext getSnap()
        {
            return new CreateContext(_pe, _pc, _vis, _ses);
        }

        public void assign(CreateContext ctx)
        {
            _pe = ctx._pe;
            _pc = ctx._pc;
            _vis = ctx._vis;
            _ses = ctx._ses;
        }

        public void dispose()
        {
            _pe = null;
            _pc = null;
            _ses = null;
            if (_controls != null)
            {
                _controls.Clear();
                _controls = null;
            }
        }
    }
}
