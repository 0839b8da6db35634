/*
 * Implements a generic, scrollable list control with fixed-height rows, built on a
 * hidden-until-needed vertical scroll bar whose Value is the index of the top visible item. Mouse
 * input goes to a DragHelper, whose Touch, Click and Drag callbacks set the touched row, select a
 * row or scroll. Keys move the selection with wrap-around, and typed characters jump to the next
 * item whose text starts with them. OnResize works out rows per page, shows or hides the scroll
 * bar and recreates the off-screen bitmap. Subclasses supply ItemHeight, GetItemText and the
 * painting of items; this class paints only the empty-list message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using symenia.Mobile.EvviDor.Objects;
using symenia.Mobile.EvviDor.GraphicsAPI;

namespace symenia.Mobile.EvviDor.Controls
{
    class OwnerDrawnList<T> : Control
    {
        #region members

        /// <summary>
        /// Row height in pixels, -1 until a subclass sets it; OnResize divides by it and hit
        /// testing steps by it, so it must be positive before the control is resized.
        /// </summary>
        private int m_itemHeight = -1;
        private int m_selectedIndex = -1;
        /// <summary>
        /// Row under the finger during a touch, or -1; set by OnTouch and cleared by any click or
        /// drag.
        /// </summary>
        private int m_touchedIndex = -1;
        /// <summary>
        /// Kept separately from the scroll bar so OnResize can reserve the same width whether or
        /// not the bar is visible.
        /// </summary>
        private readonly int m_scrollWidth;

        /// <summary>
        /// Recreated by OnResize to match the client size, minus the scroll bar width when the bar
        /// is shown.
        /// </summary>
        private Bitmap m_offScreen;
        private readonly VScrollBar m_vScrollBar;
        private readonly List<T> m_Items;
        private readonly String m_OnEmptyText = "There are no items in this view";

        protected bool EnableKeyNavigation = true;
        protected bool EnableMouseNavigation = true;
        protected DragHelper m_Helper = new DragHelper();
        protected readonly Color ItemTouchedColor = Color.Gainsboro;
        protected Color ItemSeparatorColor = Color.Gray;
        protected readonly Color ItemHighLightColor1 = SystemColors.Highlight;
        protected readonly Color ItemHighLightColor2 = SystemColors.InactiveCaption;
        
        #endregion

        #region constructor / instantiation

        public OwnerDrawnList()
        {

            // The scroll bar starts hidden; OnResize decides whether it is needed, and each change
            // of its Value triggers a repaint.
            m_vScrollBar = new VScrollBar();


            m_vScrollBar.Width = Helpers.SystemScrollbarWidth;
            m_scrollWidth = m_vScrollBar.Width;
            m_vScrollBar.Parent = this;
            m_vScrollBar.Visible = false;
            m_vScrollBar.SmallChange = 1;
            m_vScrollBar.ValueChanged += new EventHandler(ScrollValueChanged);

            m_Items = new List<T>();
            BackColor = Color.FromArgb(224, 236, 253);

            // Raw mouse events are forwarded to the DragHelper, which reports back through the
            // Click, Drag and Touch callbacks wired below.
            MouseDown += new MouseEventHandler(m_Helper.OnMouseDown);
            MouseUp += new MouseEventHandler(m_Helper.OnMouseUp);
            MouseMove += new MouseEventHandler(m_Helper.OnMouseMove);
            m_Helper.Click += new DragHelper.ClickedEvent(OnMouseClicked);
            m_Helper.Drag += new DragHelper.DragEvent(OnDrag);
            m_Helper.Touch += new DragHelper.MouseTouchEvent(OnTouch);
        }

        #endregion

        #region properties

        public int TouchedIndex
        {
            get { return m_touchedIndex; }
            protected set { m_touchedIndex = value; }
        }
        protected Bitmap OffScreen
        {
            get { return m_offScreen; }
        }

        protected VScrollBar VScrollBar
        {
            get { return m_vScrollBar; }
        }
       
        protected virtual int ItemHeight
        {
            get { return m_itemHeight; }
            set { m_itemHeight = value; }
        }

        /// <summary>
        /// Number of rows from the top item to the end of the page, cut short on the last page.
        /// Example: with 20 items (Maximum 19) and LargeChange 5, Value 17 gives 19 - 17 + 1 = 3,
        /// while Value 10 gives 5.
        /// </summary>
        protected int DrawCount
        {
            get
            {
                if (m_vScrollBar.Value + m_vScrollBar.LargeChange > m_vScrollBar.Maximum)
                {
                    return m_vScrollBar.Maximum - m_vScrollBar.Value + 1;
                }
                else
                {
                    return m_vScrollBar.LargeChange;
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual String OnEmptyText
        {
            get { return m_OnEmptyText; }
        }


        [System.ComponentModel.Browsable(false)]
        public int SelectedIndex
        {
            get { return m_selectedIndex; }
            // Raises SelectedIndexChanged on every assignment, even when the value is unchanged.
            protected set
            {
                m_selectedIndex = value;
                if (SelectedIndexChanged != null)
                {
                    SelectedIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        public List<T> Items
        {
            get { return m_Items; }
        }

        #endregion

        #region Events

        public event EventHandler SelectedIndexChanged;

        public event EventHandler BackClick;

        #endregion

        #region members

        /// <summary>
        /// Scrolls only when the index is off the page. Example: Value 5, DrawCount 5 and index 12
        /// give 12 &gt;= 10, so Value becomes 12 - 5 + 1 = 8 and rows 8 to 12 show. Negative
        /// indexes skip scrolling but still repaint.
        /// </summary>
        public void EnsureVisible(int index)
        {
            if (index >= 0)
            {
                if (index < m_vScrollBar.Value)
                {
                    m_vScrollBar.Value = index;
                }
                else if (index >= m_vScrollBar.Value+ DrawCount)
                {
                    m_vScrollBar.Value = index - (DrawCount) + 1;
                }
            }
            Refresh();
            if (Visible)
            {
                Focus();
            }
        }


        /// <summary>
        /// The base paint draws only the empty-list message; rows are drawn by overriding classes.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            OnPaintEmptyList(e);
        }

        protected void OnPaintEmptyList(PaintEventArgs e)
        {
            
            //if we contain no items then we draw a disclaimer
            if (Items.Count == 0)
            {
                using (Font font = new Font(Font.Name, 10.0f, FontStyle.Italic))
                {
                    Rectangle rect = ClientRectangle;

                    // Leaves a 10-pixel margin on every side so the wrapped message does not touch
                    // the edges.
                    rect.Inflate(-10, -10);

                    using (Brush brush = new SolidBrush(Color.Gray))
                    {
                        e.Graphics.DrawString(OnEmptyText, font, brush, rect);
                    }
                }
            }
        }
        /// <summary>
        /// Returns a Graphics over the off-screen bitmap, already filled with a white-to-gainsboro
        /// left-to-right gradient, so rows can be drawn on top before the bitmap is copied to the
        /// screen.
        /// </summary>
        protected virtual Graphics PrepareOffscreenGraphics()
        {
            Graphics g = Graphics.FromImage(OffScreen);

            GradientFill.Fill(g, ClientRectangle, Color.White, Color.Gainsboro, GradientFill.FillDirection.LeftToRight);

            return g;
        }

        #endregion

        #region Event handlers

        protected void OnTouch(MouseEventArgs e)
        {
            // Highlights the row under the touch point, or -1 if the point falls on no row.
            TouchedIndex = GetItemIndexAtCoordinates(e.X, e.Y);

            Refresh();
        }

        protected virtual void OnMouseClicked(MouseEventArgs e, DragHelper.ClickSpeed speed)
        {
            if (!EnableMouseNavigation)
            {
                return;
            }
            TouchedIndex = -1;
            // When the helper passes no event args, new ones are built from the current cursor
            // position, converted to client coordinates.
            if (e == null)
            {
                Point p = this.PointToClient(new Point(Control.MousePosition.X, Control.MousePosition.Y));

                e = new MouseEventArgs(Control.MouseButtons, 0, p.X, p.Y, 0);
            }
            int itemClicked = GetItemIndexAtCoordinates(e.X, e.Y);



            if (itemClicked != -1)
            {
                ItemClicked(itemClicked, e.X, e.Y, speed);
            }
        }

        /// <summary>
        /// Scrolls by 5, 3 or 1 times SmallChange (which is 1) for fast, medium and slow drags.
        /// Northward drags move to later items and all other directions move to earlier ones,
        /// clamped to the scroll range.
        /// </summary>
        private void OnDrag(DragHelper.DragDirection direction, DragHelper.DragSpeed speed)
        {
            int increment = 0;

            TouchedIndex = -1;

            switch (speed)
            { 
                case DragHelper.DragSpeed.Fast: increment = VScrollBar.SmallChange * 5;
                    break;
                case DragHelper.DragSpeed.Medium: increment = VScrollBar.SmallChange * 3;
                    break;
                case DragHelper.DragSpeed.Slow: increment = VScrollBar.SmallChange ;
                    break;
            }

            if (direction == DragHelper.DragDirection.N || direction == DragHelper.DragDirection.NE || direction == DragHelper.DragDirection.NW)
            {
                VScrollBar.Value = Math.Min(VScrollBar.Value + increment, VScrollBar.Maximum);
            }
            else
            {
                VScrollBar.Value = Math.Max(VScrollBar.Value - increment, VScrollBar.Minimum);
            }

        }

        /// <summary>
        /// Walks the visible rows from the top item, each ItemHeight tall and as wide as the client
        /// area minus a visible scroll bar. Example: ItemHeight 40, Value 3 and Y 90 check rows 3
        /// (0-40) and 4 (40-80), then match row 5 (80-120).
        /// </summary>
        private int GetItemIndexAtCoordinates(int X, int Y)
        {
            int currentY = 0;
            for (int i = VScrollBar.Value; i <= VScrollBar.Value + DrawCount; i++)
            {
                Rectangle itemRect = new Rectangle(0, currentY, ClientSize.Width - (VScrollBar.Visible ? VScrollBar.Width : 0), ItemHeight);

                // Stops at the end of Items, so a point below the last row returns -1.
                if (i > Items.Count - 1)
                    break;
                
                if (itemRect.Contains(X, Y))
                {
                    return i;
                }

                currentY += ItemHeight;
            }

            return -1;
        }

        protected virtual void ItemClicked(int i_ItemIndex, int X, int Y, DragHelper.ClickSpeed speed)
        {
            SelectedIndex = i_ItemIndex;

            Refresh();
        }


        protected virtual void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }

        protected void ScrollValueChanged(Object o, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Up and Down step the selection within the scroll range (0 to Items.Count - 1) and wrap
        /// at either end, then scroll the new row into view.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (EnableKeyNavigation)
            {
                switch (e.KeyCode)
                {

                    case Keys.Down:
                        if (SelectedIndex < m_vScrollBar.Maximum)
                        {
                            SelectedIndex++;
                        }
                        else
                        {
                            SelectedIndex = m_vScrollBar.Minimum;
                        } 

                        EnsureVisible(SelectedIndex);
                        e.Handled = true;
                        break;
                        
                    case Keys.Up:
                        if (SelectedIndex > m_vScrollBar.Minimum)
                        {
                            SelectedIndex--;

                            
                        }
                        else{
                            SelectedIndex = m_vScrollBar.Maximum;
                        }

                        EnsureVisible(SelectedIndex);
                        e.Handled = true;
                        break;
                        
                }
                
                // F9 and F8 jump to the next item starting with 'A' or 'Z'.
                if (e.KeyData == Keys.F9)
                {
                    FindNextItemStartingWith('A');
                }
                else if (e.KeyData == Keys.F8)
                {
                    FindNextItemStartingWith('Z'); 
                }
            }

            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Character 27 is Escape; it raises BackClick with null event args.
            if (e.KeyChar == 27)
            {
                e.Handled = true;
                if (BackClick != null)
                {
                    BackClick(this, null);
                }
            }

            // Runs for every character, Escape included, so typing jumps to a matching item.
            FindNextItemStartingWith(e.KeyChar);

          
        }


        protected override void OnResize(EventArgs e)
        {
            // Whole rows that fit on one page, e.g. 300 / 40 = 7.
            int iItemsPerPage = ClientSize.Height / ItemHeight;

            m_vScrollBar.Bounds = new Rectangle(ClientSize.Width - m_scrollWidth,
                0, m_scrollWidth, ClientSize.Height);
            if (m_offScreen != null)
            {
                m_offScreen.Dispose();
            }
            try
            {
                // The scroll bar is shown only when the items do not fit on one page; otherwise a
                // page holds every item.
                if (m_Items.Count > iItemsPerPage)
                {
                    m_vScrollBar.Visible = true;
                    m_vScrollBar.LargeChange = iItemsPerPage;
                    m_offScreen = new Bitmap(base.ClientSize.Width - m_scrollWidth, base.ClientSize.Height);
                }
                else
                {
                    m_vScrollBar.Visible = false; m_vScrollBar.LargeChange = m_Items.Count;
                    m_offScreen = new Bitmap(base.ClientSize.Width, base.ClientSize.Height);
                }
            }
            catch (OutOfMemoryException ex)
            {
                Helpers.NotifyOutOfMemory(ex);
            }
            // Maximum is the last item index, so Value ranges over possible top rows; in this
            // class it and LargeChange change only here, so edits to Items take effect on the next
            // resize.
            m_vScrollBar.Maximum = m_Items.Count - 1;

        }

        #endregion

        /// <summary>
        /// Chooses black or white text by summing the RGB channels of the background, e.g.
        /// (200,200,200) sums to 600 and gives black, (0,0,128) sums to 128 and gives white;
        /// Color.Empty gives black.
        /// </summary>
        protected Color CalcTextColor(Color backgroundColor)
        {
            if (backgroundColor.Equals(Color.Empty)) 
                return Color.Black;


            int brightnessLimit = (int)backgroundColor.R + (int)backgroundColor.G + (int)backgroundColor.B;

            if (brightnessLimit > 256)
                return Color.Black;
            else
                return Color.White;
        }

        /// <summary>
        /// Cyclic type-ahead search: checks each item after the current one, wraps to 0, and checks
        /// the starting item last. It selects and scrolls to the first item whose text starts with
        /// the key or with its alternative from Helpers.GetAlternativeKey, ignoring case.
        /// </summary>
        protected bool FindNextItemStartingWith(char keyChar)
        {
            if (Items.Count == 0)
                return false;

            // With no selection, index 0, or an index beyond Items, the search starts from 0, so
            // item 0 is tried last.
            int i, count = SelectedIndex <= 0 || m_selectedIndex >= Items.Count ? 0 : SelectedIndex;

            i = count;
            do
            {

                count++;

                if (count > Items.Count - 1)
                {
                    count = 0;
                }

                if (GetItemText(count).StartsWith(keyChar.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    SelectedIndex = count;

                    EnsureVisible(SelectedIndex);
                    return true;
                }
                else if (GetItemText(count).StartsWith(Helpers.GetAlternativeKey(keyChar).ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    SelectedIndex = count;

                    EnsureVisible(SelectedIndex);
                    return true;
                }
            
            }while (count != i);

            return false;
        }

        /// <summary>
        /// Text used by type-ahead search; subclasses override it to return each item's text.
        /// </summary>
        protected virtual String GetItemText(int ItemIndex)
        {
            return String.Empty;
        }
    }
}
