/*
 * Tests KineticListView through TestList, which records each selection change as "sel i", each
 * click as "body i" or "icon i" and each back event as "back". Keys, taps and drags are fed in as
 * events. HitAt measures what a tap at a point would click and then restores the selection, and
 * RowHeight finds the height of one item from it. Screenshot pixels are used to count group header
 * bands and to detect the empty text. The flick test pumps the message loop so the list can keep
 * scrolling after the finger lifts.
 */
using System.Drawing;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.UiCore.KineticControls;
using Xunit;

namespace symenia.Mobile.EvviDor.UiCore.Tests
{
    public class SelectionAndKeys
    {
        [Fact]
        public void UpAndDownMoveTheSelectionAndStopAtTheEnds()
        {
            TestList list = new TestList().With(3);

            // With no selection, the first Down selects item 0; the fourth Down, on the last of
            // the three items, records nothing.
            list.Press(Keys.Down);
            list.Press(Keys.Down);
            list.Press(Keys.Down);
            list.Press(Keys.Down);
            Assert.Equal(new[] { "sel 0", "sel 1", "sel 2" }, list.Calls);

            list.SelectedIndex = -1;
            // Starting from no selection, two Ups end on index 1 of the three items.
            list.Press(Keys.Up);
            list.Press(Keys.Up);
            Assert.Equal(1, list.SelectedIndex);
        }

        [Fact]
        public void ReturnClicksTheSelectedItemOnlyWhenPressedAndReleasedHere()
        {
            TestList list = new TestList().With(3);
            // This Return is pressed with nothing selected, and its calls are then cleared, so
            // only the later press is checked.
            list.Press(Keys.Return);
            list.Show(2, false);
            list.Calls.Clear();

            list.Press(Keys.Return);
            Assert.Equal(new[] { "body 2" }, list.Calls);

            list.Calls.Clear();
            // Escape raises BackClick, which TestList records as "back".
            list.Press(Keys.Escape);
            Assert.Equal(new[] { "back" }, list.Calls);
        }

        [Fact]
        public void AnIndexOutOfRangeSelectsNothingAndAnUnchangedIndexIsNoChange()
        {
            TestList list = new TestList().With(3);
            list.Show(7, false);
            Assert.Equal(-1, list.SelectedIndex);

            // Setting the same index a second time records nothing; index 3 is outside the three
            // items and selects nothing, recorded as "sel -1".
            list.SelectedIndex = 1;
            list.SelectedIndex = 1;
            list.SelectedIndex = 3;
            Assert.Equal(new[] { "sel 1", "sel -1" }, list.Calls);
        }
    }

    public class TapsAndHitTesting
    {
        [Fact]
        public void ATapSelectsTheItemUnderItThenClicksIt()
        {
            TestList list = new TestList().With(5);
            int row = list.RowHeight();

            // Tapping the middle of row 3 first selects the item and then clicks it.
            list.Tap(10, row * 3 + row / 2);
            Assert.Equal(new[] { "sel 3", "body 3" }, list.Calls);

            list.Calls.Clear();
            // Row 5 lies below the last of the five items (0 to 4), so the tap hits nothing.
            list.Tap(10, row * 5 + 2);
            Assert.Empty(list.Calls);
        }

        [Fact]
        public void OnlyTheSecondaryImageColumnOfAnItemWithOneIsTheIconArea()
        {
            TestList list = new TestList().With(2);
            list.Rows[0].SecondaryImage = new ImageData("");
            list.Show(-1, false);
            int row = list.RowHeight();

            // HitAt counts icon clicks too, so both points report item 0.
            Assert.Equal(new[] { 0, 0 }, new[] { list.HitAt(list.Width - 2, 2), list.HitAt(list.Width / 2, 2) });
            list.Tap(list.Width - 2, 2);
            list.Tap(list.Width / 2, 2);
            list.Tap(list.Width - 2, row + 2);
            // Only item 0 has a secondary image: its right edge gives "icon 0", and item 1's right
            // edge is an ordinary body click. The middle tap on item 0 records no "sel" because it
            // is already selected.
            Assert.Equal(new[] { "sel 0", "icon 0", "body 0", "sel 1", "body 1" }, list.Calls);

            // With the base handling, a tap on the icon area ends in a body click.
            list.DefaultSecondaryClick = true;
            list.Calls.Clear();
            list.Tap(list.Width - 2, 2);
            Assert.Equal(new[] { "sel 0", "body 0" }, list.Calls);
        }

        [Fact]
        public void GroupHeadersPrecedeEachRunOfAGroupAndAreNotItems()
        {
            // Groups A, A, B, none, B, B give three header bands: before A, before B, and before B
            // again after the item with no group.
            TestList list = new TestList().With(6, "A", "A", "B", null, "B", "B");
            list.Settings.GroupHeaderBackgroundColor = Color.Magenta;

            // y = 2 falls on the first group header, which is not an item.
            Assert.Equal(-1, list.HitAt(2));
            Assert.Equal(3, CountRuns(list.CreateScreenShot(), Color.Magenta));
        }

        /// <summary>
        /// Scans the rightmost pixel column from top to bottom and counts each stretch of pixels
        /// whose ARGB value exactly equals the colour.
        /// </summary>
        internal static int CountRuns(Bitmap shot, Color color)
        {
            int runs = 0;
            bool inRun = false;
            for (int y = 0; y < shot.Height; y++)
            {
                bool match = shot.GetPixel(shot.Width - 1, y).ToArgb() == color.ToArgb();
                if (match && !inRun) { runs++; }
                inRun = match;
            }
            return runs;
        }
    }

