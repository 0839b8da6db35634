using System;

namespace symenia.Mobile.EvviDor.FeedCore
{
    /// <summary>
    /// Describes a category of feeds.
    /// </summary>
    public class FeedCategory : IComparable<FeedCategory>
    {
        /// <summary>
        /// Name of the category.
        /// </summary>
        protected string m_Name = String.Empty;

        /// <summary>
        /// Value of the category.
        /// </summary>
        protected string m_Value = String.Empty;

        /// <summary>
        /// Creates a category.
        /// </summary>
        /// <param name="name">Category name.</param>
        public FeedCategory(string name)
        {
            m_Value = m_Name = name.Trim();
        }

        /// <summary>
        /// Gets the name of the category.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Gets the value of the category.
        /// </summary>
        public string Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// Validates if object is equal to this object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;

            
            FeedCategory cat = obj as FeedCategory;
            if (cat == null)
                return false;

            return Object.Equals(this.m_Name, cat.m_Name) && Object.Equals(this.m_Value, cat.m_Value);
        }

        /// <summary>
        /// Gets the hash code for the object.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return m_Name.GetHashCode() + 29 * m_Value.GetHashCode();
        }

        /// <summary>
        /// Method to rename a category.
        /// </summary>
        /// <param name="newName"></param>
        public void RenameTo(string newName)
        {
            m_Value = m_Name = newName;
        }

        /// <summary>
        /// Compare method to compare the categories.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(FeedCategory other)
        {
            if (other == null)
                return 1;

            return Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Gets a boolean flag whether the category has feed items that are unread
        /// </summary>
        public bool HasUnreadFeeds
        {
            get
            {
                var feeds = FeedRepository.GetFeedsInCategory(this);
                foreach (var feed in feeds)
                {
                    if (feed.HasUnreadItems)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the number of feeds in the category.
        /// </summary>
        public int NumberOfFeedsInCategory
        {
            get { return FeedRepository.GetFeedsInCategory(this).Count;}
        }
    }

    /// <summary>
    /// Represents all feeds in the list.
    /// </summary>
    public class AllFeedsCategory: FeedCategory
    {
        /// <summary>
        /// Creates the category that stands for all feeds.
        /// </summary>
        public AllFeedsCategory() : base("All feeds")
        {
            m_Value = String.Empty;
        }
    }

    /// <summary>
    /// Represents a null category.
    /// </summary>
    public class NullCategory: FeedCategory
    {
        /// <summary>
        /// Creates a null category.
        /// </summary>
        public NullCategory() : base("<N/A>")
        {
            m_Value = String.Empty;
        }
    }
    
    /// <summary>
    /// Represents a feed with no category.
    /// </summary>
    public class CategoryNone: FeedCategory
    {
        /// <summary>
        /// Assigns category as none.
        /// </summary>
        public CategoryNone() : base("Uncategorized")
        {
            m_Value = "Uncategorized";
        }
    }
}
