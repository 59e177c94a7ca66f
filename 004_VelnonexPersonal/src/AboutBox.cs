/*
 * Shows a fixed-size modal about dialog with an image from the assembly's "Images" resources, a
 * white-on-black link label that OnLoad fills with the product name and version, and one OK button
 * that both accepts and cancels.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using Velnonex;
using Poderosa;

namespace Velnonex.Personal{

	internal class AboutBox : Form {
		private PictureBox _picture;
		private LinkLabel _versionText;
		private Button _okButton;

		public AboutBox() {
			InitializeComponent();
			Text="バージョン情報";
			_okButton.Text="OK";
		}

		protected override void Dispose( bool disposing ) {
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager rm=new System.Resources.ResourceManager("Velnonex.Personal.Images",typeof(AboutBox).Assembly);
			//PictureBoxをとりあえず確保
			this._picture = new System.Windows.Forms.PictureBox();
			this._picture.Size=new Size(220,168);
			this._picture.Location=new Point(4,0);
			this._picture.Image=(Image)rm.GetObject("about_welvotro");

			this._okButton = new System.Windows.Forms.Button();
			this._versionText = new System.Windows.Forms.LinkLabel();
		
			this.BackColor = Color.White;
			this.SuspendLayout();
		
			// 
			// okButton
			// 
			this._okButton.BackColor=SystemColors.Control;
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._okButton.Location = new System.Drawing.Point(76, 270);
			this._okButton.Name = "_okButton";
			this._okButton.Size = new System.Drawing.Size(68, 23);
			this._okButton.TabIndex = 0;
			// 
			// versionText
			// 
			this._versionText.Location = new System.Drawing.Point(8, 168);
			this._versionText.Name = "_versionText";
			this._versionText.Size = new System.Drawing.Size(220, 96);
			this._versionText.TabIndex = 2;
			this._versionText.Text = "";
			this._versionText.BackColor=Color.Black;
			this._versionText.ForeColor=Color.White;
			this._versionText.LinkColor=Color.Orange;
			this._versionText.LinkClicked+=new LinkLabelLinkClickedEventHandler(OnLinkClicked);
			// 
			// AboutBox
			// 
			this.AcceptButton = this._okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this._okButton;
			this.ClientSize = new System.Drawing.Size(228, 300);
			this.Controls.Add(this._picture);
			this.Controls.Add(this._versionText);
			this.Controls.Add(this._okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);

		}
		
		private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			try {
				Process.Start((string)e.Link.LinkData);
			}
			catch (Exception ex) {
				RuntimeUtil.ReportException(ex); //レポートするだけで先には進まない
			}
		}

		private void OnLoad(object sender, EventArgs e) {
			_versionText.Text=String.Format(
				"{0} {1}\nTacticoの著作権は、株式会社サンプルソフトに帰属します。",
				VelnonexVersionInfo.PUBLIC_PRODUCT_NAME, 
				VelnonexVersionInfo.VELNONEX_VERSION
				);
			// IndexOf gives the position of the newline, and the +1 starts the link at the name
			// after it; if the marker were missing, -1 + 1 would put the link at position 0.
			int ss=_versionText.Text.IndexOf("\nTactico")+1;
			_versionText.Links.Add(ss, "Tactico".Length, "http://vendor.example/tactico/");
		}
	
	}
	
}
