/*
 * Runs the feed store's jobs the way the app calls FeedRepository: saving and reloading, local
 * folder scans, sorting and category filters, deleting played and old tracks, playlists and OPML
 * export. Each test builds feeds with AddFeed, which puts the feed under the root and refreshes.
 * Feed and Track objects held before a later add or Refresh are therefore replaced and must be
 * looked up again by ID or path. Files go under the temp download root from the base class, with
 * write times one day apart, and confirmation boxes are answered through AnswerMessageBoxes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using Xunit;

namespace FeedCore.Tests
{
    /// <summary>
    /// The jobs of the feed store, through FeedRepository as the app calls it.
    /// </summary>
    public class FeedStoreTests : FeedStoreTestBase
    {
        [Fact]
        public void StoreRoundTripsThroughTrackStateAndSettings()
        {
            Assert.Equal(DownloadRoot, Configuration.EnclosureDownloadPath);  // read from Settings.xml
            // An episode downloaded into a folder written with "\", as Feed Properties joins it to the root.
            string named = MakeFolder("Named");
            // The folder string is built with a backslash instead of Path.Combine. The lookup at
            // the end uses the Path.Combine form of the same folder and must still find the
            // episode.
            Feed namedFeed = AddFeed("Named", DownloadRoot + "\\" + Path.GetFileName(named), "http://example.invalid/named.xml");
            // Creates the track for the enclosure URL; WriteAudio then puts a file at the track's
            // path so it exists in the folder.
            Track episode = FeedRepository.FindOrCreateLocalTrack(namedFeed, "http://example.invalid/ep.mp3", DateTime.Now);
            WriteAudio(episode.TrackPath, null, DateTime.Now);
            // The state the reload must bring back: 29 seconds of the episode, 12.5 seconds of
            // a.mp3, and b.mp3 marked played.
            episode.PlayedTime = 29;
            string dir = MakeFolder("Round", "a.mp3", "b.mp3");
            Feed feed = AddFeed("Round trip", dir, null);
            feed.Categories.Primary = CategoryManager.GetCategoryByValue("News");
            feed.Tracks[0].PlayedTime = 12.5;
            feed.Tracks[1].MarkPlayed();
            Configuration.TracksSortOrder = CoreHelper.SortOrder.ByDateDesc;
            // Writes the sort order to Settings.xml, where it is checked below as the value "3".
            Configuration.SaveSettings();

            // The reload runs under a culture that writes 12.5 as "12,5", so reading back 12.5
            // shows the stored number is read the same whatever the current culture. The culture
            // is restored even if Refresh throws.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");  // "," as decimal separator
            try { FeedRepository.Refresh(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            Feed loaded = FeedRepository.GetFeedById(feed.ID);
            // The reload built new objects, so the values below come from the saved files and not
            // from memory.
            Assert.NotSame(feed, loaded);
            Assert.Equal("Round trip", loaded.Name);
            Assert.Equal("News", loaded.Categories.Primary.Value);
            Track a = FeedRepository.GetTrackByPath(Path.Combine(dir, "a.mp3"));
            Assert.Equal(12.5, a.PlayedTime);
            Assert.True(FeedRepository.GetTrackByPath(Path.Combine(dir, "b.mp3")).IsPlayed);
            Assert.Equal(29, FeedRepository.GetTrackByPath(Path.Combine(named, Path.GetFileName(episode.TrackPath))).PlayedTime);
            XmlDocument settings = new XmlDocument();
            settings.Load(Path.Combine(InstallPath, "Settings.xml"));
            Assert.Equal("3", settings.SelectSingleNode("//add[@key='TracksSortOrder']/@value").Value);
            // The track state file names the feed by its ID.
            Assert.Contains(feed.ID.ToString(), File.ReadAllText(Configuration.TrackStatePath));
        }

        [Fact]
        public void SavesThatCannotWriteTheirTempFileKeepTheLastSavedFile()
        {
            Feed feed = AddFeed("Kept", MakeFolder("Kept"), null);
            EnclosureDownloadHistory.AddEnclosure("kept.mp3");
            EnclosureDownloadHistory.SaveHistory();
            ItemReadHistory.AddItem(feed.ID, 1);
            ItemReadHistory.SaveHistory();
            // One entry in each history is saved, then a second is added and left unsaved, so each
            // later save has something new to write.
            EnclosureDownloadHistory.AddEnclosure("more.mp3");
            ItemReadHistory.AddItem(feed.ID, 2);
            // An empty temp file held open by a reader: no save can write it.
            string[] files = { Configuration.TrackStatePath, Configuration.EnclosureDownloadHistoryFilePath, Configuration.ItemHistoryFilePath };
            // The track state's side file is named ".bak" and the two histories' side files
            // ".tmp". Each is created empty and held open with read-only sharing.
            FileStream[] held = Array.ConvertAll(new[] { files[0] + ".bak", files[1] + ".tmp", files[2] + ".tmp" }, t =>
                { File.WriteAllText(t, ""); return new FileStream(t, FileMode.Open, FileAccess.Read, FileShare.Read); });
            try
            {
                // Any exception from these saves fails the test; the finally block only releases
                // the held files.
                FeedRepository.SaveRepository();
                EnclosureDownloadHistory.SaveHistory();
                ItemReadHistory.SaveHistory();
            }
            finally { Array.ForEach(held, s => s.Close()); }

            // Only the length is checked: a non-empty file shows that the failed save left the
            // last saved version in place.
            foreach (string f in files)
                Assert.NotEqual(0, new FileInfo(f).Length);
        }

        [Fact]
        public void LocalFolderFeedPicksUpAudioFilesWithTheirTagsAndNewFilesOnRefresh()
        {
            string dir = MakeFolder("Local", "plain.mp3");
            // The tagged file must be listed by its title tag, the untagged one by its file name
            // without extension, and the .txt file not at all.
            WriteAudio(Path.Combine(dir, "tagged.mp3"), "Episode 7: Tags", DateTime.Now);
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "not audio");
            Feed feed = AddFeed("Local", dir, null);

            // With no feed URL, the feed is a local folder.
            Assert.Equal(FeedType.LocalFolder, feed.Type);
            // Ascending name order, the base class default, puts the title before "plain".
            Assert.Equal(new[] { "Episode 7: Tags", "plain" }, feed.Tracks.ConvertAll(t => t.Name).ToArray());

            WriteAudio(Path.Combine(dir, "new.mp3"), null, DateTime.Now);
            // A file added after the feed was created is picked up by the next refresh.
            FeedRepository.Refresh();
            Assert.Equal(3, FeedRepository.GetFeedById(feed.ID).Tracks.Count);
            Assert.NotNull(FeedRepository.GetTrackByPath(Path.Combine(dir, "new.mp3")));
        }

        [Fact]
        public void TracksSortByConfiguredOrderAndFeedsFilterByCategory()
        {
            Feed feed = AddFeed("Sorted", MakeFolder("Sorted", "b.mp3", "c.mp3", "a.mp3"), null);
            Configuration.TracksSortOrder = CoreHelper.SortOrder.ByNameDesc;
            // SortTracks reads the order from Configuration, here descending by name.
            FeedRepository.SortTracks(feed);
            Assert.Equal("c b a", string.Join(" ", feed.Tracks.ConvertAll(t => t.Name).ToArray()));

            FeedCategory news = CategoryManager.GetCategoryByValue("News");
            feed.Categories.Primary = news;
            Feed other = AddFeed("Other", null, "http://example.invalid/other.xml");
            Assert.Equal(new[] { feed }, FeedRepository.GetFeedsInCategory(news).ToArray());
            // A feed with only a URL and no category is listed as Unassigned, and AllFeeds counts
            // both feeds.
            Assert.Equal(new[] { other }, FeedRepository.GetFeedsInCategory(CategoryManager.Unassigned).ToArray());
            Assert.Equal(2, FeedRepository.GetFeedsInCategory(CategoryManager.AllFeeds).Count);
        }

        [Fact]
        public void DeleteTrackRemovesItsFile()
        {
            string dir = MakeFolder("Del", "a.mp3", "b.mp3");
            Feed feed = AddFeed("Del", dir, null);
            // Called with true, the file is removed from disk, and the track leaves both the
            // feed's list and the path lookup.
            FeedRepository.DeleteTrack(feed.Tracks[0], true);
            Assert.False(File.Exists(Path.Combine(dir, "a.mp3")));
            Assert.Single(feed.Tracks);
            Assert.Null(FeedRepository.GetTrackByPath(Path.Combine(dir, "a.mp3")));
        }

        [Fact]
        public void DeleteAllPlayedTracksOfOneFeedThenOfAll()
        {
            string dir1 = MakeFolder("P1", "a.mp3", "b.mp3"), dir2 = MakeFolder("P2", "c.mp3");
            Feed f2 = AddFeed("P2", dir2, null), f1 = AddFeed("P1", dir1, null);
            f2 = FeedRepository.GetFeedById(f2.ID);  // each add reloads the store
            f1.Tracks[0].MarkPlayed();
            f2.Tracks[0].MarkPlayed();

            // Limited to f1, only its played a.mp3 goes; f2's played c.mp3 stays.
            AnswerMessageBoxes(DialogResult.Yes, () => FeedRepository.DeleteAllPlayedTracks(f1));
            Assert.Equal(new[] { false, true, true }, new[] { File.Exists(Path.Combine(dir1, "a.mp3")), File.Exists(Path.Combine(dir1, "b.mp3")), File.Exists(Path.Combine(dir2, "c.mp3")) });

            // With null every feed is covered, so c.mp3 goes now; b.mp3 was never played and
            // stays.
            AnswerMessageBoxes(DialogResult.Yes, () => FeedRepository.DeleteAllPlayedTracks(null));
            Assert.False(File.Exists(Path.Combine(dir2, "c.mp3")));
            Assert.True(File.Exists(Path.Combine(dir1, "b.mp3")));
        }

        [Fact]
        public void DeleteOldTracksRemovesTracksBeyondTheFeedsLimits()
        {
            string dir = MakeFolder("Old", "1.mp3", "2.mp3", "3.mp3", "4.mp3");
            Feed feed = AddFeed("Old", dir, null);
            // MakeFolder dates the files 4, 3, 2 and 1 days back. The age limit removes 1.mp3,
            // which leaves exactly the three files the count limit allows.
            feed.MaxEnclosures = 3;
            feed.KeepEnclosuresDuration = TimeSpan.FromDays(3.5);  // 1.mp3 is 4 days old

            // Covers every feed in the store, answering Yes to each confirmation.
            AnswerMessageBoxes(DialogResult.Yes, FeedRepository.DeleteOldTracks);
            Assert.Equal(new[] { "2.mp3", "3.mp3", "4.mp3" }, FileNames(dir));

            // Passing true keeps one place free, so the limit of 3 leaves 2, and the oldest
            // remaining file, 2.mp3, is removed.
            FeedRepository.DeleteOldTracksForFeed(feed, true);  // room for one more download
            Assert.Equal(new[] { "3.mp3", "4.mp3" }, FileNames(dir));
        }

        /// <summary>
        /// Directory.GetFiles gives no guaranteed order, so the names are sorted before comparing.
        /// </summary>
        private static string[] FileNames(string dir)
        {
            string[] names = Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName);
            Array.Sort(names);
            return names;
        }

        [Fact]
        public void GeneratePlaylistWritesPlsAndAsxFromTheStartTrack()
        {
            Feed feed = AddFeed("List", MakeFolder("List", "a.mp3", "b.mp3", "c.mp3"), null);
            TrackList tracks = feed.Tracks;

            // Starting from the second track, the PLS holds it and every track after it, numbered
            // from 1: b is File1, c is File2, and a is left out.
            string[] pls = File.ReadAllLines(FeedRepository.GeneratePlaylistFor(tracks, tracks[1], PlayerIntegration.UseExternalPlayerPlaylistPLS));
            Assert.Equal("[playlist]", pls[0]);
            Assert.Contains("File1=" + tracks[1].TrackPath, pls);
            Assert.Contains("File2=" + tracks[2].TrackPath, pls);
            Assert.Contains("NumberOfEntries=2", pls);

            XmlDocument asx = new XmlDocument();
            // The ASX form holds the same two tracks with the start track first, and that track's
            // name is the first entry's title.
            asx.Load(FeedRepository.GeneratePlaylistFor(tracks, tracks[1], PlayerIntegration.UseExternalPlayerPlaylistASX));
            XmlNodeList refs = asx.SelectNodes("/asx/entry/ref/@href");
            Assert.Equal(2, refs.Count);
            Assert.Equal(tracks[1].TrackPath, refs[0].Value);
            Assert.Equal("b", asx.SelectSingleNode("/asx/entry/title").InnerText);
        }

        [Fact]
        public void OpmlExportIsReadBackIntoFeeds()
        {
            // The ampersands in the name and in the URL must survive the XML of the export.
            Feed news = AddFeed("News & more", null, "http://example.invalid/news.xml?a=1&b=2");
            news.Categories.Primary = CategoryManager.GetCategoryByValue("News");
            AddFeed("Loose", null, "http://example.invalid/loose.xml");
            string opml = Path.Combine(DownloadRoot, "export.opml");

            // Exports the store, then reads the file back into a fresh tree of feeds.
            FeedRepository.SaveRepositoryAsOpml(opml);
            Feed root = OpmlManager.LoadOpml(opml);

            // The export groups feeds under their category names, with feeds that have none under
            // "Uncategorized".
            Feed newsGroup = root.Feeds.Find(f => f.Name == "News");
            Assert.Equal("News & more", newsGroup.Feeds[0].Name);
            Assert.Equal("http://example.invalid/news.xml?a=1&b=2", newsGroup.Feeds[0].FeedUrl);
            Assert.Equal("http://example.invalid/loose.xml", root.Feeds.Find(f => f.Name == "Uncategorized").Feeds[0].FeedUrl);
        }
    }
}
