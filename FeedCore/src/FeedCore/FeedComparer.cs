/*
 * Orders feeds by last-modified date or by name, ascending or descending, according to the sort
 * order fixed at construction, for use wherever an IComparer of feeds is accepted.
 */
using System;
using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore
{
    public sealed class FeedComparer<T> : IComparer<T> where T : Feed
    {
        private readonly CoreHelper.SortOrder m_sortOrder;

        public FeedComparer(CoreHelper.SortOrder sortingOrder)
        {
            m_sortOrder = sortingOrder;
        }

        /// <summary>
        /// Descending cases swap the operands, so y is compared against x. A null on the receiving
        /// side (x for ascending, y for descending) skips the comparison and falls through to the
        /// final -1. For example, ascending by name with x.Name null and y.Name "B" returns -1.
        /// </summary>
        public int Compare(T x, T y)
        {
            // Same reference - then must be equal
            if (ReferenceEquals( x, y)) return 0;

            switch (m_sortOrder)
            {
                case CoreHelper.SortOrder.ByDateAsc:
                    if (x.LastModifiedDate == null && y.LastModifiedDate == null) return 0;
                    else if (x.LastModifiedDate != null) return ((DateTime)x.LastModifiedDate).CompareTo(y.LastModifiedDate);
                    break;
                case CoreHelper.SortOrder.ByDateDesc:
                    if (x.LastModifiedDate == null && y.LastModifiedDate == null) return 0;
                    else if (y.LastModifiedDate != null) return ((DateTime)y.LastModifiedDate).CompareTo(x.LastModifiedDate);
                    break;
                case CoreHelper.SortOrder.ByNameAsc:
                    if (x.Name == null && y.Name == null) return 0;
                    else if (x.Name != null) return x.Name.CompareTo(y.Name);
                    break;
                case CoreHelper.SortOrder.ByNameDesc:
                    if (x.Name == null && y.Name == null) return 0;
                    else if (y.Name != null) return y.Name.CompareTo(x.Name);
                    break;
            }

            // Also reached for any sort order value the switch does not handle.
            return -1;
        }
    }
}
