using System;

namespace symenia.Mobile.EvviDor.FeedCore
{
    /// <summary>
    /// Describes the categories a feed is part of.
    /// </summary>
    public class FeedCategories
    {
        /// <summary>
        /// Primary feed category
        /// </summary>
        private FeedCategory m_Primary = CategoryManager.Unassigned;

        /// <summary>
        /// Secondary feed category.
        /// </summary>
        private FeedCategory m_Secondary = CategoryManager.Unassigned;

        //use this flag to determine when something changes
        private bool m_Modified;

        /// <summary>
        /// Gets flag if categories are unassigned.
        /// </summary>
        public bool IsUnassigned
        {
            get { return Primary == CategoryManager.Unassigned && Secondary == CategoryManager.Unassigned; }
        }

        /// <summary>
        /// Gets primary category.
        /// </summary>
        public FeedCategory Primary
        {
            get { return m_Primary; }
            set { m_Primary = value; m_Modified = true; }
        }

        /// <summary>
        /// Gets secondary category
        /// </summary>
        public FeedCategory Secondary
        {
            get { return m_Secondary; }
            set { m_Secondary = value; m_Modified = true; }
        }

        /// <summary>
        /// Gets a boolean flag if the changed category is changed.
        /// </summary>
        public bool IsModified
        {
            get { return m_Modified; }
        }

        /// <summary>
        /// gets a boolean flat if it falls under a specified 
        /// category.
        /// </summary>
        /// <param name="toCheck"></param>
        /// <returns></returns>
        public bool IsOfCategory(FeedCategory toCheck)
        {
            if (toCheck == CategoryManager.Unassigned)
                return Primary == CategoryManager.Unassigned && Secondary == CategoryManager.Unassigned;

            return Primary == toCheck || Secondary == toCheck;
        }

        /// <summary>
        /// Serializes the category.
        /// </summary>
        /// <returns>Pipe delimited string.</returns>
        public string Serialize()
        {
            return (Primary.Value + "|" + Secondary.Value);
        }

        #region static methods
        /// <summary>
        /// Deserializes from a pipe delimited string.
        /// </summary>
        /// <param name="serialized"></param>
        /// <returns></returns>
        public static FeedCategories Deserialize(string serialized)
        {
            FeedCategories ret = new FeedCategories();

            if (String.IsNullOrEmpty(serialized))
                return ret;

            char[] delimiters = { '|' };
            string[] cats = serialized.Split(delimiters);

            if (cats.Length > 0)
                ret.m_Primary = LoadCategory(cats[0]);

            if (cats.Length > 1)
                ret.m_Secondary = LoadCategory(cats[1]);

            return ret;
        }

        /// <summary>
        /// Load category from a string.
        /// </summary>
        /// <param name="catValue"></param>
        /// <returns></returns>
        private static FeedCategory LoadCategory(string catValue)
        {
            FeedCategory cat = CategoryManager.GetCategoryByValue(catValue.Trim());
            if (cat == CategoryManager.CategoryNull)
                return CategoryManager.Unassigned;

            return cat;
        }
        #endregion
    }
}
