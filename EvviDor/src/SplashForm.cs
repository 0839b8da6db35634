/*
 * Borderless black start-up window, with the picture filling it and a 20-pixel label docked at the
 * bottom for progress text; UpdateInfoLabel calls Refresh so new text is painted at once rather
 * than waiting for the message loop.
 */
using System.Windows.Forms;
using symenia.Mobile.EvviDor.Properties;

namespace symenia.Mobile.EvviDor
{
    /// <summary>
    /// Start-up screen: the splash picture with a line telling what the program is loading.
    /// </summary>
    public class SplashForm : Form
    {
        private PictureBox SplashImage;
        private Label InfoLabel;

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.SplashImage = new System.Windows.Forms.PictureBox();
            this.InfoLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // SplashImage
            // 
            this.SplashImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SplashImage.Image = Resources.Splash;
            this.SplashImage.Location = new System.Drawing.Point(0, 0);
            this.SplashImage.Name = "SplashImage";
            this.SplashImage.Size = new System.Drawing.Size(240, 248);
            this.SplashImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // InfoLabel
            // 
            this.InfoLabel.BackColor = System.Drawing.Color.Black;
            this.InfoLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.InfoLabel.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Regular);
            this.InfoLabel.ForeColor = System.Drawing.Color.White;
            this.InfoLabel.Location = new System.Drawing.Point(0, 248);
            this.InfoLabel.Name = "InfoLabel";
            this.InfoLabel.Size = new System.Drawing.Size(240, 20);
            this.InfoLabel.Text = "Loading...";
            this.InfoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SplashForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.ControlBox = false;
            this.Controls.Add(this.SplashImage);
            this.Controls.Add(this.InfoLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EvviDor";
            this.ResumeLayout(false);
        }
        #endregion

        public SplashForm()
        {
            InitializeComponent();
        }

        public void UpdateInfoLabel(string info)
        {
            InfoLabel.Text = info;
            InfoLabel.Refresh();
        }
    }
}
