using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AlnoLio {
  [System.ComponentModel.Designer("AlnoLio.Design.BWCtrlDesigner, AlnoLio.Design")]
  internal class BWDataGridCtrl : DataGridView {
    /// <summary>
    /// When true, Enter outside edit mode clicks the form's accept button instead of moving to the
    /// next row.
    /// </summary>
    public bool StandardEnter {
      get { return _standardEnter; }
      set { _standardEnter = value;}
    }

    private bool _standardEnter = true;

    public BWDataGridCtrl() {
      this.Font = DEF_FONT;
      // Under Mono a combo cell's first edit makes the form create its binding context, and the
      // grid ends that edit at once (blanking the cell); a context of its own keeps the chosen item.
      BindingContext = new BindingContext();
      StandardTab = true;
      StandardEnter = true;
    }
    public override Color BackColor {
      get { return base.BackColor;  }
      set {
        base.BackColor = value;
        BackgroundColor = value;
        DefaultCellStyle.BackColor = value;
      }
    }

    protected override void Dispose(bool disposing) {
      Events.Dispose();
      Columns.Clear();
      base.Dispose(disposing);
    }

    private DataGridViewComboBoxEditingControl _cbc = null;

    protected override void WndProc(ref Message m) {
      if (!BWCtrl.preProcessMsg(this, ref m))
        base.WndProc(ref m);
    }

    private bool _listKey = false;

    /// <summary>
    /// Under Mono the grid keeps the focus while a combo cell's list is open: it hands each key to
    /// the editing control, whose list takes it (Return and Escape close it), and then handles the
    /// key itself. A key that came while the list was open stays with the list, as on Windows.
    /// </summary>
    protected override bool ProcessKeyEventArgs(ref Message m) {
      _listKey = _cbc != null && _cbc == EditingControl && _cbc.DroppedDown;
      try {
        return base.ProcessKeyEventArgs(ref m);
      } finally {
        _listKey = false;
      }
    }

    /// <summary>
    /// Enter is only redirected when no cell is being edited, so Enter still commits an edit in
    /// progress.
    /// </summary>
    protected override bool ProcessDataGridViewKey(KeyEventArgs e) {
      if (_listKey)
        return true;
      // When the combo box has the focus, Mono brings Return and Escape of its open list here
      // first: they only close the list.
      if (_cbc != null && _cbc == EditingControl && _cbc.DroppedDown) {
        _cbc.DroppedDown = false;
        return true;
      }
      switch (e.KeyCode) {
        case Keys.Return: {
            if (StandardEnter && !IsCurrentCellInEditMode) {
              var form = FindForm();
              // Without an accept button or a form, Enter falls through to the grid's normal row
              // navigation.
              if (form != null && form.AcceptButton != null) {
                form.AcceptButton.PerformClick();
                return true;
              }
            }
            break;
          }
        case Keys.Tab:
          break;
      }
      return base.ProcessDataGridViewKey(e);
    }

    protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e) {
      base.OnEditingControlShowing(e);
      Control ctrl = e.Control;
      if (ctrl is DataGridViewComboBoxEditingControl) {
        // .NET reuses one combo box editing control for every dropdown cell, so the handler is
        // attached only once to avoid repeated validation per selection; Mono makes a new one for
        // each edit, which gets the handler anew.
        if (_cbc != ctrl) {
          _cbc = ctrl as DataGridViewComboBoxEditingControl;
          _cbc.SelectedIndexChanged += new EventHandler(combo_SelectedIndexChanged);// Workaround for immediate update when selection of datagridviewcombobox is changing
        }
      }
    }
    protected override void OnCellClick(DataGridViewCellEventArgs e) {
      try {
        // A header click gives a negative index and the indexer throws; the catch lets such clicks
        // reach the base handler.
        var cell = this[e.ColumnIndex, e.RowIndex];
        if (cell != null && cell.Style != null) {
          // A disabled cell is marked by the state in its style's Tag; returning here keeps the
          // click event from being raised.
          if (BWStateStyles.State.disabled.Equals(cell.Style.Tag))
            return;
        }
      } catch (Exception) {
      }
      base.OnCellClick(e);
    }

    protected override void OnCellContentClick(DataGridViewCellEventArgs e) {
      try {
        var cell = this[e.ColumnIndex, e.RowIndex];
        if (cell != null && cell.Style != null) {
          if (BWStateStyles.State.disabled.Equals(cell.Style.Tag))
            return;
        }
      } catch (Exception) {
      }
      base.OnCellContentClick(e);
    }
    protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e) {
      base.OnCellPainting(e);
    }
    /// <summary>
    /// Subtracts the scroll bar width only when some rows are hidden, i.e. the vertical bar is
    /// shown.
    /// </summary>
    internal int getInnerWidth() {
      int width = ClientSize.Width - 3;

      int cnt = DisplayedRowCount(false);


      if (Rows.Count > cnt)
        width -= VerticalScrollBar.Width;

      return width;
    }


    private static Font DEF_FONT = BWFontFactory.get(DefaultFont);

    private void combo_SelectedIndexChanged(object sender, EventArgs args) {
      BWTask.process(()  => { return this; },
                     (o) => {
                       DataGridView dv = ((DataGridViewComboBoxEditingControl)sender).EditingControlDataGridView;
                       // Runs only while the cell is edited and has a chosen item (Mono never marks
                       // the cell dirty), and validates only when the chosen item differs from the
                       // shown value, so reselecting the same item does nothing.
                       if (dv.IsCurrentCellInEditMode && ((DataGridViewComboBoxEditingControl)sender).SelectedItem != null) {
                         String selItem = ((DataGridViewComboBoxEditingControl)sender).SelectedItem.ToString();
                         BWDataGrid bdg = (BWDataGrid)dv.Tag;
                         Point p        = dv.CurrentCellAddress;
                         if (!selItem.Equals(dv.CurrentCell.FormattedValue)) {
                           bdg.handleValidate(p);
                         }
                       }
                     }, this, String.Empty);
    }
  }
}
