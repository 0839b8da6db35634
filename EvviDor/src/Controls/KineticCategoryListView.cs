/*
 * Shows a list of feed categories and reports the user's choice through the Select event. On
 * activation it copies the categories from CategoryManager into its own CategoryList, turns each
 * one into a ListViewItemData row and hands the rows to the KineticListView base, together with
 * the index of the active category. Return or tapping a row raises Select with the selected
 * category. Left, Right and the back key clear the selection first, so Select then receives null.
 * The CustomizedFor mode decides whether rows get an arrow image and bold text for unread feeds.
 */
namespace symenia.Mobile.EvviDor.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using symenia.Mobile.EvviDor.FeedCore;
	using symenia.Mobile.EvviDor.FeedCore.Helpers;
	using symenia.Mobile.EvviDor.Objects;
	using static symenia.Mobile.EvviDor.Objects.Helpers;
	using symenia.Mobile.EvviDor.UiCore.KineticControls;

	internal class KineticCategoryListView : KineticListView, IView 
	{
		#region Constructors

		public KineticCategoryListView()
		{
		}
		
		#endregion

		#region Overridables

		protected override void OnCustomizeControlSettings(ListViewSettings settings)
		{
			// No primary icon column is reserved, since the rows built here never set
			// PrimaryImage.
			settings.PrimaryIconWidth = 0;
			settings.ListItemBackgroundColorOdd = Color.Gainsboro;
			settings.ListItemBackgroundColorEven = Color.LightGray;
			settings.ListItemSecondaryTextColor = Color.DarkGray;
		}
		
		#endregion

		#region Properties

		public symenia.Mobile.EvviDor.FeedCore.Helpers.CategoryList Items
		{
			get
			{
				return m_Items;
			}
        }

		public FeedCategory SelectedCategory
		{
			get
			{
				// Yields null when nothing is selected or the list is empty.
				if (SelectedIndex != -1 && m_Items.Count > 0)
				{
					return m_Items[SelectedIndex];
				}

				return null;
			}
		}
		
		#endregion

		#region Events

		public delegate void CategorySelectedEvent(FeedCategory category);
		public event CategorySelectedEvent Select;

		#endregion
		
		#region Methods

		public void SetCategories(symenia.Mobile.EvviDor.FeedCore.Helpers.CategoryList value, FeedCategory selectedCatergory)
		{
			// Clear resets SelectedIndex and empties m_Items, which Items returns, so the new
			// categories replace the old ones instead of being appended to them.
			Clear();
			Items.AddRange(value);

			// The selected category is looked up only after the new items are in place. A null
			// category, or one that is not in value, gives -1, so nothing is selected.
			base.SetItems(BuildNativeControlItems(), GetItemIndex(selectedCatergory), false);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Return:
					e.Handled = true;
					OnCategorySelected();
					break;

				case Keys.Left:
					OnCancel();
					e.Handled = true;
					break;

				case Keys.Right:
					OnCancel();
					e.Handled = true;
					break;

				case Keys.Up:
					break;

				default:
					break;
			}

			// Up and any other unhandled key fall through to the base list's own key handling.
			if (!e.Handled)
			{
				base.OnKeyDown(e);
			}
		}

		/// <summary>
		/// The empty override keeps the base key-up handling from running.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
		}

		protected override void OnBackKeyClicked()
		{
			ShortcutKeyManager.GoBackOnce(OnCancel);
		}

		/// <summary>
		/// BuiltNativeControlItem reads this mode while building rows, so changing it only shows
		/// after the rows are rebuilt, for example by Reload.
		/// </summary>
		public CustomizeFor _CustomizedFor = CustomizeFor.CategorySelection;
		
		public enum CustomizeFor
		{
			CategorySelection = 0,
			CategoryManagement = 1
		}

		public CustomizeFor CustomizedFor
		{
			get { return _CustomizedFor; }
			set { _CustomizedFor = value; }
		}

		private void OnCancel()
		{
			SelectedIndex=-1;
			OnCategorySelected();
		}

		protected override void OnItemBodyClicked(int index)
		{
			OnCategorySelected();
		}

		private void OnCategorySelected()
		{
			if (Select != null)
			{
				Select(SelectedCategory);
			}
		}
		
		public void Clear()
		{
			SelectedIndex=-1;
			m_Items.Clear();


		}
		#endregion

		#region IView impelementation

		public string Title
		{
			get
			{
				// With 5 categories the title reads "Categories (5)". With none it is "Categories"
				// followed by a trailing space.
				return String.Format ("Categories {0}",
					m_Items == null || m_Items.Count == 0 ? 
					String.Empty : 
					String.Format ("({0})",
					m_Items.Count));
			}
		}

		public MainMenu ViewMenu
		{
			get
			{
				return MenuManager.GetMenu(ViewNames.Categories);
			}
		}
		public void OnBeforeActivate()
		{
			// The list is rebuilt each time the view is about to show, with the configured active
			// category selected.
			SetCategories(
				symenia.Mobile.EvviDor.FeedCore.CategoryManager.GetCategoriesForFilter(), symenia.Mobile.EvviDor.FeedCore.Configuration.ActiveFeedCategory);
		}

		public void OnAfterDeactivate()
		{

		}
		
		public void OnAfterActivate()
		{

		}

		#endregion
		
		#region Impelementation Detail

		private readonly CategoryList m_Items = new CategoryList();
		
		protected override List<ListViewItemData> BuildNativeControlItems()
		{
			List<ListViewItemData> itemsToAdd = new List<ListViewItemData>(m_Items.Count);

			foreach (FeedCategory category in Items)
			{
				itemsToAdd.Add(BuiltNativeControlItem(category));
			}

			return itemsToAdd;
		}

		private ListViewItemData BuiltNativeControlItem(FeedCategory category)
		{
			// A category with 3 feeds shows "3 Feeds". The bold name marks unread feeds only in
			// selection mode.
			ListViewItemData item = new ListViewItemData()
			{
				PrimaryText = category.Name,
				SecondaryText = category.NumberOfFeedsInCategory + " Feeds",
				SecondaryImage = CustomizedFor == CustomizeFor.CategorySelection ? 
					FeedImageList.MoreArrowImage : null,
				BoldPrimary = CustomizedFor == CustomizeFor.CategorySelection && category.HasUnreadFeeds
			};

			return item;
		}

		public void Reload()
		{
			// Rebuilds every row from m_Items and keeps the current selection index, so changed
			// feed counts or a changed mode become visible.
			base.SetItems(BuildNativeControlItems(), base.SelectedIndex, false);
		}

		private int GetItemIndex(FeedCategory category)
		{
			int	index = -1;

			// Returns -1 for an empty list or a null category. IndexOf also gives -1 when the
			// category is absent.
			if (Items.Count > 0 && category != null)
			{
				index = Items.IndexOf(category);
			}

			return index;
		}

		#endregion
	}	
}
