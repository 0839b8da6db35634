/*
 * Empty Windows Forms form with a main menu, DPI scaling and scrolling; disposes its component
 * container when disposed with disposing true.
 */
using System.Windows.Forms;

namespace symenia.Mobile.EvviDor
{
	public class CaptureKey : Form
	{
		private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;

		public CaptureKey()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.Menu = this.mainMenu1;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Text = "CaptureKey";
			this.AutoScroll = true;

		}
	}
}
