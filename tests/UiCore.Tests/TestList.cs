using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.UiCore;
using symenia.Mobile.EvviDor.UiCore.KineticControls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace symenia.Mobile.EvviDor.UiCore.Tests
{
    /// <summary>
    /// A list of plain items driven the way the app's views are: through the protected members,
    /// key events and mouse events. It records the calls it gets.
    /// </summary>
    internal class TestList : KineticListView
    {
        public readonly List<string> Calls = new List<string>();
        public List<ListViewItemData> Rows = new List<ListViewItemData>();
        public string EmptyText = "Nothing here";
        public bool DefaultSecondaryClick;

        public TestList()
        {
            Size = new Size(240, 300);
            BackClick += delegate { Calls.Add("back"); };
        }

        protected override string IfEmptyText
        {
            get { return EmptyText; }
        }

        protected override List<ListViewItemData> BuildNativeControlItems()
        {
            return Rows;
        }

        protected override void OnItemBodyClicked(int index)
        {
            Calls.Add("body " + index);
        }

        protected override void OnSecondaryIconClicked(int index)
        {
            if (DefaultSecondaryClick)
            {
                base.OnSecondaryIconClicked(index);
            }
            else
            {
                Calls.Add("icon " + index);
            }
        }

        protected override void OnSelectionChanged(int target)
        {
            base.OnSelectionChanged(target);
            Calls.Add("sel " + target);
        }

        /// <summary>Shows count items; groups[i % groups.Length] is item i's group.</summary>
        public TestList With(int count, params string[] groups)
        {
            Rows = new List<ListViewItemData>();
            for (int i = 0; i < count; i++)
            {
                Rows.Add(new ListViewItemData { PrimaryText = "Item " + i, SecondaryText = "second", Group = groups.Length > 0 ? groups[i % groups.Length] : null });
            }
            SetItems(Rows, -1, false);
            Calls.Clear();
            return this;
        }

        public void Show(int selected, bool preserveScroll) { SetItems(Rows, selected, preserveScroll); }
        public void ShowWithHeader() { SetItemsAndShowHeader(Rows); }
        public void Update(ListViewItemData item, int index) { UpdateItem(item, index); }

        public void Press(Keys key)
        {
            OnKeyDown(new KeyEventArgs(key));
            OnKeyUp(new KeyEventArgs(key));
        }

        public void Tap(int x, int y)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        /// <summary>Drags from y0 to y1; a pause before the release makes it a stop, not a flick.</summary>
        public void Drag(int y0, int y1, bool flick)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 50, y0, 0));
            for (int i = 1; i <= 4; i++)
            {
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 50, y0 + (y1 - y0) * i / 4, 0));
            }
            Thread.Sleep(flick ? 0 : 150);
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 50, y1, 0));
        }

        /// <summary>Index of the item a tap at y clicks (-1: none), leaving no trace.</summary>
        public int HitAt(int x, int y)
        {
            int selected = SelectedIndex;
            Calls.Clear();
            Tap(x, y);
            string click = Calls.Find(c => c.StartsWith("body") || c.StartsWith("icon"));
            SelectedIndex = selected;
            Calls.Clear();
            return click == null ? -1 : int.Parse(click.Substring(5));
        }

        public int HitAt(int y) { return HitAt(10, y); }

        /// <summary>Height of an item: the first y at which item 1 is hit in a list without groups.</summary>
        public int RowHeight()
        {
            int y = 0;
            while (HitAt(y) != 1) { y++; }
            return y;
        }

        public static void PumpUntil(System.Func<bool> done, int milliseconds)
        {
            int end = System.Environment.TickCount + milliseconds;
            while (!done() && System.Environment.TickCount < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }
    }
}
