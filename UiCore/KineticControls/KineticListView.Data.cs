using System.Drawing;

namespace symenia.Mobile.EvviDor.UiCore.KineticControls
{
    public abstract partial class KineticListView
    {
        /// <summary>
        /// What one row of the list shows.
        /// </summary>
        public class ListViewItemData
        {
            #region Declarations

            private string m_Group;
            private string m_PrimaryText;
            private string m_SecondaryText;
            private string m_Note;
            private ImageData m_PrimaryImage;
            private ImageData m_OverlayImage;
            private ImageData m_SecondaryImage;
            private bool m_BoldPrimary;
            private bool m_LeftTrunkatePrimaryText;
            private float m_PercentHighlighted;

            #endregion

            #region Properties

            /// <summary>
            /// Name of the group; a group header is drawn above the first item of each run of
            /// items with the same non-empty group.
            /// </summary>
            public string Group
            {
                get { return m_Group; }
                set { m_Group = value; }
            }

            public string PrimaryText
            {
                get { return m_PrimaryText; }
                set { m_PrimaryText = value; }
            }

            public string SecondaryText
            {
                get { return m_SecondaryText; }
                set { m_SecondaryText = value; }
            }

            /// <summary>
            /// Short text at the right end of the secondary line.
            /// </summary>
            public string Note
            {
                get { return m_Note; }
                set { m_Note = value; }
            }

            public ImageData PrimaryImage
            {
                get { return m_PrimaryImage; }
                set { m_PrimaryImage = value; }
            }

            /// <summary>
            /// Drawn over the bottom-right corner of the primary image.
            /// </summary>
            public ImageData OverlayImage
            {
                get { return m_OverlayImage; }
                set { m_OverlayImage = value; }
            }

            /// <summary>
            /// Drawn at the right end of the item; a tap on that column calls
            /// OnSecondaryIconClicked instead of OnItemBodyClicked.
            /// </summary>
            public ImageData SecondaryImage
            {
                get { return m_SecondaryImage; }
                set { m_SecondaryImage = value; }
            }

            public bool BoldPrimary
            {
                get { return m_BoldPrimary; }
                set { m_BoldPrimary = value; }
            }

            /// <summary>
            /// A primary text too long for the row loses its beginning rather than its end.
            /// </summary>
            public bool LeftTrunkatePrimaryText
            {
                get { return m_LeftTrunkatePrimaryText; }
                set { m_LeftTrunkatePrimaryText = value; }
            }

            /// <summary>
            /// Fraction (0 to 1) of the row's width marked as done, e.g. the played part of a track.
            /// </summary>
            public float PercentHighlighted
            {
                get { return m_PercentHighlighted; }
                set { m_PercentHighlighted = value; }
            }

            #endregion
        }

        /// <summary>
        /// Colours and sizes the list draws with. Sizes are given for a 96 DPI screen and scaled
        /// to the screen's DPI.
        /// </summary>
        public class ListViewSettings
        {
            #region Declarations

            private readonly int m_ScreenDPI;
            private int m_PrimaryIconWidth = 32;
            private Color m_ListItemBackgroundColorOdd = Color.White;
            private Color m_ListItemBackgroundColorEven = Color.FromArgb(236, 242, 251);
            private Color m_ListItemPrimaryTextColor = Color.Black;
            private Color m_ListItemSecondaryTextColor = Color.DimGray;
            private Color m_ListItemSelectedTextColor = Color.White;
            private Color m_ListNoteTextColor = Color.DimGray;
            private Color m_ListNoteSelectedTextColor = Color.White;
            private Color m_ItemHighLightColor1 = Color.FromArgb(40, 96, 190);
            private Color m_ItemHighLightColor2 = Color.FromArgb(110, 156, 226);
            private Color m_GroupHeaderBackgroundColor = Color.FromArgb(92, 104, 124);
            private Color m_GroupHeaderTextColor = Color.White;
            private Color m_HeaderBackgroundColor = Color.FromArgb(240, 240, 240);
            private Color m_HeaderTextColor = Color.DimGray;
            private Color m_HeaderLineColor = Color.Silver;

