/*
 * Shows the child feeds of a root feed, filtered by the active category, as an owner-drawn list
 * where each row has an icon, status badges, a name that is bold when the feed has unread items,
 * and a subtitle giving update or download progress. SetRootFeed clears and refills Items, and the
 * overloads then restore a selection. Pressing Enter starts a 700 ms timer: releasing the key
 * first raises Select, while holding it until the timer fires opens the category panel. Left and
 * Right raise Navigation. Track add and delete events from the repository are marshalled to the UI
 * thread and cause a repaint.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using symenia.Mobile.EvviDor.Objects;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.GraphicsAPI;
using static symenia.Mobile.EvviDor.Objects.Helpers;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using symenia.Mobile.EvviDor.Controls;

namespace symenia.Mobile.EvviDor.Controls
{
	#region FeedsView
	/// <summary>
	/// This is the main View class for RSS Feeds
	/// this View manages the displaying of feedheads,
	/// as well as handling navigation between Feeds 
	/// or virtual Feeds (Category)
	/// </summary>
	internal class FeedsView : OwnerDrawnList<Feed>, IView
	{
		/// <summary>
		/// Used both to measure the row height in the constructor and for the name font in OnPaint,
		/// so changing it affects layout and text together.
		/// </summary>
		protected const int FONT_SIZE = 10;
		private delegate void ReloadDelegate();
		protected Feed m_Feed = null;
		/// <summary>
		/// Set only by an Enter key down in this control and cleared on every key up and when the
		/// category timer fires, so a key up whose press did not start here, or that follows the
		/// category list opening, selects nothing.
		/// </summary>
		protected bool m_IsLocalKeyUp = false;
		
		#region Events
		private FeedSelectedEvent m_FeedSelected;
		/// <summary>
		/// MethodImplOptions.Synchronized on instance accessors locks on the instance, so
		/// concurrent subscribe and unsubscribe calls cannot lose a handler.
		/// </summary>
		public event FeedSelectedEvent Select {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { m_FeedSelected = (FeedSelectedEvent) System.Delegate.Combine(m_FeedSelected, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { m_FeedSelected = (FeedSelectedEvent) System.Delegate.Remove(m_FeedSelected, value); }
		}
		private NavigationEvent m_Navigation;
		public event NavigationEvent Navigation {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { m_Navigation = (NavigationEvent) System.Delegate.Combine(m_Navigation, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { m_Navigation = (NavigationEvent) System.Delegate.Remove(m_Navigation, value); }
		}
		#endregion
		#region OnNavigation
		/// <summary>
		/// Raises Navigation only when there are subscribers; the sender is this view.
		/// </summary>
		private void OnNavigation(NavigationDirection i_direction)
		{
			if (m_Navigation != null)
			{
				m_Navigation(this, i_direction);
			}
		}
		#endregion
		
		private readonly CategoryPanel  m_CategoryPanel = new CategoryPanel();
		/// <summary>
		/// Enabled on Enter key down and disabled on any key up, so it ticks only when Enter is
		/// held past its interval.
		/// </summary>
		private readonly Timer m_EnterTimer = new Timer();
		/// <summary>
		/// Constructs a new instance
		/// </summary>
		/// <param name="supportCategories">Whether the category list can be shown
		/// by holding down the Enter key.</param>
		public FeedsView(bool supportCategories)
		{
			using (Graphics g = this.CreateGraphics())
			{
				using (Font font = new Font(this.Font.Name,FONT_SIZE, FontStyle.Bold))
				{
					// The row fits two text lines, the name and the subtitle: for example, a
					// measured height of 14 becomes (int)15.4 = 15, and ItemHeight becomes 30.
					int nFontHeight = (int)(g.MeasureString("A", font).Height*1.10);
					this.ItemHeight = nFontHeight*2;
				}
			}
			
			// These are static repository events, so the handler may be called from another
			// thread; OnTrackCountChanged marshals itself onto the UI thread.
			FeedRepository.TrackDeleted += new CoreHelper.TrackDeletedEvent(this.OnTrackCountChanged);
			FeedRepository.TrackAdded += new CoreHelper.TrackAddedEvent(this.OnTrackCountChanged);
			
			if (supportCategories)
			{
				this.m_EnterTimer.Tick += new EventHandler(OnShowCategoryList);
				this.m_EnterTimer.Interval = 700;
				this.BuildCategoryPanel();
				// Feed icons are sized square to the row height so they fill the row vertically.
				FeedImageList.Initialize(new Size(this.ItemHeight, this.ItemHeight));
			}
		}
		#region SelectedFeed
		public Feed SelectedFeed
		{
			get 
			{ 
				// Returns null both when nothing is selected and when the index lies outside the
				// current Items.
				if (this.SelectedIndex >= 0 && this.SelectedIndex < this.Items.Count)
					return (this.Items[this.SelectedIndex] as Feed);
				return null; 
			}
			set 
			{ 
				// A null value, or a feed not in the list, falls back to the first item; an empty
				// list gives -1.
				int nIndex = -1;
				if (this.Items.Count > 0)
				{
					if (value != null)
						nIndex = this.Items.IndexOf(value);
					if (nIndex == -1)
						nIndex = 0;
				}
				this.SelectedIndex = nIndex;
				this.EnsureVisible(this.SelectedIndex);
			}
		}
		#endregion
		#region Feed
		public Feed Feed
		{
			get { return this.m_Feed; }
			// Rebuilding through SetRootFeed with the current index keeps the selection at roughly
			// the same position after a refilter; Reload depends on this.
			set { this.SetRootFeed(value, this.SelectedIndex); }
		}
		#endregion
		#region OnEmptyText
		public override string OnEmptyText
		{
			get 
			{
				// Chooses between the two empty messages by a reference comparison with the
				// all-feeds category.
				if (Configuration.ActiveFeedCategory == CategoryManager.AllFeeds)
					return Properties.Resources.FeedViewIsEmpty;
				return Properties.Resources.FeedViewCategoryIsEmpty;
			}
		}
		#endregion
		#region Title
		public string Title
		{
			get
			{
				if (this.Feed == null || this.Feed.ParentFeed == null)
					return Configuration.ActiveFeedCategory.Name+" ("+this.Items.Count.ToString()+")";
				return this.Feed.ParentFeed.Name;
			}
		}
		#endregion
		#region ViewMenu
		public MainMenu ViewMenu { get { return MenuManager.GetMenu(ViewNames.Feeds); } }
		#endregion
		#region OnAfterDeactivate
		public void OnAfterDeactivate()
		{
		}
		#endregion
		#region OnAfterActivate
		public void OnAfterActivate()
		{
		}
		#endregion
		#region OnBeforeActivate
		public void OnBeforeActivate()
		{
			this.Focus();
		}
		#endregion
		#region CreateScreenShot
		public Bitmap CreateScreenShot()
		{
			return GraphicsHelper.CreateControlSnapshot(this);
		}
		#endregion
		#region Clear
		public void Clear()
		{
			this.m_Feed = null;
			this.Items.Clear();
			this.SelectedIndex = -1;
			this.Refresh();
		}
		#endregion
		#region Reload
		public void Reload()
		{
			// When called off the UI thread, the method runs itself again on the master form's
			// thread through Invoke, then returns.
			if (Master.MasterForm.InvokeRequired)
			{
				Master.MasterForm.Invoke(new ReloadDelegate(this.Reload));
				return;
			}
			if (this.Feed == null)
				return;
			// Assigning the feed to itself goes through the setter, which refilters Items and
			// restores the selection by index.
			this.Feed = this.Feed;
		}
		#endregion

		#region SetRootFeed(Feed root, int selectedIndex)
		public void SetRootFeed(Feed root, int selectedIndex)
		{
			this.SetRootFeed(root);
			if (this.Items.Count > 0)
			{
				// Out-of-range indexes are clamped. With 5 items, an index of 7 selects item 4 and
				// an index of -1 selects item 0.
				if (selectedIndex >= 0 && selectedIndex < this.Items.Count)
					this.SelectedFeed = this.Items[selectedIndex];
				else if (selectedIndex >= this.Items.Count)
					this.SelectedFeed = this.Items[this.Items.Count-1];
				else
					this.SelectedFeed = this.Items[0];
			}
			else
				this.SelectedFeed = null;
		}
		#endregion
		#region SetRootFeed(Feed root, Feed selected)
		public void SetRootFeed(Feed root, Feed selected)
		{
			this.SetRootFeed(root);
			this.SelectedFeed = selected;
		}
		#endregion
		#region SetRootFeed
		public void SetRootFeed(Feed root)
		{
			// With a null root the list is left empty and the title is not refreshed. The
			// selection is not reset here; the overloads set it afterwards.
			this.m_Feed = root;
			this.Items.Clear();
			if (root == null)
				return;
			
			this.FilterByCategory();
			// Re-runs the resize path, including the base class handling, after the item count
			// changed.
			this.OnResize(null);
			ViewManager.RefreshTitle();
		}
		#endregion
		#region ShowCategoryList
		public void ShowCategoryList()
		{
			this.m_CategoryPanel.ShowList();
		}
		#endregion
		#region GetNextUnreadFeed
		public Feed GetNextUnreadFeed()
		{
			if (this.SelectedIndex >= 0 && this.Items.Count > 0)
			{
				// Searches forward with wrap-around, starting after the selection and stopping on
				// reaching it, so the selected feed itself is never returned. With 4 items and
				// item 3 selected, the search checks 0, 1, 2.
				int index = (this.SelectedIndex==this.Items.Count-1) ? 0 : this.SelectedIndex+1;

					while (index != this.SelectedIndex)
					{
						if (this.Items[index].HasUnreadItems)
							return this.Items[index];
						index++;
						if (index == this.Items.Count)
							index = 0;
					}
			}
			return null;
		}
		#endregion
		#region GetNextFeed
		public Feed GetNextFeed()
		{
			// With no selection (-1) and at least one item, this returns item 0; an empty list
			// returns null.
			if (this.SelectedIndex < this.Items.Count-1)
				return this.Items[this.SelectedIndex+1];
			return null;
		}
		#endregion
		#region GetPreviousFeed
		public Feed GetPreviousFeed()
		{
			if (this.SelectedIndex > 0)
				return this.Items[this.SelectedIndex-1];
			return null;
		}
		#endregion

		#region FilterByCategory()
		protected virtual void FilterByCategory()
		{
			// Keeps the child feeds that are in the active category, in their original order. The
			// method is virtual so derived views can filter differently.
			this.Items.AddRange(this.m_Feed.Feeds.FindAll(new Predicate<Feed>(CategoryManager.IsInActiveCategory)));
		}
		#endregion
		#region BuildCategoryPanel
		protected void BuildCategoryPanel()
		{
			this.Controls.Add(this.m_CategoryPanel);
			// Called only when categories are supported. Otherwise the panel is never added,
			// although OnResize still sizes it.
			this.m_CategoryPanel.CategorySelected += new CategoryPanel.CategorySelectedEvent(OnCategorySelected);
		}
		#endregion
		#region OnCategorySelected
		private void OnCategorySelected(FeedCategory category)
		{
			this.m_CategoryPanel.HideList();
			// Choosing null or the current category only hides the list. Otherwise the view jumps
			// back to the root feed, or reloads to refilter if it is already there.
			if (category != null && category != Configuration.ActiveFeedCategory)
			{
				Configuration.ActiveFeedCategory = category;
				if (this.Feed != FeedRepository.RootFeed)
					this.Feed = FeedRepository.RootFeed;
				else
					this.Reload();
			}
		}
		#endregion
		#region OnShowCategoryList
		protected void OnShowCategoryList(object sender, EventArgs e)
		{
			// Disabled so it fires once per press. Clearing the flag stops the coming Enter key up
			// from also opening the feed.
			this.m_EnterTimer.Enabled = false;
			this.m_IsLocalKeyUp = false;
			this.ShowCategoryList();
		}
		#endregion
		#region OnResize
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			Rectangle clientRect = this.ClientRectangle;
			// Insets the panel 20 px left and right and 10 px top and bottom: a 240x300 client
			// area gives a 200x280 panel at (20,10).
			clientRect.Inflate(-20, -10);
			this.m_CategoryPanel.Size = clientRect.Size;
			this.m_CategoryPanel.Location = clientRect.Location;
		}
		#endregion
		#region GetItemText
		protected override string GetItemText(int ItemIndex)
		{
			Feed feed = (Items[ItemIndex] as Feed);
			if (feed != null)
				return (feed.Name);
			return string.Empty;
		}
		#endregion
		#region OnKeyUp
		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Any key up stops the timer, so releasing Enter within 700 ms cancels the category
			// list.
			this.m_EnterTimer.Enabled = false;
			try
			{
				switch (e.KeyCode)
				{
					case Keys.Enter:
						// Opens the feed only if the Enter press began in this control and an item
						// is selected.
						if (this.m_FeedSelected != null && this.SelectedIndex != -1 && m_IsLocalKeyUp)
							this.m_FeedSelected(this.SelectedFeed, FeedViewType.Normal);
						e.Handled = true;
						break;
				}
				if (!e.Handled)
					base.OnKeyUp(e);
			}
			finally
			{
				// Reset in finally so the flag is cleared even if a Select handler throws.
				this.m_IsLocalKeyUp = false;
			}
		}
		#endregion
		#region OnKeyDown
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Enter:
					// Enter is consumed on key down and acted on at key up, which gives the timer
					// time to detect a long press.
					m_IsLocalKeyUp = true;
					m_EnterTimer.Enabled = true;
					e.Handled = true;
					break;
				case Keys.Left:
					this.OnNavigation(NavigationDirection.Back);
					e.Handled = true;
					break;
				case Keys.Right:
					this.OnNavigation(NavigationDirection.Forward);
					e.Handled = true;
					break;
				default: 
					break;
			}
			// Unhandled keys go first to the base list, then to the global shortcut manager.
			if (!e.Handled)
			{
				base.OnKeyDown(e);
				if (!e.Handled)
					e.Handled = ShortcutKeyManager.HandleKey(e.KeyCode);
			}
		}
		#endregion
		#region ItemClicked
		protected override void ItemClicked(int i_ItemIndex, int X, int Y, DragHelper.ClickSpeed speed)
		{
			base.ItemClicked (i_ItemIndex, X, Y, speed);
			if (this.m_FeedSelected != null && speed == DragHelper.ClickSpeed.Quick)
			{
				// A quick tap in the rightmost 60 px plays the selected feed instead of opening
				// it. Both actions require a Select subscriber.
				if (X > this.ClientRectangle.Width - 60)
				{
					CommandManager.CmdPlaySelectedFeed();
				}
				else
					this.m_FeedSelected(this.SelectedFeed, FeedViewType.Normal);
			}
		}
		#endregion
		#region OnPaint
		protected override void OnPaint(PaintEventArgs e)
		{
			// Used as the x offset of the name text: the row height plus 5, which leaves room for
			// the square icon.
			int nEntryHeight = (this.ItemHeight+5);
			System.Drawing.Image imgFeed;
			Font font, fontSmall;
			Image imgLocked = null;
			Image imgError = null;
			
			
			Graphics g = this.PrepareOffscreenGraphics();
			try
			{
				int y = 0;
				// Draws from the first visible index through DrawCount further rows, and stops
				// early at the end of Items.
				for (int i = this.VScrollBar.Value; i <= this.VScrollBar.Value + this.DrawCount; i++)
				{
					if (this.Items.Count == 0 || i > this.Items.Count-1)
						break;
					
					Feed feed = (Items[i] as Feed);
					// The row width excludes the scrollbar when it is visible, so right-aligned
					// content is not hidden behind it.
					Rectangle item = new Rectangle(0, y, (this.ClientSize.Width - (this.VScrollBar.Visible ? this.VScrollBar.Width : 0)), this.ItemHeight);

					#region DrawBackGround
					Color clrBrush;
					// The touched state takes precedence over the selected state for the
					// background and the text colour.
					if (i == this.TouchedIndex)
					{
						this.DrawItemBox(g, ItemSeparatorColor, false, true, BackColor, item);
						clrBrush = this.ForeColor;
					}
					else if (i == this.SelectedIndex)
					{
						this.DrawItemBox(g,  ItemSeparatorColor, true, false, BackColor, item);
						clrBrush = this.CalcTextColor(System.Drawing.SystemColors.MenuText);
					}
					else
					{
						clrBrush = this.ForeColor;
						this.DrawItemBox(g,  ItemSeparatorColor, false, false,  BackColor, item);
					}
					#endregion
					#region Draw Feedhead image (icon)
					switch (feed.Type)
					{
						case FeedType.Audio:
							if (feed.IsSubFeed)
								imgFeed = FeedImageList.DefaultSubAudioFolderImage;
							else
								imgFeed = FeedImageList.DefaultAudioFolderImage;
							break;
						case FeedType.Feed:
							imgFeed = FeedImageList.GetFeedImageFor(feed);
							break;
						case FeedType.Unknown:
							imgFeed = FeedImageList.GetFeedImageFor(feed);
							break;
						case FeedType.Opml:
							imgFeed = FeedImageList.DefaultOpmlImage;
							break;
						default:
							imgFeed = FeedImageList.DefaultFeedImage;
							break;
					}
					
					Rectangle rcIconRect = new Rectangle(0, y, imgFeed.Width, imgFeed.Height);
					
					g.DrawImage(imgFeed,
					            rcIconRect,
					            0,
					            0,
					            imgFeed.Width,
					            imgFeed.Height,
					            GraphicsUnit.Pixel,
					            new System.Drawing.Imaging.ImageAttributes());
					#endregion
					#region Draw Podcast Image
					int imgWidth = 0;
					
					// The badge is centred in an icon-wide slot at the right edge, shifted 3 px.
					// With a row width of 220, a feed icon of 30 and a badge of 16, left =
					// 220-30+7+3 = 200 and imgWidth = 20, which is reserved out of the name's
					// width.
					if (feed.AllowEnclosures && feed.Tracks.Count > 0)
					{
						Image imgPodcast = Properties.Resources.podcasts;
						Rectangle rcPodcastRegion = new Rectangle(
							item.Width - imgFeed.Width + ((imgFeed.Width-imgPodcast.Width)/2)+3,
							item.Top+2,
							imgPodcast.Width,
							imgPodcast.Height);
						
						imgWidth = item.Width-rcPodcastRegion.Left;
						
						System.Drawing.Imaging.ImageAttributes imgPodcastAttributes = new System.Drawing.Imaging.ImageAttributes();
						// White pixels of the badge are treated as transparent.
						imgPodcastAttributes.SetColorKey(Color.White, Color.White);
						
						g.DrawImage(imgPodcast,
						            rcPodcastRegion,
						            0,
						            0,
						            imgPodcast.Width,
						            imgPodcast.Height,
						            GraphicsUnit.Pixel,
						            imgPodcastAttributes);
					}
					#endregion
					#region Draw Lock Image
					
					if (!feed.CanDeleteTracks)
					{
						imgLocked = Properties.Resources.locked;
						System.Drawing.Imaging.ImageAttributes imgLockedAttributes = new System.Drawing.Imaging.ImageAttributes();
						imgLockedAttributes.SetColorKey(Color.White, Color.White);
						
						// The lock badge sits in the bottom-left corner of the feed icon.
						Rectangle rcLockedRegion = new Rectangle(
							rcIconRect.Left,
							rcIconRect.Bottom - imgLocked.Height,
							imgLocked.Width,
							imgLocked.Height);
						
						g.DrawImage(imgLocked,
						            rcLockedRegion,
						            0,
						            0,
						            imgLocked.Width,
						            imgLocked.Height,
						            GraphicsUnit.Pixel,
						            imgLockedAttributes);
						
					}
					#endregion
					#region Draw Title & Subtitle
					#region Title
					font = new Font(this.Font.Name, FONT_SIZE, ((feed.HasUnreadItems) ? FontStyle.Bold : FontStyle.Regular)); 
					
					// The name starts past the icon and is narrowed by any podcast badge width.
					Rectangle rcName = new Rectangle(nEntryHeight, y, (item.Width-(nEntryHeight+imgWidth)), this.ItemHeight);
					
					string strName = feed.Name;

					// Names are cut to 30 characters on controls 240 px wide or less, and to 55
					// characters otherwise, with "..." appended.
					if (this.Width <= 240 && strName.Length > 30) {
						strName = strName.Substring(0, 30) + "...";
					}
					else if (this.Width > 240 && strName.Length > 55) {
						strName = strName.Substring(0, 55) + "...";
					}

					using (Brush nameBrush = new SolidBrush(clrBrush))
						g.DrawString(strName, font, nameBrush, rcName);
					#endregion
					#region Updated Date
					System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
					sf.Alignment = System.Drawing.StringAlignment.Far;
					sf.LineAlignment = System.Drawing.StringAlignment.Far;
					
					// The subtitle is drawn in the row inset by 6 px and 2 px, with Far alignment
					// on both axes, which places it at the bottom right.
					item.Inflate(-6, -2);
					fontSmall = new Font(this.Font.Name, 8, FontStyle.Regular);
					
					if (feed.UpdateFailed || feed.DownloadFailed)
					{
						imgError = Properties.Resources.warn;
						
						System.Drawing.Imaging.ImageAttributes imgErrorAttributes = new System.Drawing.Imaging.ImageAttributes();
						// The warning image uses black as its transparent colour and sits in the
						// bottom-right corner of the icon.
						imgErrorAttributes.SetColorKey(Color.Black, Color.Black);
						
						Rectangle rcErrorRegion = new Rectangle(
							rcIconRect.Right-imgError.Width-1,
							rcIconRect.Bottom-imgError.Height-1,
							imgError.Width,
							imgError.Height);
						
						g.DrawImage(imgError,
						            rcErrorRegion,
						            0,
						            0,
						            imgError.Width,
						            imgError.Height,
						            GraphicsUnit.Pixel,
						            imgErrorAttributes);
					}
					string strSubtitle = null;
					// Only the first matching case sets the subtitle: this feed updating, this
					// feed downloading, pending downloads, a leaf feed with a download path, a
					// feed with sub-feeds, then the date alone.
					if (RssFeedUpdateManager.IsUpdating && RssFeedUpdateManager.CurrentFeed == feed)
					{
						
						// An unknown total size (0 or less) shows the bytes received so far;
						// otherwise it shows the percentage of the total.
						if (feed.UpdateSize <= 0)
							strSubtitle = string.Format("Updating {0}...",	 (feed.UpdatedPortion > 0) ? CoreHelper.GetFileLengthAsString(feed.UpdatedPortion) : string.Empty);
						else
							strSubtitle = string.Format("Updating {0}% of {1}...",	 feed.UpdatePercent, CoreHelper.GetFileLengthAsString(feed.UpdateSize));
					}
					else if (EnclosureDownloadManager.IsDownloading && EnclosureDownloadManager.CurrentFeed == feed)
					{
						// The +1 makes the count one-based for the enclosure in progress: with 2
						// done of 5, this reads "Downloading 3 of 5...".
						strSubtitle = string.Format("Downloading {0} of {1}...", feed.NumDownloadedEnclosures+1, feed.NumEnclosuresAvailableForDownload);
					}
					else if (EnclosureDownloadManager.IsDownloading && !feed.DownloadFailed && feed.NumEnclosuresAvailableForDownload > 0 && feed.NumDownloadedEnclosures == 0)
					{
						strSubtitle = string.Format("{0} Pending...", feed.NumEnclosuresAvailableForDownload);
					}
					else if (feed.DownloadPathExists && feed.Feeds.Count == 0)
					{
						//The subtitle has new download stats
						string strNew = string.Empty;
						if (feed.NumEnclosuresAvailableForDownload > 0)
						{
							if (feed.DownloadFailed)
							{
								if (feed.NumDownloadedEnclosures == 0)
									strNew = (feed.NumEnclosuresAvailableForDownload-feed.NumDownloadedEnclosures).ToString()+" Failed!   ";
								else if (feed.Tracks.Count > 0)
									strNew = string.Format("{0} of {1} New   ", feed.NumDownloadedEnclosures,  feed.NumEnclosuresAvailableForDownload);
							}
							else if (feed.NumDownloadedEnclosures > 0 && feed.Tracks.Count > 0)
								strNew = string.Format("{0} New   ", feed.NumDownloadedEnclosures);
						}
						
						// Arguments are placed in the order new stats, track count, date, giving
						// for example "2 New   7, " followed by the date.
						strSubtitle = string.Format("{2}{0} {1}", feed.Tracks.Count > 0 ? feed.Tracks.Count.ToString()+"," : string.Empty, CoreHelper.FormatDate(feed.LastModifiedDate), strNew);
					}
					else if (feed.DownloadPathExists)
					{
						strSubtitle = string.Format("{0} Feeds  {1}", feed.Feeds.Count, CoreHelper.FormatDate(feed.LastModifiedDate));
					}
					else
						strSubtitle = CoreHelper.FormatDate(feed.LastModifiedDate);
					
					
					if (strSubtitle != null)
						using (Brush subTitleBrush = new SolidBrush(clrBrush))
							g.DrawString(strSubtitle, fontSmall, subTitleBrush, item, sf);
					#endregion
					#region Cleanup
					fontSmall.Dispose();
					font.Dispose();
					
					imgFeed.Dispose();
					if (imgLocked!=null)
						imgLocked.Dispose();
					if (imgError != null)
						imgError.Dispose();
					#endregion
					#endregion
					#region loop end
					// Each row takes ItemHeight plus 1 pixel for the separator line.
					y += (this.ItemHeight+1);
					#endregion
				}
				
				// The finished frame is copied onto the screen in one call, which is why
				// OnPaintBackground does nothing.
				e.Graphics.DrawImage(this.OffScreen,
				                     0,
				                     0);
			}
			finally
			{
				if (g != null)
					g.Dispose();
			}
			base.OnPaint (e);
		}
		#endregion
		#region OnPaintBackground
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//We will handle it in Paint!
		}
		#endregion
		#region DrawItemBox
		/// <summary>
		/// A touched row gets a solid fill, a selected row a left-to-right gradient, and other rows
		/// are filled only if their background differs from BackColor. The bottom separator line is
		/// drawn in every case.
		/// </summary>
		protected void DrawItemBox(Graphics g, Color separatorColor, bool selected, bool touched, Color ItemBackground, Rectangle rc)
		{
			if(touched)
				using(Brush brush = new SolidBrush(ItemTouchedColor))
					g.FillRectangle(brush, rc);
			else if (selected)
				GradientFill.Fill(g, rc,
				                  ItemHighLightColor1,
				                  ItemHighLightColor2,
				                  GradientFill.FillDirection.LeftToRight);
			else if (ItemBackground != BackColor)
				using(Brush brush = new SolidBrush(ItemBackground))
					g.FillRectangle(brush, rc);
			
			using(Pen pen = new Pen(separatorColor))
				g.DrawLine(pen, rc.Left, rc.Bottom, rc.Right, rc.Bottom);
		}
		#endregion
		private delegate void TrackCountChangedDelegate(Track i_track);
		/// <summary>
		/// Runs itself again on the UI thread when needed, then re-lays out and repaints. Items are
		/// not rebuilt, so only the drawn counts change.
		/// </summary>
		private void OnTrackCountChanged(Track i_track)
		{
			if (this.InvokeRequired)
			{
				TrackCountChangedDelegate deleg = new TrackCountChangedDelegate(this.OnTrackCountChanged);
				this.Invoke(deleg, new object[] { i_track });

				return;
			}

			this.OnResize(null);
			this.Refresh();
		}
		#region IView Members(Visible) 
		/// <summary>
		/// Explicit interface members forward to the Control implementations.
		/// </summary>
		bool IView.Visible 
		{
			get
			{
				return base.Visible;
			}
			set 
			{
				base.Visible = value;
			}
		}
		#endregion
		#region IView Members (Focus)
		bool IView.Focus()
		{
			return base.Focus ();
		}
		#endregion
	}
	#endregion
}
