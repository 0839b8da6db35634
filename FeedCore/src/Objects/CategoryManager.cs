using System;
using System.Collections.Generic;
using System.Text;

using symenia.Mobile.EvviDor.FeedCore;


namespace symenia.Mobile.EvviDor.Objects
{
	/// <summary>
	/// Encapuslates feed category management
	/// </summary>
	public static class CategoryManager
	{
		private static CategoryList	m_Categories	= new CategoryList();

		//All feeds Filter
		//----------------
		public static FeedCategory	AllFeeds		= new AllFeedsCategory();
		public static FeedCategory	Unassigned		= new CategoryNone();
		public static FeedCategory	CategoryNull	= new NullCategory();


		public const int			MAX_FEED_CATEGORIES	= 2;


		#region Access Methods

		/// <summary>
		/// Gets the available categories for filtering.
		///		Must not be stored and modified - generated each time from the
		///		registry values
		/// </summary>
		/// <returns>All categories supported for filtering</returns>
		public static CategoryList GetCategoriesForFilter()
		{
			CategoryList cl = new CategoryList();
			cl.Add(AllFeeds);				// filter all
			cl.AddRange(m_Categories);		// add all defined categories
			cl.Add(Unassigned);				// special category to filter 'uncategorized'
			return cl;
		}

		/// <summary>
		/// Gets the available categories for edit.
		///		Should not be stroed - generated each time from the
		///		registry values
		/// </summary>
		/// <returns>The list of the avalable for edit categories.</returns>
		public static CategoryList GetCategoriesForEdit()
		{
			return m_Categories;
		}

		/// <summary>
		/// Gets the categories for assignment.
		/// </summary>
		/// <returns>CategoryList for assignment</returns>
		public static CategoryList GetCategoriesForAssignment()
		{
			CategoryList categories = new CategoryList();
			categories.Add(Unassigned);
			categories.AddRange(m_Categories);
			return categories;
		}

		/// <summary>
		/// Loads the category based on the category value.
		/// </summary>
		/// <param name="categoryValue">The category value.</param>
		/// <returns>Loaded category or CategoryNull.</returns>
		public static FeedCategory GetCategoryByValue(string categoryValue)
		{
			if(string.IsNullOrEmpty(categoryValue)) return CategoryNull;
			categoryValue = categoryValue.Trim();

			if(String.Compare(Unassigned.Value, categoryValue, StringComparison.InvariantCultureIgnoreCase) == 0)
				return Unassigned;

			foreach (FeedCategory category in m_Categories) {
				if(String.Compare(category.Value, categoryValue, StringComparison.InvariantCultureIgnoreCase) == 0)
					return category;
			}

			return CategoryNull;
		}

		#endregion
		#region Methods

		/// <summary>
		/// Deletes the category.
		/// </summary>
		/// <param name="category">The category.</param>
		public static void DeleteCategory(FeedCategory category)
		{
			m_Categories.Remove(category);

			if (Configuration.ActiveFeedCategory == category)
				Configuration.ActiveFeedCategory = CategoryManager.AllFeeds;

			FeedRepository.RootFeed.Feeds.ForEach((Feed f) =>
				{
					if(f.Categories.Primary==category) f.Categories.Primary = CategoryManager.Unassigned;
					if(f.Categories.Secondary==category) f.Categories.Secondary = CategoryManager.Unassigned;
				});
		}

		/// <summary>
		/// Adds category.
		/// </summary>
		/// <param name="value">category.</param>
		public static void AddCategory(string value)
		{
			AssertCategoryValueDoesNotExist(value);
			AddCategory(new FeedCategory(value));
		}

		/// <summary>
		/// Adds the category.
		/// </summary>
		/// <param name="category">The category.</param>
		public static void AddCategory(FeedCategory category)
		{
			if(!m_Categories.Contains(category))
			{
				m_Categories.Add(category);
				m_Categories.Sort();
			}
		}

		/// <summary>
		/// Renames the category.
		/// </summary>
		/// <param name="category">The category to be renamed.</param>
		/// <param name="name">The new name.</param>
		public static void RenameCategory(FeedCategory category, string name)
		{
			AssertCategoryValueDoesNotExist(name);
			bool active = (Configuration.ActiveFeedCategory == category);
			category.RenameTo(name);
			if(active)
				Configuration.ActiveFeedCategory = category;
			m_Categories.Sort();
		}


		/// <summary>
		/// Saves the categories 
		/// </summary>
		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (FeedCategory category in m_Categories)
			{
				sb.Append(category.Value);
				sb.Append("|");
			}

			string cats = sb.ToString().TrimEnd('|');
			Configuration.FeedCategories = cats;
		}

		#endregion


		private static void AssertCategoryValueDoesNotExist(string name)
		{
			if (GetCategoryByValue(name) != CategoryNull)
				throw new ArgumentException("Category " + name +" already exists!");
		}


		/// <summary>
		/// Loads categories from the registry.
		/// </summary>
		private static void Load()
		{
            char[] splitter = { '|' };
			string[] serializedCategories = Configuration.FeedCategories.Split(splitter);
			m_Categories.Clear();
			foreach (string serializedCat in serializedCategories)
				if (!string.IsNullOrEmpty(serializedCat))
					m_Categories.Add(new FeedCategory(serializedCat));
			m_Categories.Sort();
		}


		// Loads the categories on first use.
		static CategoryManager() { Load(); }
	}
}
