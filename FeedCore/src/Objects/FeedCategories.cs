using System;


namespace symenia.Mobile.EvviDor.Objects 
{
	/// <summary>
	/// Encapsulates the primary and secondary categories assigned to a feed.
	/// </summary>
	public class FeedCategories
	{
		FeedCategory	m_Primary	= CategoryManager.Unassigned;
		FeedCategory	m_Secondary	= CategoryManager.Unassigned;

		bool			m_Modified	= false;


		/// <summary>
		/// Is the category assigned to the feed?
		/// </summary>
		public bool IsUnassigned { get {return Primary==CategoryManager.Unassigned && Secondary==CategoryManager.Unassigned;}}
		public FeedCategory	Primary {
			get { return m_Primary; }
			set { m_Primary = value; m_Modified = true; }
		}
		public FeedCategory Secondary {
			get { return m_Secondary; }
			set { m_Secondary = value; m_Modified = true; }
		}

		
		/// <summary>
		/// If modified
		/// </summary>
		public bool IsModified { get { return m_Modified; } }


		/// <summary>
		/// Checks iof category is ofc giben type
		/// </summary>
		/// <param name="toCheck">Type to check</param>
		/// <returns>If category is ofc type</returns>
		public bool IsOfCategory(FeedCategory toCheck) {
			if(toCheck == CategoryManager.Unassigned)
				return Primary == CategoryManager.Unassigned && Secondary==CategoryManager.Unassigned;
			
			return (Primary == toCheck || Secondary == toCheck);
		}

		/// <summary>
		/// Serializes Feed category
		/// </summary>
		/// <returns>String representation of Feed Categories</returns>
		public string Serialize() { return Primary.Value + "|" + Secondary.Value; }

		/// <summary>
		/// Deserializes feed categories
		/// </summary>
		/// <param name="serialized">String representation of feed categories</param>
		/// <returns>Feed Categories instance</returns>
		public static FeedCategories Deserialize(string serialized)
		{
			FeedCategories fc = new FeedCategories();
			if(string.IsNullOrEmpty(serialized)) return fc;

			string[] items = serialized.Split('|');
			if(items.Length > 0) fc.m_Primary = LoadCategory(items[0]);
			if(items.Length > 1) fc.m_Secondary = LoadCategory(items[1]);

			return fc;
		}


		/// <summary>
		/// Load the category based on the Category Value
		/// </summary>
		/// <param name="catValue">The value of the category</param>
		/// <returns>The corresponding category or 'Unsigned'</returns>
		private static FeedCategory LoadCategory(string catValue)
		{
			FeedCategory cat = CategoryManager.GetCategoryByValue(catValue.Trim());
			if(cat == CategoryManager.CategoryNull) return CategoryManager.Unassigned;
			else return cat;
		}
	}
}
