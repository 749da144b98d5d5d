using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BWImageCapture {
    partial class CaptureView {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing) {
            if (disposing&&(components!=null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            this.cbAvailCams = new ComboBox();
            this.pbPreview = new PictureBox();
            this.btnCapture = new Button();
            this.btnRepeat = new Button();
            this.btnUse = new Button();
            this.label1 = new Label();
            this.checkBoxDoc = new CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // cbAvailCams
            // 
            this.cbAvailCams.FormattingEnabled = true;
            this.cbAvailCams.Location = new Point(16, 43);
            this.cbAvailCams.Name = "cbAvailCams";
            this.cbAvailCams.Size = new Size(121, 21);
            this.cbAvailCams.TabIndex = 0;
            this.cbAvailCams.TabStop = false;
            this.cbAvailCams.SelectedIndexChanged += new System.EventHandler(this.cbAvailCams_SelectedIndexChanged);
            // 
            // pbPreview
            // 
            this.pbPreview.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.pbPreview.Location = new Point(16, 70);
            this.pbPreview.Name = "pbPreview";
            this.pbPreview.Size = new Size(652, 418);
            this.pbPreview.SizeMode = PictureBoxSizeMode.Zoom;
            this.pbPreview.TabIndex = 1;
            this.pbPreview.TabStop = false;
            // 
            // btnCapture
            // 
            this.btnCapture.Location = new Point(152, 41);
            this.btnCapture.Name = "btnCapture";
            this.btnCapture.Size = new Size(86, 23);
            this.btnCapture.TabIndex = 1;
            this.btnCapture.Text = "Aufnehmen";
            this.btnCapture.UseVisualStyleBackColor = true;
            this.btnCapture.Click += new System.EventHandler(this.btnCapture_Click);
            // 
            // btnRepeat
            // 
            this.btnRepeat.Location = new Point(339, 41);
            this.btnRepeat.Name = "btnRepeat";
            this.btnRepeat.Size = new Size(95, 23);
            this.btnRepeat.TabIndex = 3;
            this.btnRepeat.Text = "Wiederholen";
            this.btnRepeat.UseVisualStyleBackColor = true;
            this.btnRepeat.Click += new System.EventHandler(this.btnRepeat_Click);
            // 
            // btnUse
            // 
            this.btnUse.Location = new Point(244, 41);
            this.btnUse.Name = "btnUse";
            this.btnUse.Size = new Size(89, 23);
            this.btnUse.TabIndex = 2;
            this.btnUse.Text = "Übernehmen";
            this.btnUse.UseVisualStyleBackColor = true;
            this.btnUse.Click += new System.EventHandler(this.btnUse_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(13, 18);
            this.label1.Name = "label1";
            this.label1.Size = new Size(43, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Kamera";
            // 
            // checkBoxDoc
            // 
            this.checkBoxDoc.AutoSize = true;
            this.checkBoxDoc.Location = new Point(440, 45);
            this.checkBoxDoc.Name = "checkBoxDoc";
            this.checkBoxDoc.Size = new Size(78, 17);
            this.checkBoxDoc.TabIndex = 4;
            this.checkBoxDoc.Text = "Erkennung";
            this.checkBoxDoc.UseVisualStyleBackColor = true;
            this.checkBoxDoc.CheckedChanged += new System.EventHandler(this.checkBoxDoc_CheckedChanged);
            // 
            // CaptureView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxDoc);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnUse);
            this.Controls.Add(this.btnRepeat);
            this.Controls.Add(this.btnCapture);
            this.Controls.Add(this.pbPreview);
            this.Controls.Add(this.cbAvailCams);
            this.Name = "CaptureView";
            this.Size = new Size(690, 504);
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ComboBox cbAvailCams;
        private PictureBox pbPreview;
        private Button btnCapture;
        private Button btnRepeat;
        private Button btnUse;
        private Label label1;
        private CheckBox checkBoxDoc;
    }
}