    public class Scrolling
    {
        [Fact]
        public void ScrollItemIntoViewScrollsTheLeastThatShowsTheItem()
        {
            TestList list = new TestList().With(30);
            int row = list.RowHeight();

            list.ScrollItemIntoView(29);
            // Both the bottom pixel and the pixel one row height above it hit item 29, so the
            // whole item is visible at the bottom.
            Assert.Equal(29, list.HitAt(list.Height - 1));
            Assert.Equal(29, list.HitAt(list.Height - row));

            // Item 28 is already visible, so nothing scrolls.
            list.ScrollItemIntoView(28);
            Assert.Equal(29, list.HitAt(list.Height - 1));

            list.ScrollItemIntoView(0);
            Assert.Equal(0, list.HitAt(0));
        }

        [Fact]
        public void KeysKeepTheSelectedItemInView()
        {
            TestList list = new TestList().With(30);
            // Thirty Downs select items 0 to 29 in turn, and the view follows the selection.
            for (int i = 0; i < 30; i++) { list.Press(Keys.Down); }

            Assert.Equal(29, list.HitAt(list.Height - 1));
        }

        [Fact]
        public void DraggingMovesTheItemsWithTheFingerAndDoesNotClick()
        {
            TestList list = new TestList().With(30);
            int row = list.RowHeight();

            // Dragging up from 5 rows to 1 row moves the content up 4 rows, so item 4 is at the
            // top; the pause before release stops the scroll.
            list.Drag(row * 5, row, false);
            Assert.Empty(list.Calls);
            Assert.Equal(4, list.HitAt(1));
        }

        [Fact]
        public void AFlickKeepsScrollingAndATouchOnlyStopsIt()
        {
            TestList list = new TestList().With(60);
            int row = list.RowHeight();

            list.Drag(row * 5, row * 2, true);
            // This tap only stops the flick; it neither selects nor clicks.
            list.Tap(10, 1);
            Assert.Empty(list.Calls);
            int stopped = list.HitAt(1);

            list.Drag(row * 5, row * 2, true);
            // The condition never turns true, so the loop runs for the full second while the flick
            // keeps scrolling.
            TestList.PumpUntil(() => false, 1000);
            // The drag itself moves 3 rows (5 to 2); landing more than 3 rows past the stopping
            // point shows that the scroll continued after release.
            Assert.True(list.HitAt(1) > stopped + 3);
        }

        [Fact]
        public void NewItemsStartAtTheTopUnlessTheScrollPositionIsKept()
        {
            TestList list = new TestList().With(30);
            list.ScrollItemIntoView(29);
            int top = list.HitAt(1);

            // Keeping the scroll position leaves the same item at the top; without it the list
            // returns to item 0.
            list.Show(-1, true);
            Assert.Equal(top, list.HitAt(1));

            list.Show(-1, false);
            Assert.Equal(0, list.HitAt(1));
        }

        [Fact]
        public void TheHeaderIsShownAboveTheFirstItemUntilAKeyMovesTheSelection()
        {
            TestList list = new TestList().With(30);
            list.BackgroundHeaderText = "News";
            list.ShowWithHeader();

            // The header is drawn above item 0, so the top pixel hits no item until Down moves the
            // selection.
            Assert.Equal(-1, list.HitAt(1));
            list.Press(Keys.Down);
            Assert.Equal(0, list.HitAt(1));
        }
    }

    public class ItemsAndEmptyText
    {
        [Fact]
        public void AnEmptyListShowsItsEmptyText()
        {
            TestList list = new TestList().With(0);
            // The empty text is drawn in the secondary text colour, which is set to red so it can
            // be found among the pixels.
            list.Settings.ListItemSecondaryTextColor = Color.Red;

            Assert.True(RedPixels(list.CreateScreenShot()) > 0);

            // An empty EmptyText draws nothing.
            list.EmptyText = string.Empty;
            Assert.Equal(0, RedPixels(list.CreateScreenShot()));

            list.EmptyText = "Nothing here";
            // With one item present, the empty text is not drawn, and the item's secondary text is
            // cleared so it adds no red either.
            list.With(1);
            list.Rows[0].SecondaryText = null;
            list.Show(-1, false);
            Assert.Equal(0, RedPixels(list.CreateScreenShot()));
        }

        [Fact]
        public void UpdateItemReplacesOneItemAndRefreshListRebuildsThemAll()
        {
            TestList list = new TestList().With(3, "A");
            list.Settings.GroupHeaderBackgroundColor = Color.Magenta;
            // Item 1 becomes group B, giving groups A, B, A and so three header bands; the update
            // at index 9, beyond the three items, leaves the count at three.
            list.Update(new KineticListView.ListViewItemData { Group = "B" }, 1);
            list.Update(new KineticListView.ListViewItemData { Group = "B" }, 9);
            Assert.Equal(3, TapsAndHitTesting.CountRuns(list.CreateScreenShot(), Color.Magenta));

            list.Rows.RemoveAt(2);
            list.Show(1, false);
            list.Rows.RemoveAt(1);
            // Index 1 was selected, and only one item remains after the rebuild, so nothing is
            // selected.
            list.RefreshList();
            Assert.Equal(1, list.ItemCount);
            Assert.Equal(-1, list.SelectedIndex);
        }

        private static int RedPixels(Bitmap shot)
        {
            int count = 0;
            for (int x = 0; x < shot.Width; x++)
            {
                for (int y = 0; y < shot.Height; y++)
                {
                    Color c = shot.GetPixel(x, y);
                    // The loose thresholds count pixels close to red, not only pixels that are
                    // exactly red.
                    if (c.R > 180 && c.G < 120 && c.B < 120) { count++; }
                }
            }
            return count;
        }
    }
}
