/*
 * Compares two objects of any type by a property reached through a dotted path such as "A.B",
 * reading the values by reflection on every comparison. The constructor splits the path once.
 * Compare fetches both values through GetValue and swaps the operands for Descending order. The
 * last property on the path must hold an IComparable value.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

namespace symenia.Mobile.EvviDor.Objects
{
  //icomparer used for sorting of collections any class
  public sealed class GenericComparer<T> : IComparer<T>
  {
    //local private variables
    private String m_sortColumn;
    private SortOrder m_sortingOrder;
    /// <summary>
    /// Holds the segments of SortColumn split on '.'. For example, "Enclosure.Url" gives
    /// ["Enclosure", "Url"], which GetValue walks by index.
    /// </summary>
    private String[] m_Path;

    //data type of the sortingproperty
    public enum SortOrder
    {
      Ascending,
      Descending
    }
    // constructor for the comparer class.
    public GenericComparer(String sortColumn, SortOrder sortingOrder)
    {
      // set the local private variable first...
      char[] separators = { '.' };
      m_sortColumn = sortColumn;
      m_sortingOrder = sortingOrder;
      m_Path = SortColumn.Split(separators);
    }

    public String SortColumn
    {
      get { return m_sortColumn; }
    }

    public SortOrder SortingOrder
    {
      get { return m_sortingOrder; }
    }
    //method to compare data types based on reflection
    public int Compare(T x, T y)
    {
      IComparable objectValueX = GetObjectValue(x);
      IComparable objectValueY = GetObjectValue(y);

      // Two null values compare as equal in either sort order.
      if (objectValueX == null && objectValueY == null)
        return 0;

      // In ascending order a null x sorts first. In descending order the operands are swapped, so
      // y is compared against x and a null y sorts first.
      if (m_sortingOrder == SortOrder.Ascending)
      {
        if (objectValueX == null)
          return -1;

        return objectValueX.CompareTo(objectValueY);
      }
      else
      {
        if (objectValueY == null)
          return -1;

        return objectValueY.CompareTo(objectValueX);
      }
    }

    //get the property value object from an object using reflection.
    private IComparable GetObjectValue(T i_start)
    {
      return (IComparable)GetValue(0, i_start);
    }

    //recursivly get value from nested properties within an object
    private object GetValue(Int32 i_level, object i_start)
    {
      // Looks up the property on the runtime type of the current object. Its value becomes the
      // start object for the next path segment.
      PropertyInfo oProp = i_start.GetType().GetProperty(m_Path[i_level]);
      object value = oProp.GetValue(i_start, null);

      // Recursion stops at the last segment, so a path with one segment returns the first
      // property's value directly; a null on the way is the value, sorted as Compare sorts nulls.
      if (value != null && i_level < m_Path.Length - 1)
      {
        return GetValue(i_level + 1, value);
      }
      else
      {
        return value;
      }
    }
  }
}
