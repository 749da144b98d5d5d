namespace AlnoLio
{
	partial class BWHelpDlg
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BWHelpDlg));
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.tbBack = new System.Windows.Forms.ToolStripButton();
			this.tbCancel = new System.Windows.Forms.ToolStripButton();
			this.tbHome = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tbPrint = new System.Windows.Forms.ToolStripButton();
			this.tbPrintSet = new System.Windows.Forms.ToolStripButton();
			this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.tbBack,
				this.tbCancel,
				this.tbHome,
				this.toolStripSeparator1,
				this.tbPrint,
				this.tbPrintSet,
				this.toolStripDropDownButton1});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(498, 36);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// tbBack
			// 
			this.tbBack.Image = ((System.Drawing.Image)(resources.GetObject("tbBack.Image")));
			this.tbBack.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tbBack.Name = "tbBack";
			this.tbBack.Size = new System.Drawing.Size(43, 33);
			this.tbBack.Text = "Zurück";
			this.tbBack.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tbBack.ToolTipText = "Zurück";
			this.tbBack.Click += new System.EventHandler(this.tbHdBack_Click);
			// 
			// tbCancel
			// 
			this.tbCancel.Image = ((System.Drawing.Image)(resources.GetObject("tbCancel.Image")));
			this.tbCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tbCancel.Name = "tbCancel";
			this.tbCancel.Size = new System.Drawing.Size(63, 33);
			this.tbCancel.Text = "Abbrechen";
			this.tbCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tbCancel.ToolTipText = "Abbrechen";
			this.tbCancel.Click += new System.EventHandler(this.tbHdFore_Click);
			// 
			// tbHome
			// 
			this.tbHome.Image = ((System.Drawing.Image)(resources.GetObject("tbHome.Image")));
			this.tbHome.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tbHome.Name = "tbHome";
			this.tbHome.Size = new System.Drawing.Size(76, 33);
			this.tbHome.Text = "Einstiegsseite";
			this.tbHome.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tbHome.ToolTipText = "Einstiegsseite";
			this.tbHome.Click += new System.EventHandler(this.tbHdHome_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 36);
			// 
			// tbPrint
			// 
			this.tbPrint.Image = ((System.Drawing.Image)(resources.GetObject("tbPrint.Image")));
			this.tbPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tbPrint.Name = "tbPrint";
			this.tbPrint.Size = new System.Drawing.Size(50, 33);
			this.tbPrint.Text = "Drucken";
			this.tbPrint.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tbPrint.ToolTipText = "Drucken";
			this.tbPrint.Click += new System.EventHandler(this.tbPrint_Click);
			// 
			// tbPrintSet
			// 
			this.tbPrintSet.Image = ((System.Drawing.Image)(resources.GetObject("tbPrintSet.Image")));
			this.tbPrintSet.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tbPrintSet.Name = "tbPrintSet";
			this.tbPrintSet.Size = new System.Drawing.Size(101, 33);
			this.tbPrintSet.Text = "Druckeinstellungen";
			this.tbPrintSet.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tbPrintSet.ToolTipText = "Druckeinstellungen";
			this.tbPrintSet.Click += new System.EventHandler(this.tbPrintSet_Click);
			// 
			// toolStripDropDownButton1
			// 
			this.toolStripDropDownButton1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripMenuItem1});
			this.toolStripDropDownButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton1.Image")));
			this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
			this.toolStripDropDownButton1.Size = new System.Drawing.Size(57, 33);
			this.toolStripDropDownButton1.Text = "Fenster";
			this.toolStripDropDownButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(171, 22);
			this.toolStripMenuItem1.Text = "Position speichern";
			this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
			// 
			// webBrowser1
			// 
			this.webBrowser1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.webBrowser1.Location = new System.Drawing.Point(0, 37);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new System.Drawing.Size(498, 383);
			this.webBrowser1.TabIndex = 0;
			// 
			// BWHelpDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(498, 423);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.webBrowser1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "BWHelpDlg";
			this.Text = "IxsaLix Hilfe";
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.WebBrowser webBrowser1;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton tbBack;
		private System.Windows.Forms.ToolStripButton tbCancel;
		private System.Windows.Forms.ToolStripButton tbHome;
		private System.Windows.Forms.ToolStripButton tbPrint;
		private System.Windows.Forms.ToolStripButton tbPrintSet;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
	}
}
