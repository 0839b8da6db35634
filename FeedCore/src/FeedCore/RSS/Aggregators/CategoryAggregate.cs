/*
 * Turns one feed category into a synthetic aggregate feed and back. It can be built from a
 * category, or from a URL whose query holds c=<category value>, and ToUrl produces that same form.
 * GetAggregateRssItems asks FeedRepository for the feeds in the category and loads each one
 * through RssFeedCache. It gathers unread items, capped per feed by that feed's
 * NumToIncludeInWhatIsNew. A feed is skipped if it has no URL, is itself an aggregate, or fails to
 * load from the cache.
 */
using System;
using System.Collections.Generic;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using System.Text.RegularExpressions;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Aggregators {

    public class CategoryAggregate {
        private FeedCategory _category;
 
        /// <summary>
        /// Base address shared by ToUrl, which appends ?c=&lt;value&gt;, and IsAggreagateFeed,
        /// which accepts any URI starting with it, ignoring case.
        /// </summary>
        const string AggregatorURL = "http://feedaggregator.example";
            
        public CategoryAggregate(FeedCategory category) {
            Category = category;
        }

        public CategoryAggregate(Uri uri) {
            if (!IsAggreagateFeed(uri))
                throw new ApplicationException(String.Format("The uri {0} is not an aggreagate feed uri!", uri));

            // The greedy leading .* backtracks to the last "c=" in the decoded query and captures
            // everything after it, so "?c=News" yields "News".
            Regex crx = new Regex(".*c=(?<Category>.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
            // The query is decoded before matching, so a value written by ToUrl comes back
            // unencoded.
            string query = symenia.Mobile.EvviDor.FeedCore.Helpers.HttpUtility.UrlDecode(uri.Query);
            Match m = crx.Match(query);

            if (m.Groups["Category"].Success)
                Category = CategoryManager.GetCategoryByValue(m.Groups["Category"].Value);

            // Category is still null when the group did not match, so this also covers a URL
            // without c=, falling back to AllFeeds.
            if (Category == null || Category.Equals(CategoryManager.CategoryNull))
                Category = CategoryManager.AllFeeds;
         }

        
        public FeedCategory Category {
            get { return _category; }
            set { _category = value; }
        }

        public Uri ToUrl() {
            return new Uri(String.Format("{0}?c={1}", AggregatorURL, symenia.Mobile.EvviDor.FeedCore.Helpers.HttpUtility.UrlEncode(Category.Value)));
        }

        public static bool IsAggreagateFeed(Uri uri) {
            return uri.AbsoluteUri.StartsWith(AggregatorURL, StringComparison.InvariantCultureIgnoreCase);
        }

        public List<RssFeedItem> GetAggregateRssItems() {
            List<RssFeedItem> allItems = new List<RssFeedItem>();

            foreach (Feed item in FeedRepository.GetFeedsInCategory(Category)) {
                // Skipping aggregate feeds means one aggregate never pulls in items of another.
                if (!item.HasUrl || item.IsAggregate)
                    continue;

                RssFeed feed = null;
                try {
                    // Any exception while loading from the cache drops just this feed and moves on
                    // to the next.
                    feed = RssFeedCache.LoadFromCache(item);
                } catch { continue; }
                if (feed != null) {
                    List<RssFeedItem> fitems = new List<RssFeedItem>();
                    foreach (RssFeedItem fitem in feed.Items) {
                        if (fitem.Read)
                            continue; //We DO NOT reload read items!!
                        // Read items are skipped before this check, so they don't count toward the
                        // cap; with a cap of 3 and items unread, read, unread, unread, unread, the
                        // first three unread ones are taken; a cap of 0 or less adds nothing.
                        if (fitems.Count >= item.NumToIncludeInWhatIsNew)
                            break;
                        fitems.Add(fitem);
                    }
                    allItems.AddRange(fitems);
                }
            }

            return allItems;
        }
    }
}
