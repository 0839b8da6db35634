/*
 * Watches incoming SMS for the key marker in the body and adds each URL listed after it as a new
 * feed under the root feed. The app-launch mode registers a persistent launcher under APP_ID with
 * this assembly's path, while the session mode only listens while the process runs. Both modes
 * share the single static _SMSCatcher, and each new interceptor disposes the previous one.
 */
using System;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.UiCore;
using symenia.Mobile.EvviDor.Properties;
using System.Reflection;

namespace symenia.Mobile.EvviDor.Objects.RSS {
	static class SMSMessageInterceptor {
		private const string APP_ID = "BeyondPod";
		private const string KEY = "BeyondPodRSS:";
		static MessageInterceptor _SMSCatcher;

		public static void StartAppLaunchInterceptor() {
			// If the launcher is already registered, this attaches to it by ID. Otherwise it
			// creates a new interceptor and registers this assembly to be started on matching
			// messages.
			if (MessageInterceptor.IsApplicationLauncherEnabled(APP_ID)) {
				_SMSCatcher = new MessageInterceptor(APP_ID);
			}
			else {
				BuildInterceptor();
				_SMSCatcher.EnableApplicationLauncher(APP_ID, Assembly.GetExecutingAssembly().GetName().CodeBase);
			}
			if (_SMSCatcher != null) {
				_SMSCatcher.MessageReceived += new MessageInterceptorEventHandler(OnMessageReceived);
			}
		}
		/// <summary>
		/// Disposes the current interceptor, then opens any registered launcher by ID to disable
		/// it.
		/// </summary>
		public static void StopAppLaunchInterceptor() {
			if (_SMSCatcher != null) {
				_SMSCatcher.Dispose();
			}
			if (MessageInterceptor.IsApplicationLauncherEnabled(APP_ID)) {
				_SMSCatcher = new MessageInterceptor(APP_ID);
				_SMSCatcher.DisableApplicationLauncher();
			}//if
		}

		public static void StartSessionInterception() {
			BuildInterceptor();
			if (_SMSCatcher != null) {
				_SMSCatcher.MessageReceived += new MessageInterceptorEventHandler(OnMessageReceived);
			}

		}
		private static void BuildInterceptor() {
			if (_SMSCatcher != null) {
				_SMSCatcher.Dispose();
			}
			// NotifyAndDelete raises the event and removes the message; the false argument makes
			// the body match case-insensitive, in line with the IndexOf check in ImportFeeds.
			_SMSCatcher = new MessageInterceptor(InterceptionAction.NotifyAndDelete);
			_SMSCatcher.MessageCondition = new MessageCondition(MessageProperty.Body, MessagePropertyComparisonType.Contains, KEY, false);
		}
		private static void OnMessageReceived(object sender, MessageInterceptorEventArgs e) {
			SmsMessage sms = (Microsoft.WindowsMobile.PocketOutlook.SmsMessage)e.Message;
			ImportFeeds(sms.Body);
		}
		/// <summary>
		/// Takes the text after the first key occurrence and splits it on comma, semicolon or pipe.
		/// For example, "BeyondPodRSS: a, b|c" yields a, b and c. Blank entries are skipped, and a
		/// URL that already exists shows its own message.
		/// </summary>
		private static void ImportFeeds(string body) {
			int pos = body.IndexOf(KEY, StringComparison.InvariantCultureIgnoreCase);
			string feedsString = body.Substring(pos + KEY.Length);
			char[] sep = new char[] { ',',';','|' };
			string[] feeds = feedsString.Split(sep);
			int importedCount = 0;
			foreach (string feedUrl in feeds) {
				string url = feedUrl.Trim();
				if (url.Length == 0) {
					continue;
				}
				if (FeedRepository.GetFeedByUrl(url) != null) {
					MessageBoxEx.Show(string.Format(Resources.SMSImportFeedExistsMsg, url), Resources.SMSImportFeedExistsTitle);
				}//if feed exists
				else {
					Feed feed = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
					feed.FeedUrl = url;
					feed.Name = url;
					FeedRepository.RootFeed.Feeds.Add(feed);
					importedCount++;
				}//if feed doesn't exist
			}//foreach
			// The summary message is shown even when the import count is zero.
			if (importedCount > 0)
				FeedRepository.Refresh(); // saves the store and reloads the views
			MessageBoxEx.Show(string.Format(Resources.SMSImportCompleteMsg, importedCount), Resources.SMSImportCompleteTitle);
		}
	}//class
}
