/*
 * Builds the category pick list by splitting the configured pipe-separated categories, sorting
 * them, and then inserting "All feeds" at index 0 so the sort cannot move it.
 */
using System;
using System.Collections.Generic;
using symenia.Mobile.BeyondScheduler.Core;

namespace symenia.Mobile.BeyondScheduler.Core.Objects.Operations.OperationUIs
{
    public static class CategoryManagerLite
    {
        public static List<string> Load()
        {
            string[] source = Configuration.FeedCategories.Split('|');
            List<string> list = new List<string>(source);
            list.Sort();
            list.Insert(0, "All feeds");

            return list;
        }
    }


}
