namespace TeamsAlertApp
{
	partial class Login
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Login));
			this.wbChime = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// wbChime
			// 
			this.wbChime.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wbChime.Location = new System.Drawing.Point(0, 0);
			this.wbChime.MinimumSize = new System.Drawing.Size(20, 20);
			this.wbChime.Name = "wbChime";
			this.wbChime.Size = new System.Drawing.Size(800, 450);
			this.wbChime.TabIndex = 0;
			this.wbChime.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.wbChime_DocumentCompleted);
			// 
			// Login
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.Controls.Add(this.wbChime);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Login";
			this.Text = "Login";
			this.Load += new System.EventHandler(this.Login_Load);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.WebBrowser wbChime;
	}
}
