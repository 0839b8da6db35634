using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace symenia.Mobile.EvviDor.UiCore.GDI
{
    /// <summary>
    /// A drawing surface (a control's paint surface or an off-screen bitmap) with the fills the
    /// owner-drawn views use.
    /// </summary>
    public class Gdi
    {
        #region Nested types

        public enum FillDirection
        {
            /// <summary>From the start colour on the left to the end colour on the right.</summary>
            Horizontal,
            /// <summary>From the start colour at the top to the end colour at the bottom.</summary>
            Vertical
        }

        #endregion

        #region Declarations

        private readonly Graphics m_Graphics;

        #endregion

        #region Ctor

        public Gdi(Graphics graphics)
        {
            m_Graphics = graphics;
        }

        #endregion

        #region Properties

        public Graphics Graphics
        {
            get { return m_Graphics; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills the rectangle with a linear gradient. An empty rectangle draws nothing.
        /// </summary>
        public void GradientFill(Rectangle rc, Color startColor, Color endColor, FillDirection direction)
        {
            if (rc.Width <= 0 || rc.Height <= 0)
            {
                return;
            }

            // The brush spans one pixel more on each side: GDI+ wraps the gradient at the brush's
            // edges, which would show the end colour in the first row or column.
            Rectangle brushRect = Rectangle.Inflate(rc, 1, 1);
            LinearGradientMode mode = direction == FillDirection.Horizontal ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical;

            using (LinearGradientBrush brush = new LinearGradientBrush(brushRect, startColor, endColor, mode))
            {
                m_Graphics.FillRectangle(brush, rc);
            }
        }

        /// <summary>
        /// Draws the image's current frame (its viewport at its offset) centred in the cell and
        /// clipped to it. An image without a picture draws nothing.
        /// </summary>
        internal void DrawImage(ImageData image, Rectangle cell)
        {
            if (image == null || image.Image == null)
            {
                return;
            }

            Size frame = image.ViewportSize;
            Rectangle dest = new Rectangle(cell.Left + (cell.Width - frame.Width) / 2, cell.Top + (cell.Height - frame.Height) / 2, frame.Width, frame.Height);
            Region clip = m_Graphics.Clip;

            m_Graphics.SetClip(cell, CombineMode.Intersect);
            m_Graphics.DrawImage(image.Image, dest, image.ImageOffset.X, image.ImageOffset.Y, frame.Width, frame.Height, GraphicsUnit.Pixel, image.Attributes);
            m_Graphics.Clip = clip;
        }

        /// <summary>
        /// Returns a bitmap of the control as it is drawn now.
        /// </summary>
        public static Bitmap CreateControlSnapshot(Control control)
        {
            Bitmap snapshot = new Bitmap(System.Math.Max(1, control.Width), System.Math.Max(1, control.Height), PixelFormat.Format32bppRgb);

            control.DrawToBitmap(snapshot, new Rectangle(0, 0, snapshot.Width, snapshot.Height));

            return snapshot;
        }

        #endregion
    }
}
