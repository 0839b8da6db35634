/*
 * Stand-in for Microsoft.WindowsMobile.PocketOutlook(.MessageInterception): the phone's SMS inbox
 * and its message interceptors. An SMS arrives when a text file (its body) is placed in the "sms"
 * folder of the device-state folder; a live interceptor whose condition the body meets receives it
 * on the thread that created the interceptor, and the file is removed (NotifyAndDelete). An
 * application launcher registration (its condition and program) is kept in sms-launchers.txt.
 */
using System;
using System.IO;
using System.Threading;
using DeviceStubs;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class Message
    {
    }

    public class SmsMessage : Message
    {
        private readonly string _Body;

        public SmsMessage(string body)
        {
            _Body = body;
        }

        public string Body
        {
            get { return _Body; }
        }
    }
}

namespace Microsoft.WindowsMobile.PocketOutlook.MessageInterception
{
    public enum InterceptionAction
    {
        NotifyAndDelete
    }

    public enum MessageProperty
    {
        Body
    }

    public enum MessagePropertyComparisonType
    {
        Contains
    }

    public class MessageCondition
    {
        private readonly MessageProperty _Property;
        private readonly MessagePropertyComparisonType _ComparisonType;
        private readonly string _ComparisonValue;
        private readonly bool _CaseSensitive;

        public MessageCondition(MessageProperty property, MessagePropertyComparisonType comparisonType, string comparisonValue, bool caseSensitive)
        {
            _Property = property;
            _ComparisonType = comparisonType;
            _ComparisonValue = comparisonValue;
            _CaseSensitive = caseSensitive;
        }

        internal bool IsMetBy(string body)
        {
            return body.IndexOf(_ComparisonValue, _CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal string Serialize()
        {
            return string.Join("|", new string[] { _Property.ToString(), _ComparisonType.ToString(), _CaseSensitive.ToString(), _ComparisonValue });
        }

        internal static MessageCondition Deserialize(string text)
        {
            string[] parts = text.Split(new char[] { '|' }, 4);
            return new MessageCondition((MessageProperty)Enum.Parse(typeof(MessageProperty), parts[0]),
                                        (MessagePropertyComparisonType)Enum.Parse(typeof(MessagePropertyComparisonType), parts[1]),
                                        parts[3], bool.Parse(parts[2]));
        }
    }

    public class MessageInterceptorEventArgs : EventArgs
    {
        private readonly Message _Message;

        public MessageInterceptorEventArgs(Message message)
        {
            _Message = message;
        }

        public Message Message
        {
            get { return _Message; }
        }
    }

    public delegate void MessageInterceptorEventHandler(object sender, MessageInterceptorEventArgs e);

    public class MessageInterceptor : IDisposable
    {
        private const string LaunchersFile = "sms-launchers.txt";
        private readonly SynchronizationContext _Context;
        private readonly Timer _Inbox;
        private MessageCondition _MessageCondition;
        private string _ApplicationId;
        private readonly System.Collections.Generic.List<string> _Delivered = new System.Collections.Generic.List<string>();

        public event MessageInterceptorEventHandler MessageReceived;

        public MessageInterceptor(InterceptionAction action)
        {
            _Context = SynchronizationContext.Current;
            _Inbox = new Timer(CheckInbox, null, 500, 500);
        }

        /// <summary>
        /// The interceptor of a registered application launcher, with its condition.
        /// </summary>
        public MessageInterceptor(string applicationId)
            : this(InterceptionAction.NotifyAndDelete)
        {
            _ApplicationId = applicationId;
            string registration = DeviceState.Get(LaunchersFile, applicationId, null);
            if (registration != null)
                _MessageCondition = MessageCondition.Deserialize(registration.Substring(registration.IndexOf('|') + 1));
        }

        public MessageCondition MessageCondition
        {
            get { return _MessageCondition; }
            set { _MessageCondition = value; }
        }

        public static bool IsApplicationLauncherEnabled(string applicationId)
        {
            return DeviceState.Get(LaunchersFile, applicationId, null) != null;
        }

        public void EnableApplicationLauncher(string applicationId, string application)
        {
            _ApplicationId = applicationId;
            DeviceState.Set(LaunchersFile, applicationId, application + "|" + _MessageCondition.Serialize());
        }

        public void DisableApplicationLauncher()
        {
            if (_ApplicationId != null)
                DeviceState.Set(LaunchersFile, _ApplicationId, null);
            _Inbox.Dispose();
        }

        public void Dispose()
        {
            _Inbox.Dispose();
        }

        private void CheckInbox(object state)
        {
            string inbox = Path.Combine(DeviceState.Folder, "sms");
            if (MessageReceived == null || _MessageCondition == null || !Directory.Exists(inbox) || !Monitor.TryEnter(_Delivered))
                return;
            foreach (string file in Directory.GetFiles(inbox))
            {
                if (_Delivered.Contains(file))
                    continue;
                string body;
                try { body = File.ReadAllText(file); }
                catch (IOException) { continue; }
                if (!_MessageCondition.IsMetBy(body))
                    continue;
                _Delivered.Add(file);
                File.Delete(file);
                MessageInterceptorEventArgs args = new MessageInterceptorEventArgs(new SmsMessage(body));
                if (_Context != null)
                    _Context.Post(delegate { MessageReceived(this, args); }, null);
                else
                    MessageReceived(this, args);
            }
            Monitor.Exit(_Delivered);
        }
    }
}
