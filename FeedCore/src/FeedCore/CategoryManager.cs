using System;
using System.Collections.Generic;
using System.Text;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;

namespace symenia.Mobile.EvviDor.FeedCore
{
    /// <summary>
    /// Manager for categories.
    /// </summary>
    public static class CategoryManager
    {
        /// <summary>
        /// Internal allocation for storing categories.
        /// </summary>
        private static readonly CategoryList m_Categories;

        /// <summary>
        /// Describes all feeds.
        /// </summary>
        public static FeedCategory AllFeeds;

        /// <summary>
        /// Describes unassigned feed.
        /// </summary>
        public static FeedCategory Unassigned;

        /// <summary>
        /// Describe null category.
        /// </summary>
        public static FeedCategory CategoryNull;

        /// <summary>
        /// Max number of feed categories allowed.
        /// </summary>
        public const int MAX_FEED_CATEGORIES = 2;

        /// <summary>
        /// Constructor. Initializes the manager.
        /// </summary>
        static CategoryManager()
        {
            m_Categories = new CategoryList();
            AllFeeds = new AllFeedsCategory();
            Unassigned = new CategoryNone();
            CategoryNull = new NullCategory();

            Load();
        }

        /// <summary>
        /// Get a list of categories for filter.
        /// </summary>
        /// <returns></returns>
        public static CategoryList GetCategoriesForFilter()
        {
            CategoryList ret = new CategoryList();
            ret.Add(AllFeeds);
            ret.AddRange(m_Categories);
            ret.Add(Unassigned);
            return ret;
        }

        /// <summary>
        /// Gets a list of categories available for editing.
        /// </summary>
        /// <returns></returns>
        public static CategoryList GetCategoriesForEdit()
        {
            return m_Categories;
        }

        /// <summary>
        /// Gets a list of categories available for assignments.
        /// </summary>
        /// <returns></returns>
        public static CategoryList GetCategoriesForAssignment()
        {
            CategoryList ret = new CategoryList();
            ret.Add(Unassigned);
            ret.AddRange(m_Categories);
            return ret;
        }

        /// <summary>
        /// Gets a list of categories with all feeds for auto updates.
        /// </summary>
        /// <returns></returns>
        public static CategoryList GetCategoriesForAutoUpdate()
        {
            CategoryList ret = new CategoryList();
            ret.Add(AllFeeds);
            ret.AddRange(m_Categories);
            return ret;
        }

        /// <summary>
        /// Gets a category based on its value
        /// </summary>
        /// <param name="categoryValue">The category value</param>
        /// <returns></returns>
        public static FeedCategory GetCategoryByValue(string categoryValue)
        {
            if (String.IsNullOrEmpty(categoryValue))
                return CategoryNull;   

            categoryValue = categoryValue.Trim();
            if (String.Compare(Unassigned.Value, categoryValue, StringComparison.InvariantCultureIgnoreCase) == 0)
                return Unassigned;

            foreach (FeedCategory category in m_Categories)
                if (String.Compare(category.Value, categoryValue, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return category;

            return CategoryNull;
        }

        /// <summary>
        /// Deletes a category from the list.
        /// </summary>
        /// <param name="category"></param>
        public static void DeleteCategory(FeedCategory category)
        {
            m_Categories.Remove(category);
            Save();

            //check if this is the current selected category in filter
            if (Configuration.ActiveFeedCategory == category)
                Configuration.ActiveFeedCategory = AllFeeds;

            //need to clear out the deleted category flags from individual feeds
            FeedRepository.RootFeed.Feeds.ForEach((Feed f) =>
                                                      {
                                                          if (f.Categories.Primary == category)
                                                              f.Categories.Primary = Unassigned;

                                                          if (f.Categories.Secondary == category)
                                                              f.Categories.Secondary = Unassigned;
                                                      });
        }

        /// <summary>
        /// Adds a category to the list.
        /// </summary>
        /// <param name="value"></param>
        public static void AddCategory(string value)
        {
            AssertCategoryValueDoesNotExist(value);

            AddCategory(new FeedCategory(value));
        }

        /// <summary>
        /// Adds a category to the list.
        /// </summary>
        /// <param name="category"></param>
        public static void AddCategory(FeedCategory category)
        {
            if (m_Categories.Contains(category))
                return;

            m_Categories.Add(category);
            m_Categories.Sort();
            Save();
        }

        /// <summary>
        /// Renames a category.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="name"></param>
        public static void RenameCategory(FeedCategory category, string name)
        {
            AssertCategoryValueDoesNotExist(name);

            bool active = Configuration.ActiveFeedCategory == category;

            category.RenameTo(name);

            //fixup name of active category (if it was active)
            if (active)
                Configuration.ActiveFeedCategory = category;

            m_Categories.Sort();

            //save categories
            Save();
        }

        /// <summary>
        /// Save categories.
        /// </summary>
        public static void Save()
        {
           Configuration.FeedCategories = GetSerializedCategories();
        }

        /// <summary>
        /// Gets a serialized category.
        /// </summary>
        /// <returns></returns>
        public static string GetSerializedCategories()
        {
            StringBuilder sb = new StringBuilder();
            foreach (FeedCategory category in m_Categories)
            {
                sb.Append(category.Value);
                sb.Append("|");
            }
            return sb.ToString().TrimEnd(new char[] { '|' });
        }

        /// <summary>
        /// Checks if the feed is in the active feed category.
        /// </summary>
        /// <param name="feed"></param>
        /// <returns></returns>
        public static bool IsInActiveCategory(Feed feed)
        {
            if (Configuration.ActiveFeedCategory == AllFeeds)
                return true;

            return feed.Categories != null && feed.Categories.IsOfCategory(Configuration.ActiveFeedCategory);
        }

        #region private/internal helper methods
        /// <summary>
        /// Assert's whether a category already exists.
        /// </summary>
        /// <param name="name"></param>
        private static void AssertCategoryValueDoesNotExist(string name)
        {
            if (GetCategoryByValue(name) != CategoryNull)
                throw new ArgumentException("Category " + name + " already exists!");
        }

        /// <summary>
        /// Load category.
        /// </summary>
        private static void Load()
        {
            Deserialize(Configuration.FeedCategories);
        }

        /// <summary>
        /// Desrializes categories.
        /// </summary>
        /// <param name="serialized"></param>
        public static void Deserialize(string serialized)
        {
            char[] delimiters = { '|' };
            string[] cats = serialized.Split(delimiters);

            m_Categories.Clear();
            foreach (string s in cats)
                if (s.Trim().Length > 0)
                    m_Categories.Add(new FeedCategory(s));

            m_Categories.Sort();
        }
        #endregion
    }
}
