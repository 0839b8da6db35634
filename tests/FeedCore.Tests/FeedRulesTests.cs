/*
 * Checks the rules the feed store's jobs rest on, through FeedRepository, CoreHelper, Track and
 * Feed. Each test starts from the empty store that the base class sets up. Folders come from
 * MakeFolder, which writes the listed files one day apart with the first the oldest, so the date
 * orders and age limits below follow from the order the files are named in. The deletion tests
 * answer the store's confirmation boxes through AnswerMessageBoxes.
 */
using System;
using System.IO;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using Xunit;

namespace FeedCore.Tests
{
    /// <summary>
    /// The rules the store's jobs rest on: enclosure file names, sort orders, played and old tracks.
    /// </summary>
    public class FeedRulesTests : FeedStoreTestBase
    {
        #region File name from url
        [Fact]
        public void FileNameIsTheUrlsLastSegmentDecodedAndMadeValid()
        {
            // The escaped space is decoded and the query string is dropped, leaving only the last
            // path segment.
            Assert.Equal("episode 1.mp3", CoreHelper.CreateFileNameFromUrl("http://h.invalid/p/episode%201.mp3?x=1", false, "Feed"));
            // The decoded ':' is not allowed in a file name, so it comes back as '_'.
            Assert.Equal("a_b.mp3", CoreHelper.CreateFileNameFromUrl("http://h.invalid/a%3Ab.mp3", false, "Feed"));
        }

        [Fact]
        public void UniqueFileNamesAreStableAndDifferPerUrl()
        {
            // With the unique flag, the name is built from the feed name made valid, then eight
            // uppercase hex digits that change with the URL, then the last segment.
            string a = CoreHelper.CreateFileNameFromUrl("http://h.invalid/1/media.mp3", true, "My: Feed");
            // The same URL gives the same name each time, while "1/" and "2/" in the path give
            // different names.
            Assert.Equal(a, CoreHelper.CreateFileNameFromUrl("http://h.invalid/1/media.mp3", true, "My: Feed"));
            Assert.NotEqual(a, CoreHelper.CreateFileNameFromUrl("http://h.invalid/2/media.mp3", true, "My: Feed"));
            Assert.Matches("^My_ Feed_[0-9A-F]{8}_media.mp3$", a);
            // A URL with no last segment falls back to the feed name and the hex part alone, even
            // without the unique flag.
            Assert.Matches("^Feed_[0-9A-F]{8}$", CoreHelper.CreateFileNameFromUrl("http://h.invalid/", false, "Feed"));
        }

        [Fact]
        public void SameEnclosureUrlFindsTheSameLocalTrack()
        {
            Feed feed = AddFeed("Casts", MakeFolder("Casts"), "http://h.invalid/casts.xml");
            DateTime published = new DateTime(2020, 5, 1);
            // The local path is the feed folder joined with the URL's last segment, and the
            // publish date becomes the track's modified date.
            Track t = FeedRepository.FindOrCreateLocalTrack(feed, "http://h.invalid/e/show.mp3", published);
            Assert.Equal(Path.Combine(feed.FeedPath, "show.mp3"), t.TrackPath);
            Assert.Equal(published, t.LastModifiedDate);
            // A second call for the same URL returns the existing instance, even when no date is
            // given.
            Assert.Same(t, FeedRepository.FindOrCreateLocalTrack(feed, "http://h.invalid/e/show.mp3", null));
        }
        #endregion

        #region Sort orders
        [Fact]
        public void EachSortOrderSortsByNameOrDate()
        {
            Feed feed = AddFeed("Order", MakeFolder("Order", "b.mp3", "c.mp3", "a.mp3"), null);  // b oldest, a newest
            TrackList tracks = FeedRepository.GetAllTracks();
            // MakeFolder dates b, c and a from oldest to newest. The expected strings therefore
            // show orders 0 and 1 sorting by name up and down, and 2 and 3 sorting by write time
            // oldest first and newest first.
            string[] expected = { "a b c", "c b a", "b c a", "a c b" };
            for (int order = 0; order < 4; order++)
            {
                Configuration.TracksSortOrder = (CoreHelper.SortOrder)order;
                FeedRepository.SortTrackUsingDefaultSettings(tracks);
                Assert.Equal(expected[order], string.Join(" ", tracks.ConvertAll(t => t.Name).ToArray()));
            }
        }

