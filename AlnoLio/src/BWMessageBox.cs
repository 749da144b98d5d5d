/*
 * Shows a modal dialog with an icon chosen by message type, centred text and a row of buttons,
 * each of which closes the dialog with its DialogResult. The first Show builds the buttons from
 * the given results, plays the type's sound and centres the dialog on the owner. The second Show
 * lets a callback add buttons or an image before display.
 */
namespace AlnoLio {
   using System.Drawing;
   using System.Windows.Forms;

   public class BWMessageBox : Form {
      const int BTN_GAP = 4;

      private BWMessageBoxType _type = BWMessageBoxType.none;

      private static Font DEF_BTN_FONT = BWFontFactory.get(Control.DefaultFont);
      private static Font DEF_TXT_FONT = BWFontFactory.get(Control.DefaultFont);
      private static Font DEF_TITLE_FONT = BWFontFactory.get(SystemFonts.CaptionFont);


      private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.PictureBox pictureBox1;
      private System.Windows.Forms.Control panel1;
      private System.ComponentModel.IContainer components = null;

      public BWMessageBox(BWMessageBoxType type, string title, string text, params DialogResult[] btns) {
          InitializeComponent();
          _type = type;
          Font = DEF_TITLE_FONT;
          label1.Font = DEF_TXT_FONT;
          Text = title;
          label1.Text = text;
         switch (_type) {
         case BWMessageBoxType.error:
            pictureBox1.Image = SystemIcons.Error.ToBitmap();
            break;
         case BWMessageBoxType.warning:
            pictureBox1.Image = SystemIcons.Warning.ToBitmap();
            break;
         case BWMessageBoxType.question:
            pictureBox1.Image = SystemIcons.Question.ToBitmap();
            break;
         case BWMessageBoxType.info:
            pictureBox1.Image = SystemIcons.Information.ToBitmap();
            break;
         }

         panel1.Layout += new LayoutEventHandler(pCont_Layout);

         // Each result becomes a button labelled with its enum name, none of them marked as
         // default.
         foreach (DialogResult d in btns) {
            addButton(d.ToString(), d, false);
         }
      }

      /// <summary>
      /// Centres the buttons. The row width is the sum of their preferred widths plus a 4-pixel gap
      /// between each pair: two 75-pixel buttons in a 300-pixel panel give w = 154 and a starting x
      /// of 73. Each button is stretched to the panel's height.
      /// </summary>
      private void pCont_Layout(object sender, LayoutEventArgs e) {
         int w = 0, x;
         foreach (Control c in panel1.Controls)
            w += c.PreferredSize.Width + BTN_GAP;
         w -= BTN_GAP;
         x = (panel1.Width - w) / 2;
         
         foreach (Control c in panel1.Controls) {
            c.Left = x;
            x += c.Width + BTN_GAP;
            c.Height = panel1.Height;
         }
      }

      public static new DialogResult Show(IWin32Window owner, BWMessageBoxType type, string title, string text, params DialogResult[] btns) {
         BWMessageBox msgBx = new BWMessageBox(type, title, text, btns);

         BWMedia.playSound(type.ToString());
         if (owner != null)
            msgBx.StartPosition = FormStartPosition.CenterParent;
         return msgBx.ShowDialog(owner);
      }

      public static DialogResult Show(IWin32Window owner, 
      BWMessageBoxType type, 
      string title, 
      string text, 
      BWMessageBoxInitDelegate dlg)
      {
         BWMessageBox msgBx = new BWMessageBox(type, title, text);

         dlg(msgBx);

         return msgBx.ShowDialog(owner);
      }

      public void setImage(Image img) {
         pictureBox1.Image = img;
      }

      public Button addButton(string label, DialogResult r, bool def) {
         Button b = new Button();
         // Tab order and name follow the order of adding, so the first button is button_0.
         b.TabIndex = panel1.Controls.Count;
         b.Name = "button_" + b.TabIndex.ToString();
         b.Font = DEF_BTN_FONT;
         b.Text = label;
         b.DialogResult = r;
         panel1.Controls.Add(b);
         // Enter triggers the default button.
         if (def) {
            AcceptButton = b;
         }
         return b;
      }

      protected override void Dispose(bool disposing) {
         if (disposing && (components != null)) {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Lays out a 4×4 table with 5-pixel border rows and columns. The icon spans the first two
      /// columns of the middle row beside the label, and the button panel sits in a 25-pixel row
      /// below, capped at 24 pixels high.
      /// </summary>
      private void InitializeComponent() {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.Controls.Add(this.label1, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.pictureBox1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(373, 163);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(58, 8);
            this.label1.Margin = new System.Windows.Forms.Padding(3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(307, 122);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.SetColumnSpan(this.pictureBox1, 2);
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(3, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(49, 122);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.SetColumnSpan(this.panel1, 2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(8, 136);
            this.panel1.MaximumSize = new System.Drawing.Size(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.TabIndex = 2;
            // 
            // BWMessageBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(250, 150);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "BWMessageBox";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "BWMessageBox";
            this.TopMost = true;
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

      }

      public Label TextLabel {
         get {
            return label1;
         }
      }
   }
}
