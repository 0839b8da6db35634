using System;
using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.Helpers
{
    /// <summary>
    /// List of tracks.
    /// </summary>
    public class TrackList : List<Track>
    {
        /// <summary>
        /// Number of tracks not yet played to the end.
        /// </summary>
        public int UnplayedTrackCount
        {
            get { return FindAll(delegate(Track t) { return !t.IsPlayed; }).Count; }
        }

        /// <summary>
        /// The first track, in list order, that is new or partially played; null if all are played.
        /// </summary>
        public Track GetFirstUnplayedOrPartiallyPlayedTrack()
        {
            return Find(delegate(Track t) { return !t.IsPlayed; });
        }
    }

    /// <summary>
    /// List of feeds.
    /// </summary>
    public class FeedList : List<Feed>
    {
        /// <summary>
        /// Sum of the unplayed tracks of the feeds.
        /// </summary>
        public int UnplayedTrackCount
        {
            get
            {
                int count = 0;
                ForEach(delegate(Feed f) { count += f.UnplayedTrackCount; });
                return count;
            }
        }
    }

    /// <summary>
    /// List of feed categories.
    /// </summary>
    public class CategoryList : List<FeedCategory>
    {
    }

    /// <summary>
    /// Tracks by their path; paths compare without case, as on the device, and with "\" and "/"
    /// as the same separator, so one file has one key whichever separator its path was written with.
    /// </summary>
    public class TrackDictionary : Dictionary<string, Track>
    {
        public TrackDictionary() : base(new PathComparer())
        {
        }

        private class PathComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return StringComparer.InvariantCultureIgnoreCase.Equals(x.Replace('\\', '/'), y.Replace('\\', '/'));
            }

            public int GetHashCode(string path)
            {
                return StringComparer.InvariantCultureIgnoreCase.GetHashCode(path.Replace('\\', '/'));
            }
        }
    }
}
