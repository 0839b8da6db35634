using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace symenia.Mobile.EvviDor.UiCore
{
    /// <summary>
    /// A picture loaded once from a file and shared by the list items that show it. A picture can
    /// be a strip of equal frames: <see cref="ViewportSize"/> is the size of one frame and
    /// <see cref="ImageOffset"/> the frame shown. An empty path gives an image with no picture,
    /// which draws nothing.
    /// </summary>
    public class ImageData
    {
        #region Declarations

        private readonly Bitmap m_Image;
        private readonly ImageAttributes m_Attributes;
        private Size m_ViewportSize;
        private Point m_ImageOffset;

        #endregion

        #region Ctor

        public ImageData(string path) : this(path, Color.Empty)
        {
        }

        /// <summary>
        /// Loads the picture at path; pixels of transparentColor are not drawn (Color.Empty: all are).
        /// Throws when the file cannot be read as a picture.
        /// </summary>
        public ImageData(string path, Color transparentColor)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // Copied out of the stream so the file is not kept open: the feed image cache may
                // replace it.
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (System.Drawing.Image loaded = System.Drawing.Image.FromStream(stream))
                {
                    m_Image = new Bitmap(loaded);
                }

                if (!transparentColor.IsEmpty)
                {
                    m_Attributes = new ImageAttributes();
                    m_Attributes.SetColorKey(transparentColor, transparentColor);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Size of the whole picture; empty when there is none.
        /// </summary>
        public Size ImageSize
        {
            get { return m_Image == null ? Size.Empty : m_Image.Size; }
        }

        /// <summary>
        /// Size of the part of the picture that is drawn; the whole picture unless set.
        /// </summary>
        public Size ViewportSize
        {
            get { return m_ViewportSize.IsEmpty ? ImageSize : m_ViewportSize; }
            set { m_ViewportSize = value; }
        }

        /// <summary>
        /// Top-left corner, in the picture, of the part that is drawn.
        /// </summary>
        public Point ImageOffset
        {
            get { return m_ImageOffset; }
            set { m_ImageOffset = value; }
        }

        internal Bitmap Image
        {
            get { return m_Image; }
        }

        internal ImageAttributes Attributes
        {
            get { return m_Attributes; }
        }

        #endregion
    }
}
