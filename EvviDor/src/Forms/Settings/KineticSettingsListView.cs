/*
 * Shows settings pages as rows of a kinetic list and raises PageSelected when the user picks one.
 * SetPages clears the list, stores the pages in m_Items and builds one row per page. Reload
 * rebuilds the rows and keeps the current selection. Enter, Right arrow, a tap on a row body and
 * the Back key all go through OnPageSelected, which reports SelectedPage. Back clears the
 * selection first, so the handler gets the General fallback page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.Forms.Settings;
using symenia.Mobile.EvviDor.UiCore.KineticControls;
using symenia.Mobile.EvviDor.UiCore;
using symenia.Mobile.EvviDor.Objects;

namespace symenia.Mobile.EvviDor.Forms.Settings
{
	class KineticSettingsListView:KineticListView
	{
		public delegate void PageSelectedEvent(SettingPage page);
		public event PageSelectedEvent PageSelected;
		protected override void OnCustomizeControlSettings(ListViewSettings settings)
		{
			settings.PrimaryIconWidth = 0;
		}


		public SettingPage SelectedPage {
			get {
				// With no selection or an empty list, a fresh General page is returned so callers
				// are not handed null for "nothing selected".
				if (SelectedIndex != -1 && m_Items.Count > 0) {
					return m_Items[SelectedIndex]; 
				}

			return new SettingPage(null, null,SettingsPageHolderForm.SettingsPages.General);
			}
			set {
				// IndexOf returns -1 for a page not in m_Items, which clears the selection.
				int index = m_Items.IndexOf(value);
				if (SelectedIndex != index) {
					SelectedIndex = index;
				}
				
				ScrollItemIntoView(SelectedIndex);
			}
		}


		public void SetPages(List<SettingPage> value) {
			Clear();
			m_Items.AddRange(value);
			SetItems(BuildNativeControlItems(),0,false);
		}
		
		protected override List<ListViewItemData> BuildNativeControlItems()
		{
			var nativeItems = new List<KineticListView.ListViewItemData>(m_Items.Count);
			foreach (var page in m_Items) {
				nativeItems.Add(BuiltNativeControlItem(page));
			}

			return nativeItems;
		}

		KineticListView.ListViewItemData BuiltNativeControlItem(SettingPage page)
		{
			KineticListView.ListViewItemData data = new KineticListView.ListViewItemData()
			                                        	{
			                                        		Group="BeyondPod Settings",
			                                        		PrimaryText = page.PageName,
															SecondaryText = page.PageDescription,
															SecondaryImage = FeedImageList.MoreArrowImage
			                                        	};
			
			return data;
		}


		public void Reload()
		{
			SetItems(BuildNativeControlItems(),SelectedIndex,false);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode) {
				case Keys.Return:
					e.Handled = true;
					OnPageSelected();
					break;
				// Left is consumed with no action so the base class never sees it, while Up falls
				// through to the base handler.
				case Keys.Left:
					e.Handled = true;
					break;
				case Keys.Right:
					e.Handled = true;
					OnPageSelected();
					break;
				case Keys.Up:
					break;
			}

			if (!e.Handled)
				base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{

		}


		protected override void OnBackKeyClicked()
		{
			SelectedIndex = -1;
			OnPageSelected();
		}

		protected override void OnItemBodyClicked(int index)
		{
			OnPageSelected();
		}

		void OnPageSelected()
		{
			if (PageSelected != null)
				PageSelected(SelectedPage);
		}

		public void Clear()
		{
			SelectedIndex = -1;
			m_Items.Clear();
		}

		readonly List<SettingPage> m_Items = new List<SettingPage>();
	}
}
