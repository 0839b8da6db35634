using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FeedCore.Tests
{
    /// <summary>
    /// The install folder is the test output folder (where FeedCore.dll is). Before the feed core is
    /// first used it gets a Settings.xml whose download root is a temp folder of this process; each
    /// test then starts with an empty store.
    /// </summary>
    public abstract class FeedStoreTestBase
    {
        protected static readonly string InstallPath = Path.GetDirectoryName(typeof(FeedRepository).Assembly.Location);
        protected static readonly string DownloadRoot = Path.Combine(Path.GetTempPath(), "feedcore-tests-" + Process.GetCurrentProcess().Id);

        static FeedStoreTestBase()
        {
            Directory.CreateDirectory(DownloadRoot);
            File.Delete(Path.Combine(InstallPath, "TrackState.xml"));
            File.WriteAllText(Path.Combine(InstallPath, "Settings.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"FeedRootPath\" value=\"" + DownloadRoot + "\" />" +
                "<add key=\"ShowUnsupportedFileTypes\" value=\"0\" />" +
                "</appSettings></configuration>");
        }

        protected FeedStoreTestBase()
        {
            FeedRepository.RootPath = Configuration.EnclosureDownloadPath;
            FeedRepository.RootFeed.Feeds.Clear();
            FeedRepository.Refresh();
            Configuration.TracksSortOrder = CoreHelper.SortOrder.ByNameAsc;
        }

        /// <summary>
        /// Adds a feed as the app's "add feed" command does (add to the root, save and reload) and
        /// returns the reloaded feed.
        /// </summary>
        protected static Feed AddFeed(string name, string folder, string url)
        {
            Feed f = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
            f.Name = name;
            if (folder != null)
                f.FeedPath = folder;
            f.FeedUrl = url;
            FeedRepository.RootFeed.Feeds.Add(f);
            FeedRepository.Refresh();
            return FeedRepository.GetFeedById(f.ID);
        }

        /// <summary>
        /// A fresh folder under the download root with the given files; each file gets a write time
        /// one day apart, the first the oldest.
        /// </summary>
        protected static string MakeFolder(string name, params string[] files)
        {
            string dir = Path.Combine(DownloadRoot, name + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(dir);
            for (int i = 0; i < files.Length; i++)
                WriteAudio(Path.Combine(dir, files[i]), null, DateTime.Now.AddDays(i - files.Length));
            return dir;
        }

        /// <summary>
        /// Writes a small "audio" file, with an ID3v2.3 title tag when a title is given.
        /// </summary>
        protected static void WriteAudio(string path, string title, DateTime time)
        {
            using (FileStream fs = File.Create(path))
            {
                if (title != null)
                {
                    byte[] text = Encoding.GetEncoding(28591).GetBytes(title);
                    int frame = text.Length + 1;
                    int size = frame + 10;
                    fs.Write(new byte[] { (byte)'I', (byte)'D', (byte)'3', 3, 0, 0, 0, 0, (byte)(size >> 7), (byte)(size & 0x7F) }, 0, 10);
                    fs.Write(new byte[] { (byte)'T', (byte)'I', (byte)'T', (byte)'2', 0, 0, (byte)(frame >> 8), (byte)frame, 0, 0, 0 }, 0, 11);
                    fs.Write(text, 0, text.Length);
                }
                fs.Write(new byte[64], 0, 64);
            }
            File.SetLastWriteTime(path, time);
        }

        /// <summary>
        /// Runs an action that asks through message boxes, answering each box with the given result.
        /// </summary>
        protected static void AnswerMessageBoxes(DialogResult answer, Action action)
        {
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                        Application.OpenForms[i].DialogResult = answer;
                };
                timer.Start();
                action();
            }
        }
    }
}