        [Fact]
        public void GroupedSortKeepsEachFeedTogether()
        {
            AddFeed("Zed", MakeFolder("Zed", "a.mp3", "d.mp3"), null);
            AddFeed("Abe", MakeFolder("Abe", "b.mp3", "c.mp3"), null);
            TrackList tracks = FeedRepository.GetAllTracks();
            Configuration.TracksSortOrder = CoreHelper.SortOrder.ByNameDesc;
            FeedRepository.SortTrackUsingDefaultSettingsGroupedByFeed(tracks);
            // Descending by name alone would give "d c b a". Grouped, Abe's tracks come before
            // Zed's, and each group is sorted on its own.
            Assert.Equal("c b d a", string.Join(" ", tracks.ConvertAll(t => t.Name).ToArray()));
        }
        #endregion

        #region Played and old tracks
        [Fact]
        public void TrackIsPlayedWithinFiveSecondsOfItsEndOrWhenMarked()
        {
            Track t = new Track("x.mp3", null);
            t.TotalTime = 100;
            // 94 of 100 seconds leaves 6 to go, so the track counts only as partly played; 96
            // leaves 4 and counts as played.
            t.PlayedTime = 94;
            Assert.True(t.IsPartialyPlayed);
            t.PlayedTime = 96;
            Assert.True(t.IsPlayed);
            t.ClearPlayed();
            Assert.True(t.IsNew);
            Track unknownLength = new Track("y.mp3", null);
            // With no total time set, marking alone makes the track played.
            unknownLength.MarkPlayed();
            Assert.True(unknownLength.IsPlayed);
        }

        [Fact]
        public void PlayedTracksAreDeletedOnlyWhenDownloadedAndTheFeedAllows()
        {
            string dir = MakeFolder("Rules", "a.mp3", "b.mp3");
            Feed feed = AddFeed("Rules", dir, null);
            Track partial = feed.Tracks[0];
            partial.Url = "http://h.invalid/a.mp3";
            partial.DownloadSize = 1000;
            // Only 10 of 1000 bytes are downloaded, so the track is played yet not open to
            // automatic deletion.
            partial.DownloadedPortion = 10;
            partial.MarkPlayed();
            feed.Tracks[1].MarkPlayed();
            Assert.False(partial.AllowAutoDelete);
            feed.AllowAutoTrackDeletions = AllowDeletions.DoNotAllow;
            // A fully local played track is still kept from automatic deletion when its feed says
            // DoNotAllow.
            Assert.False(feed.Tracks[1].AllowAutoDelete);

            feed.AllowAutoTrackDeletions = AllowDeletions.Allow;
            // With deletions allowed and every confirmation answered Yes, only the played and
            // fully present b.mp3 goes.
            AnswerMessageBoxes(System.Windows.Forms.DialogResult.Yes, () => FeedRepository.DeleteAllPlayedTracks(feed));
            Assert.True(File.Exists(Path.Combine(dir, "a.mp3")));
            Assert.False(File.Exists(Path.Combine(dir, "b.mp3")));
        }

        [Fact]
        public void OldTracksAreKeptWhenTheFeedForbidsDeletion()
        {
            string dir = MakeFolder("Keep", "1.mp3", "2.mp3", "3.mp3");
            Feed feed = AddFeed("Keep", dir, null);
            feed.MaxEnclosures = 1;
            feed.AllowAutoTrackDeletions = AllowDeletions.DoNotAllow;
            // Three tracks against a limit of one would leave two to remove, yet DoNotAllow keeps
            // every file.
            FeedRepository.DeleteOldTracksForFeed(feed, false);
            Assert.Equal(3, Directory.GetFiles(dir).Length);

            feed.AllowAutoTrackDeletions = AllowDeletions.Allow;
            // Once deletion is allowed, only the newest file, which MakeFolder wrote last, stays.
            FeedRepository.DeleteOldTracksForFeed(feed, false);
            Assert.Equal(new[] { Path.Combine(dir, "3.mp3") }, Directory.GetFiles(dir));
        }
        #endregion
    }
}
