/*
 * Orders objects of T by a property reached through a dotted path, read by reflection at each
 * comparison. The constructor splits the path once; Compare reads both values through the
 * recursive GetValue and compares them as IComparable, swapping the operands for descending order.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.Helpers
{
    public sealed class GenericComparer<T> : IComparer<T>
    {
        public enum SortOrder
        {
            Ascending = 0,
            Descending = 1
        }

        private readonly string m_sortColumn;
        private readonly SortOrder m_sortingOrder;
        private readonly string[] m_Path;

        public GenericComparer(string sortColumn, SortOrder sortingOrder)
        {
            char[] separators = new char[] { '.' };
            m_sortColumn = sortColumn;
            m_sortingOrder = sortingOrder;
            // For "Feed.Title" this gives ["Feed", "Title"], one property name per level.
            m_Path = SortColumn.Split(separators);
        }

        public string SortColumn
        {
            get { return m_sortColumn; }
        }

        public SortOrder SortingOrder
        {
            get { return m_sortingOrder; }
        }

        public int Compare(T x, T y)
        {
            IComparable xValue = GetObjectValue(x);
            IComparable yValue = GetObjectValue(y);

            if ((xValue == null) && (yValue == null))
                return 0;

            // Ascending puts a null x first; descending compares y to x, so a null y puts x first.
            if (m_sortingOrder == SortOrder.Ascending)
            {
                if (xValue == null)
                    return -1;

                return xValue.CompareTo(yValue);
            }
            else
            {
                if (yValue == null)
                    return -1;

                return yValue.CompareTo(xValue);
            }
        }

        private IComparable GetObjectValue(object i_start)
        {
            return (IComparable)GetValue(0, i_start);
        }

        private object GetValue(int i_level, object i_start)
        {
            // Properties are looked up on the runtime type of each value, not on T, so each level
            // can be a different type.
            PropertyInfo info = i_start.GetType().GetProperty(m_Path[i_level]);
            object value = info.GetValue(i_start, null);

            if (i_level < (m_Path.Length - 1))
                return GetValue(i_level + 1, value);

            return value;
        }
    }
}
