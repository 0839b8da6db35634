/*
 * Drives the app's non-feed commands and its settings forms through the fixture's UI thread, then
 * asserts on the views, the settings file, the scheduler repository and the programs recorded as
 * launched. Modal forms are handled with nested Modal.Answer callbacks: a command opens a form,
 * the callback edits private controls read by field name, and it closes the form with the form's
 * own menu handler. Each test that changes shared configuration, shortcut keys or scheduled tasks
 * puts the changed values back in a finally block and reloads the feeds, because all tests in the
 * "App" collection share one running app. The version check test stands in for the web site by
 * running a local TCP listener as the default HTTP proxy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStubs;
using symenia.Mobile.BeyondScheduler.Core.Objects;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;
using symenia.Mobile.EvviDor;
using symenia.Mobile.EvviDor.Controls;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.Forms.Settings;
using symenia.Mobile.EvviDor.Objects;
using Xunit;
using BatteryLevel = Microsoft.WindowsMobile.Status.BatteryLevel;
using Resources = symenia.Mobile.EvviDor.Properties.Resources;
using SchedulerConfiguration = symenia.Mobile.BeyondScheduler.Core.Configuration;
using MoveDirection = symenia.Mobile.EvviDor.Objects.Helpers.MoveDirection;
using ViewNames = symenia.Mobile.EvviDor.Objects.Helpers.ViewNames;

namespace App.Tests
{
    /// <summary>
    /// The app's other jobs: web pages, help and about, settings, scheduled updates and shortcut
    /// keys, each from its command; then the rules of the settings page.
    /// </summary>
    [Collection("App")]
    public class SettingsTests
    {
        private readonly AppFixture m_App;

        public SettingsTests(AppFixture app)
        {
            m_App = app;
            // Runs on the app's UI thread through the fixture, as every Configuration and view
            // access in these tests does, and happens again for each test because xUnit builds a
            // new instance per test.
            m_App.Ui(delegate { Configuration.EnableScreenTransitions = false; });
        }

        private static string SettingsFile
        {
            // Reads the file fresh on each call, so a test sees what the last SaveSettings wrote,
            // and assertions search its raw text.
            get { return File.ReadAllText(Path.Combine(AppFixture.InstallPath, "Settings.xml")); }
        }

        private static string Setting(string key, string value)
        {
            // Setting("FeedsSortOrder", "1") gives key="FeedsSortOrder" value="1", so a match
            // needs both attributes in that order with double quotes.
            return "key=\"" + key + "\" value=\"" + value + "\"";
        }

        private bool WaitForOpened(string entry)
        {
            // Polls every 50 ms for up to 5 seconds and returns false on timeout instead of
            // throwing, so the caller's Assert.True reports which launch never appeared.
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!Modal.Opened().Contains(entry))
            {
                if (DateTime.Now > end)
                    return false;
                System.Threading.Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Opens Settings, then its General page, and runs edit on the page in its holder.
        /// </summary>
        private static void EditGeneralSettings(Action<Form, GeneralSettings> edit)
        {
            // The settings form's callback opens the General page's holder with menuOpen_Click and
            // passes edit the holder and its m_Page field. Edit must close the holder itself, with
            // menuDone_Click or menuCancel_Click. Once it returns, menuDone_Click closes the
            // settings form.
            Modal.Answer(CommandManager.CmdShowSettingsForm, delegate(Form settings)
                         {
                             Modal.Answer(() => Modal.Click(settings, "menuOpen_Click"), holder => edit(holder, (GeneralSettings)Modal.Member(holder, "m_Page")));
                             Modal.Click(settings, "menuDone_Click");
                         });
        }

        private static T Control<T>(GeneralSettings page, string name)
        {
            // Reads a private field by name and casts it, so a renamed field or a different
            // control type fails here with an exception.
            return (T)Modal.Member(page, name);
        }

        #region Jobs
        [Fact]
        public void PublicLinksOpenInTheBrowserViewOrTheProgramsTheyName()
        {
            // The tests check only which view shows and which program entries get recorded, not
            // any page content.
            Uri page = new Uri("http://127.0.0.1:9/page.htm");
            m_App.Ui(delegate
                     {
                         // With no external handler set, a public link opens in the in-app
                         // WebBrowser view, and stopping the load keeps that view current.
                         CommandManager.NavigateToPublicExternalUrl(page, "Page");
                         Assert.Equal(ViewNames.WebBrowser, ViewManager.CurrentViewName);
                         CommandManager.CmdWebBrowserStop();
                         Assert.Equal(ViewNames.WebBrowser, ViewManager.CurrentViewName);
                         CommandManager.CmdGoToView(ViewNames.Feeds);

                         // Once a handler is set, the same link goes to that program instead and
                         // the current view stays Feeds; the launch shows up later as
                         // "iexplore.exe=" plus the URL.
                         Configuration.ExternalUrlHandler = "iexplore.exe %1";
                         try
                         {
                             CommandManager.NavigateToPublicExternalUrl(page, "Page");
                             Assert.Equal(ViewNames.Feeds, ViewManager.CurrentViewName);
                         }
                         finally
                         {
                             // Cleared in finally so the other tests get the in-app browser path
                             // again even if the assertion above fails.
                             Configuration.ExternalUrlHandler = "";
                         }
                         CommandManager.CmdOpenExternalBrowser("http://127.0.0.1:9/browser.htm");
                         CommandManager.CmdExecuteCommandLine("iexplore.exe http://127.0.0.1:9/command.htm");
                     });
            // These waits run after Ui returns, so all three launches have been requested before
            // any polling starts.
            Assert.True(WaitForOpened("iexplore.exe=" + page));
            Assert.True(WaitForOpened("iexplore.exe=http://127.0.0.1:9/browser.htm"));
            Assert.True(WaitForOpened("iexplore.exe=http://127.0.0.1:9/command.htm"));
        }

        [Fact]
        public void HelpUpdatesDonateAndSuggestOpenTheirPagesAndAboutShowsVersionsAndMemory()
        {
            m_App.Ui(delegate
                     {
                         // Help opens in the FeedContent view, and each page command after it is
                         // recognised by the master form's caption.
                         CommandManager.CmdShowHelp();
                         Assert.Equal(ViewNames.FeedContent, ViewManager.CurrentViewName);
                         Assert.Equal("BeyondPod Help", symenia.Mobile.EvviDor.Forms.Master.MasterForm.Text);
                         Assert.True(File.Exists(Configuration.HelpFilePath.LocalPath));
                         Assert.True(File.Exists(Configuration.WelcomeFilePath.LocalPath));
                         CommandManager.CmdCheckForUpdates();
                         Assert.Equal("BeyondPod Updates", symenia.Mobile.EvviDor.Forms.Master.MasterForm.Text);
                         CommandManager.CmdOpenDonatePage();
                         Assert.Equal("Support Beyondpod", symenia.Mobile.EvviDor.Forms.Master.MasterForm.Text);
                         CommandManager.CmdOpenSuggestPage();
                         Assert.Equal("Suggest Feature", symenia.Mobile.EvviDor.Forms.Master.MasterForm.Text);
                         CommandManager.CmdGoToView(ViewNames.Feeds);

                         // Pressing OK answers the About box; the first string returned holds its
                         // text.
                         string about = Modal.Answer(CommandManager.CmdShowAboutScreen, Modal.Press(DialogResult.OK))[0];
                         Assert.Contains("EvviDor " + Configuration.ProductVersion, about);
                         Assert.Contains("Runtime: " + Environment.Version, about);
                         // The regex only requires a digit right after the label, because the
                         // memory figures change from run to run.
                         Assert.Matches("Managed memory: [0-9]", about);
                         Assert.Matches("Process memory: [0-9]", about);

                         // The Feeds view's footer shows the version, its header the pledge or the site's message.
                         KineticFeedsView feeds = (KineticFeedsView)ViewManager.Feeds;
                         Assert.Equal(string.Format(Resources.DefaultFooterText, Configuration.ProductVersion), feeds.BackgroundFooterText);
                         // The expected header reads the same HasMessage flag the view uses, so
                         // the check holds whether or not a site message was loaded, for example
                         // by the version check test.
                         Assert.Equal(VersionCheckManager.VersionInfo.HasMessage ? VersionCheckManager.VersionInfo.Message : Resources.DonationPledgeMessage, feeds.BackgroundHeaderText);
                     });
        }

        [Fact]
        public void TheVersionCheckReachesTheSiteThroughTheProxyAndKnowsOfTheNewVersion()
        {
            // This machine stands in for the site: the check reaches it as its proxy.
            TcpListener site = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the OS pick a free port, which is then read back from LocalEndpoint to
            // build the proxy address.
            site.Start();
            string request = null;
            Thread answer = new Thread(delegate()
                                       {
                                           using (TcpClient client = site.AcceptTcpClient())
                                           using (StreamReader reader = new StreamReader(client.GetStream()))
                                           {
                                               // Keeps only the request line, then reads header
                                               // lines up to the blank line that ends them before
                                               // it replies.
                                               request = reader.ReadLine();
                                               while (reader.ReadLine() != "") { }
                                               // An HTTP/1.0 reply with no length header ends when
                                               // the connection closes at the end of the using
                                               // block; its body carries the two values the test
                                               // later expects.
                                               byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\nPublicVersion=99.0\r\nMessage=Hello\r\n");
                                               client.GetStream().Write(reply, 0, reply.Length);
                                           }
                                       });
            answer.Start();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // With the default proxy pointed at the listener, the check's request reaches it
            // whatever host its URL names, and the request line carries the absolute URL.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)site.LocalEndpoint).Port);
            // Deleted beforehand so no stored version info from an earlier run is left, and again
            // in finally so none is left behind.
            File.Delete(Configuration.VersionInfoPath);
            try
            {
                // asked again while the start-up check may still be under way
                for (int i = 0; i < 200 && !answer.Join(50); i++)
                    VersionCheckManager.CheckForNewVersionIfNeeded();
                Assert.False(answer.IsAlive, "the check did not come");
                // The reply is handled apart from the listener thread, so this waits up to another
                // 5 seconds (100 x 50 ms) for the new version to register.
                for (int i = 0; i < 100 && !VersionCheckManager.VersionInfo.IsNewPublicVersionAvailable; i++)
                    Thread.Sleep(50);
                // The trailing space makes the URL match the whole request target and not just its
                // prefix.
                Assert.StartsWith("GET " + Configuration.AutoVersionCheckURL + " ", request);
                Assert.Equal(new Version(99, 0), VersionCheckManager.VersionInfo.LastPublicVersion);
                Assert.Equal("Hello", VersionCheckManager.VersionInfo.Message);
                Assert.True(VersionCheckManager.VersionInfoAgeInHours < 1);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                site.Stop();
                File.Delete(Configuration.VersionInfoPath);
            }
        }

        [Fact]
        public void GeneralSettingsAreSavedToTheSettingsFileAndReloadTheViews()
        {
            // Two feeds, one track each; only their names are kept for the ordering check.
            string first = m_App.AddFeedWithTracks(1)[0].ParentFeed.Name;
            string second = m_App.AddFeedWithTracks(1)[0].ParentFeed.Name;
            m_App.Ui(delegate
                     {
                         // The original values are saved here and written back in finally.
                         CoreHelper.SortOrder feedOrder = Configuration.FeedsSortOrder, trackOrder = Configuration.TracksSortOrder;
                         bool cellular = Configuration.AllowCellularConnections;
                         try
                         {
                             EditGeneralSettings(delegate(Form holder, GeneralSettings page)
                                                 {
                                                     Assert.Equal(Configuration.EnclosureDownloadPath, Control<TextBox>(page, "RootDirectory").Text);
                                                     // The index comes from the enum value, so this
                                                     // relies on the combo's entries being in enum order;
                                                     // the saved values "1" and "2" below are those same
                                                     // enum values.
                                                     Control<ComboBox>(page, "FeedSortOrder").SelectedIndex = (int)CoreHelper.SortOrder.ByNameDesc;
                                                     Control<ComboBox>(page, "TracksSortOrder").SelectedIndex = (int)CoreHelper.SortOrder.ByDateAsc;
                                                     Control<CheckBox>(page, "AllowCellularConnection").Checked = !cellular;
                                                     Control<CheckBox>(page, "EnableUpdateOnStartup").Checked = false;
                                                     Control<CheckBox>(page, "EnableUpdateOnFeedOpen").Checked = true;
                                                     Control<CheckBox>(page, "EnableScreenTransitions").Checked = false;
                                                     // Index 1 turns automatic deletions off, which is
                                                     // saved as "0".
                                                     Control<ComboBox>(page, "AllowAutoDeletions").SelectedIndex = 1;
                                                     Modal.Click(holder, "menuDone_Click");
                                                 });
                             Assert.Equal(CoreHelper.SortOrder.ByNameDesc, Configuration.FeedsSortOrder);
                             Assert.Equal(CoreHelper.SortOrder.ByDateAsc, Configuration.TracksSortOrder);
                             Assert.False(Configuration.AllowAutoTrackDeletions);
                             string saved = SettingsFile;
                             Assert.Contains(Setting("FeedsSortOrder", "1"), saved);
                             Assert.Contains(Setting("TracksSortOrder", "2"), saved);
                             // Cellular access was flipped, so the expected saved flag is the
                             // opposite of the original.
                             Assert.Contains(Setting("AllowCellularConnections", cellular ? "0" : "1"), saved);
                             Assert.Contains(Setting("UpdateOnFeedOpen", "1"), saved);
                             Assert.Contains(Setting("AllowAutoTrackDeletions", "0"), saved);

                             // The reloaded Feeds view lists the feeds in the new order.
                             List<string> names = new List<string>();
                             foreach (Feed feed in ((KineticFeedsView)ViewManager.Feeds).Items)
                                 names.Add(feed.Name);
                             // ByNameDesc puts the larger name first. If first is "B" and second
                             // "A", the compare is positive and first must come before second;
                             // otherwise it must come after.
                             Assert.Equal(string.Compare(first, second, StringComparison.CurrentCultureIgnoreCase) > 0, names.IndexOf(first) < names.IndexOf(second));
                         }
                         finally
                         {
                             // Update on feed open and automatic deletions are set to fixed values
                             // here, not to values read before the test.
                             Configuration.FeedsSortOrder = feedOrder;
                             Configuration.TracksSortOrder = trackOrder;
                             Configuration.AllowCellularConnections = cellular;
                             Configuration.UpdateOnFeedOpen = false;
                             Configuration.AllowAutoTrackDeletions = true;
                             Configuration.SaveSettings();
                             // Reloads the feeds and views so later tests see the restored sort
                             // orders.
                             CommandManager.InitializeFeeds();
                         }
                     });
        }

        [Fact]
        public void UpdatingOnScheduleCreatesEditsAndClearsTheDevicesUpdateTask()
        {
            m_App.Ui(delegate
                     {
                         // Removes any update tasks left from before so Assert.Single below counts
                         // only the task this test creates.
                         foreach (ScheduledTask old in TaskRepository.GetTasksByOperationType(typeof(OperationStartBeyondPodUpdate)))
                             TaskRepository.UnregisterTask(old);
                         CategoryManager.AddCategory("Scheduled");
                         // Tomorrow at 07:30; only the time of day is compared later.
                         DateTime start = DateTime.Today.AddDays(1).AddHours(7).AddMinutes(30);
                         EditGeneralSettings(delegate(Form holder, GeneralSettings page)
                                             {
                                                 Control<CheckBox>(page, "EnableAutoUpdate").Checked = true;
                                                 Modal.Answer(() => Modal.Click(page, "OnUpdateScheduleClicked"), delegate(Form schedule)
                                                              {
                                                                  ComboBox category = (ComboBox)Modal.Member(schedule, "CategoryToUpdate");
                                                                  // The schedule form starts on the All Feeds
                                                                  // category.
                                                                  Assert.Same(CategoryManager.AllFeeds, category.SelectedItem);
                                                                  category.SelectedItem = CategoryManager.GetCategoryByValue("Scheduled");
                                                                  ((DateTimePicker)Modal.Member(schedule, "ctrlStartTime")).Value = start;
                                                                  ((TextBox)Modal.Member(schedule, "txtInterval")).Text = "3";
                                                                  ((ComboBox)Modal.Member(schedule, "cmbRecurrence")).SelectedIndex = 0;
                                                                  ((ComboBox)Modal.Member(schedule, "cmbBatteryLevel")).SelectedIndex = 2;
                                                                  Modal.Click(schedule, "menuDone_Click");
                                                              });
                                                 Modal.Click(holder, "menuDone_Click");
                                             });
                         ScheduledTask task = Assert.Single(TaskRepository.GetTasksByOperationType(typeof(OperationStartBeyondPodUpdate)));
                         Assert.True(task.Active);
                         Assert.True(task.Event.ExistOnDevice);
                         Assert.Equal(start.TimeOfDay, task.Event.UnadjustedStartTime.Value.TimeOfDay);
                         Assert.Equal(3, task.Event.RecurrenceInterval);
                         Assert.Equal(TimeSpan.FromHours(1), task.Event.RecurrencePeriod);
                         Assert.Equal(BatteryLevel.High, task.MinBatteryLevelRequired);
                         Assert.Equal("Scheduled", ((OperationStartBeyondPodUpdate)task.Operation).CategoryToUpdate);
                         Assert.Equal(Path.Combine(AppFixture.InstallPath, "EvviDor.exe"), ((OperationStartBeyondPodUpdate)task.Operation).BeyondPodPath);
                         // The app looks up the category to update from the task number and must
                         // get the same category object.
                         Assert.Same(CategoryManager.GetCategoryByValue("Scheduled"), Helpers.GetScheduledUpdateCategoryForTaskNumber(task.TaskNumber));
                         // The scheduler repository file must hold the task's ID and its category
                         // name.
                         string stored = File.ReadAllText(SchedulerConfiguration.RepositoryFilePath);
                         Assert.Contains(task.TaskID, stored);
                         Assert.Contains("Scheduled", stored);

                         EditGeneralSettings(delegate(Form holder, GeneralSettings page)
                                             {
                                                 Assert.True(Control<CheckBox>(page, "EnableAutoUpdate").Checked);
                                                 Control<CheckBox>(page, "EnableAutoUpdate").Checked = false;
                                                 Modal.Click(holder, "menuDone_Click");
                                             });
                         // Unchecking leaves this same task object in place, but makes it inactive
                         // and removes it from the device.
                         Assert.False(task.Active);
                         Assert.False(task.Event.ExistOnDevice);
                         CommandManager.InitializeFeeds();
                     });
        }

        [Fact]
        public void AnAssignedShortcutKeyRunsItsCommandFromEveryViewAndIsSaved()
        {
            TrackList tracks = m_App.AddFeedWithTracks(60);
            m_App.Ui(delegate
                     {
                         ViewManager.MediaPlayer.PlayTracks(tracks, tracks[0]);
                         ViewManager.MediaPlayer.Pause();
                         // Raises the volume to 100 one step at a time so the end level shows
                         // exactly how many presses took effect.
                         while (ViewManager.MediaPlayer.VolumeLevel < 100)
                             ViewManager.MediaPlayer.ChangeVolume(MoveDirection.Forward);
                         Modal.Answer(CommandManager.CmdShowShortcutEditorForm, delegate(Form editor)
                                      {
                                          ListView commands = (ListView)Modal.Member(editor, "CommandList");
                                          foreach (ListViewItem item in commands.Items)
                                              item.Selected = (Commands)item.Tag == Commands.Volume_Down;
                                          // The key capture form gets F7 through the protected
                                          // OnKeyDown, called by reflection as if the key had been
                                          // pressed.
                                          Modal.Answer(() => Modal.Click(editor, "menuAssign_Click"),
                                                       capture => typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                                                                                 .Invoke(capture, new object[] { new KeyEventArgs(Keys.F7) }));
                                          Modal.Click(editor, "menuDone_Click");
                                      });
                         try
                         {
                             // The mapping is saved to the settings file as key=command.
                             Assert.Contains("F7=Volume_Down", SettingsFile);
                             foreach (ViewNames view in new ViewNames[] { ViewNames.Feeds, ViewNames.Tracks, ViewNames.Player, ViewNames.FeedContent })
                             {
                                 CommandManager.CmdGoToView(view);
                                 // Each of the four views gets the same F7 through its OnKeyDown,
                                 // so the shortcut has to work in every one of them.
                                 typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                                                .Invoke(ViewManager.CurrentView, new object[] { new KeyEventArgs(Keys.F7) });
                             }
                             // The four presses together take the volume from 100 to 60, 10 per
                             // press.
                             Assert.Equal(60, ViewManager.MediaPlayer.VolumeLevel);
                         }
                         finally
                         {
                             // Keys.None clears the binding; the mappings and settings are then
                             // saved so the key stays free for later tests.
                             ShortcutKeyManager.SetKey(Commands.Volume_Down, Keys.None);
                             ShortcutKeyManager.SaveMappings();
                             Configuration.SaveSettings();
                             CommandManager.InitializeFeeds();
                         }
                     });
        }
        #endregion

        #region Settings page rules
        [Fact]
        public void AMissingDownloadFolderIsKeptOnlyWhenConfirmed()
        {
            m_App.Ui(delegate
                     {
                         string folder = Configuration.EnclosureDownloadPath;
                         EditGeneralSettings(delegate(Form holder, GeneralSettings page)
                                             {
                                                 // A folder that does not exist, so Done asks for
                                                 // confirmation before keeping it.
                                                 Control<TextBox>(page, "RootDirectory").Text = "/nonexistent/podcasts";
                                                 // Answering No to the question keeps the holder
                                                 // open, and the first returned string is the
                                                 // question's text.
                                                 string asked = Modal.Answer(() => Modal.Click(holder, "menuDone_Click"), Modal.Press(DialogResult.No))[0];
                                                 Assert.Contains(Resources.InvalidFeedsFolderTitle, asked);
                                                 Assert.True(holder.Visible);
                                                 Modal.Click(holder, "menuCancel_Click");
                                             });
                         // Cancel closed the holder, so the download path is unchanged.
                         Assert.Equal(folder, Configuration.EnclosureDownloadPath);
                         CommandManager.InitializeFeeds();
                     });
        }
        #endregion
    }
}
