using System;

using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.Objects.RSS;


namespace symenia.Mobile.EvviDor.Objects 
{
	/// <summary>
	/// Encapsulates Feed Category: Name and Value (in case of regular categories Name and Value are same)
	/// </summary>
	public class FeedCategory : IComparable<FeedCategory>
	{
		#region Properties

		protected		string	m_Name		= string.Empty;
		protected		string	m_Value		= string.Empty;

		/// <summary>
		/// Gets the category name which is shown in UI.
		/// </summary>
		public string Name { get { return m_Name; } }

		/// <summary>
		/// Gets the category value which is serialized into XML
		/// </summary>
		public string	Value { get { return m_Value; } }

		#endregion




		/// <summary>
		/// Initializes a new instance of the <see cref="FeedCategory"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		public FeedCategory(string name)
		{
			m_Value = m_Name = name;
		}




		#region Comparison / Sorting

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"></see> is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"></see> to compare with this instance.</param>
		/// <returns>
		/// 	<c>true</c> if the specified <see cref="T:System.Object"></see> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(this, obj))
				return true;

			FeedCategory other = obj as FeedCategory;
			if (other == null) return false;

			return (object.Equals(m_Name, other.m_Name) &&
					object.Equals(m_Value, other.m_Value));
		}

		/// <summary>
		/// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"></see> is suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"></see>.
		/// </returns>
		public override int GetHashCode()
		{
			return this.m_Name.GetHashCode() + 29 * this.m_Value.GetHashCode();
		}

		/// <summary>
		/// Renames category
		/// </summary>
		/// <param name="newName"></param>
		public void RenameTo(string newName)
		{
			m_Value = m_Name = newName;
		}

		/// <summary>
		/// Compares to other categories
		/// </summary>
		/// <param name="other">Category to compare to</param>
		/// <returns>LT, EQ, GT</returns>
		public int CompareTo(FeedCategory other)
		{
			if (other == null) return 1;
			return this.Name.CompareTo(other.Name);
		}

		#endregion
	}


	/// <summary>
	/// The Category that represent ALL (pseudo) feeds.
	/// </summary>
	public class AllFeedsCategory : FeedCategory
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AllFeedsCategory"/> class.
		/// </summary>
		public AllFeedsCategory() : base("All feeds")
		{
			m_Value = string.Empty;
		}
	}

	/// <summary>
	/// The Category that represents a category which could not be found.
	/// </summary>
	public class NullCategory : FeedCategory
	{
		public NullCategory() :
			base("<N/A>")
		{
			m_Value = string.Empty;
		}
	}

	/// <summary>
	/// The category assogned to 'uncategorized' feeds.
	/// </summary>
	public class CategoryNone : FeedCategory
	{
		public CategoryNone() :
			base("Uncategorized")
		{
			m_Value = "Uncategorized";
		}
	}
}
