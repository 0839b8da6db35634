using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using symenia.Mobile.EvviDor;
using symenia.Mobile.EvviDor.Controls;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.Forms;
using symenia.Mobile.EvviDor.Objects;
using Xunit;
using MoveDirection = symenia.Mobile.EvviDor.Objects.Helpers.MoveDirection;
using ViewNames = symenia.Mobile.EvviDor.Objects.Helpers.ViewNames;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>
    /// Starts the app as Program.Main does (splash, then the main form) on its own UI thread, with a
    /// store whose root is a temp folder of this process; the tests drive it through Ui(...).
    /// </summary>
    public class AppFixture : IDisposable
    {
        public static readonly string InstallPath = Path.GetDirectoryName(typeof(FeedRepository).Assembly.Location);
        public readonly string Root = Path.Combine(Path.GetTempPath(), "app-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        private readonly Thread m_UiThread;

        public AppFixture()
            : this(null)
        {
        }

        /// <summary>
        /// Starts the app after prepare has written the store it is to find.
        /// </summary>
        protected AppFixture(Action<string> prepare)
        {
            // The stand-ins for the desktop's opener and the device's programs (stubs/) come first on PATH.
            string stubs = Path.GetFullPath(Path.Combine(InstallPath, "../../../../stubs"));
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Directory.CreateDirectory(Root);
            File.Delete(Path.Combine(InstallPath, "TrackState.xml"));
            File.WriteAllText(Path.Combine(InstallPath, "Settings.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"FeedRootPath\" value=\"" + Root + "\" />" +
                "<add key=\"EnableScreenTransitions\" value=\"0\" />" +
                "</appSettings></configuration>");

            if (prepare != null)
                prepare(Root);

            ManualResetEvent started = new ManualResetEvent(false);
            m_UiThread = new Thread(delegate()
                                    {
                                        Program.ShowSplashScreen();
                                        Master master = new Master(new CmdArgs());
                                        master.Load += delegate { started.Set(); };
                                        Application.Run(master);
                                    });
            m_UiThread.Start();
            Assert.True(started.WaitOne(30000), "the app did not start");
        }

        public T Ui<T>(Func<T> f)
        {
            return (T)Master.MasterForm.Invoke(f);
        }

        public void Ui(Action a)
        {
            Master.MasterForm.Invoke(a);
        }

        /// <summary>
        /// Waits (the UI thread runs on) until done holds on the UI thread; false on time-out.
        /// </summary>
        public bool WaitFor(Func<bool> done, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!Ui(done))
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// A feed (added as the app's "add feed" does) whose folder holds silent WAV files of the
        /// given lengths in seconds, named t0.wav, t1.wav, …; returns its tracks in that order.
        /// </summary>
        public TrackList AddFeedWithTracks(params int[] seconds)
        {
            string dir = Path.Combine(Root, "Feed" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(dir);
            for (int i = 0; i < seconds.Length; i++)
                WriteWave(Path.Combine(dir, "t" + i + ".wav"), seconds[i]);
            return Ui(delegate
                      {
                          Feed f = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
                          f.Name = Path.GetFileName(dir);
                          f.FeedPath = dir;
                          FeedRepository.RootFeed.Feeds.Add(f);
                          FeedRepository.Refresh();
                          TrackList tracks = new TrackList();
                          tracks.AddRange(FeedRepository.GetFeedById(f.ID).Tracks);
                          tracks.Sort(delegate(Track a, Track b) { return string.Compare(a.TrackPath, b.TrackPath); });
                          return tracks;
                      });
        }

        /// <summary>
        /// 8-bit mono PCM at 1000 bytes a second.
        /// </summary>
        private static void WriteWave(string path, int seconds)
        {
            int data = seconds * 1000;
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(1000); w.Write(1000); w.Write((short)1); w.Write((short)8);
                w.Write("data".ToCharArray()); w.Write(data); w.Write(new byte[data]);
            }
        }

        public bool WaitForExit(int milliseconds)
        {
            return m_UiThread.Join(milliseconds);
        }

        public void Dispose()
        {
            if (!m_UiThread.IsAlive)
                return;
            Ui(delegate
               {
                   Master.MasterForm.ForceApplicationExit = true;
                   Master.MasterForm.Close();
               });
            m_UiThread.Join(10000);
        }
    }

    /// <summary>
    /// The app runs once per process: every test class that drives it shares one fixture.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