            #endregion

            #region Ctor

            internal ListViewSettings(int screenDPI)
            {
                m_ScreenDPI = screenDPI;
            }

            #endregion

            #region Properties

            public int ScreenDPI
            {
                get { return m_ScreenDPI; }
            }

            /// <summary>
            /// Width of the primary image column at 96 DPI; 0 leaves the column (and the images) out.
            /// </summary>
            public int PrimaryIconWidth
            {
                get { return m_PrimaryIconWidth; }
                set { m_PrimaryIconWidth = value; }
            }

            /// <summary>
            /// Size, in screen pixels, of the primary image square.
            /// </summary>
            public Size PrimaryIconPixSize
            {
                get
                {
                    int side = Scale(m_PrimaryIconWidth);
                    return new Size(side, side);
                }
            }

            public Color ListItemBackgroundColorOdd
            {
                get { return m_ListItemBackgroundColorOdd; }
                set { m_ListItemBackgroundColorOdd = value; }
            }

            public Color ListItemBackgroundColorEven
            {
                get { return m_ListItemBackgroundColorEven; }
                set { m_ListItemBackgroundColorEven = value; }
            }

            public Color ListItemPrimaryTextColor
            {
                get { return m_ListItemPrimaryTextColor; }
                set { m_ListItemPrimaryTextColor = value; }
            }

            /// <summary>
            /// Colour of the secondary line, the empty text and the footer text.
            /// </summary>
            public Color ListItemSecondaryTextColor
            {
                get { return m_ListItemSecondaryTextColor; }
                set { m_ListItemSecondaryTextColor = value; }
            }

            public Color ListItemSelectedTextColor
            {
                get { return m_ListItemSelectedTextColor; }
                set { m_ListItemSelectedTextColor = value; }
            }

            public Color ListNoteTextColor
            {
                get { return m_ListNoteTextColor; }
                set { m_ListNoteTextColor = value; }
            }

            public Color ListNoteSelectedTextColor
            {
                get { return m_ListNoteSelectedTextColor; }
                set { m_ListNoteSelectedTextColor = value; }
            }

            /// <summary>
            /// Top colour of the selected item's gradient.
            /// </summary>
            public Color ItemHighLightColor1
            {
                get { return m_ItemHighLightColor1; }
                set { m_ItemHighLightColor1 = value; }
            }

            /// <summary>
            /// Bottom colour of the selected item's gradient.
            /// </summary>
            public Color ItemHighLightColor2
            {
                get { return m_ItemHighLightColor2; }
                set { m_ItemHighLightColor2 = value; }
            }

            public Color GroupHeaderBackgroundColor
            {
                get { return m_GroupHeaderBackgroundColor; }
                set { m_GroupHeaderBackgroundColor = value; }
            }

            public Color GroupHeaderTextColor
            {
                get { return m_GroupHeaderTextColor; }
                set { m_GroupHeaderTextColor = value; }
            }

            /// <summary>
            /// Background of the area above the first item that shows BackgroundHeaderText.
            /// </summary>
            public Color HeaderBackgroundColor
            {
                get { return m_HeaderBackgroundColor; }
                set { m_HeaderBackgroundColor = value; }
            }

            public Color HeaderTextColor
            {
                get { return m_HeaderTextColor; }
                set { m_HeaderTextColor = value; }
            }

            /// <summary>
            /// Line between the header area and the first item.
            /// </summary>
            public Color HeaderLineColor
            {
                get { return m_HeaderLineColor; }
                set { m_HeaderLineColor = value; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Converts a size given for 96 DPI to screen pixels.
            /// </summary>
            internal int Scale(int value)
            {
                return value * m_ScreenDPI / 96;
            }

            #endregion
        }
    }
}
