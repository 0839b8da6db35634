/*
 * Signs in to the Google Reader web service and turns the user's subscription list into a tree of
 * Feed objects. LogIn requests a sign-in URL carrying the credentials and treats the session as
 * established once a Set-Cookie header has been captured; later requests send that cookie back.
 * GetFeedList fetches the subscription XML, ParseFeedList runs it through GoogleFeedListParser,
 * and BuildFeedList groups the subscriptions by their first label under a single root feed. All
 * state lives in static fields shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;

using System.Xml;

namespace symenia.Mobile.EvviDor.FeedCore.SysIntegration
{
    public static class GoogleReader
    {
        /// <summary>
        /// Raw Set-Cookie value from the first response after the last LogIn that carried one;
        /// IsLoggedIn only checks that it is non-empty.
        /// </summary>
        private static string _GoogleCookies;
        /// <summary>
        /// Rebuilt for every call by BuildGoogleRequest and then read by CallGoolge, so the two
        /// must run in that order.
        /// </summary>
        private static HttpWebRequest _webRequest;

        public static bool LogIn(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return false;
            }
            else
            {
                // Cleared first so the cookie from this sign-in is captured rather than an old
                // one. Redirects are off, so the headers read are those of the sign-in response
                // itself.
                _GoogleCookies = null;
                CallGoolge(GetLoginUrl(username, password), false);
                return IsLoggedIn;
            }
        }

        public static Feed GetFeedList()
        {
            if (!IsLoggedIn)
            {
                throw new System.ApplicationException("You must log in first!");
            }

            string gfl = CallGoolge("http://www.google.com/reader/api/0/subscription/list?output=xml", true);
            GObject rootObj = ParseFeedList(gfl);
            return BuildFeedList(rootObj);
        }

        public static bool IsLoggedIn
        {
            get { return !String.IsNullOrEmpty(_GoogleCookies); }
        }

        private static string GetLoginUrl(string username, string password)
        {
            // Both values are URI-escaped, so characters such as '&' or '+' in a password keep
            // their place in the query string.
            return String.Format("https://www.google.com/accounts/ServiceLoginAuth?continue=http%3A%2F%2Fwww.google.com%2Freader&service=reader&nui=1&Email={0}&Passwd={1}&PersistentCookie=yes&rmShown=1&null=Sign+in", Uri.EscapeDataString(username), Uri.EscapeDataString(password));
        }

        private static string CallGoolge(string url, bool allowRedirect)
        {
            HttpWebResponse response = null;
            string responseData = null;

            try
            {
                BuildGoogleRequest(url, allowRedirect);

                response = (HttpWebResponse)_webRequest.GetResponse();

                // Only the first cookie value is kept; later responses never overwrite it until
                // LogIn clears it.
                string cookies = response.Headers["Set-Cookie"];
                if (String.IsNullOrEmpty(_GoogleCookies) && !String.IsNullOrEmpty(cookies))
                {
                    _GoogleCookies = cookies;
                }

                Stream stream = response.GetResponseStream();

                StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                responseData = sr.ReadToEnd();
            }
            catch (WebException)
            {
                throw;
            } 
            catch { 
                throw;
            }
            finally
            {
                // The response is closed whether or not reading succeeded, and any exception
                // reaches the caller unchanged.
                if (response != null)
                    response.Close();
            }

            return responseData;

        }

        /// <summary>
        /// Create and initialize webRequest object.
        /// </summary>
        /// <param name="url">URL to retrieve</param>
        /// <param name="allowRedirect">Allow server to redirect from the original url?</param>
        private static void BuildGoogleRequest(string url, bool allowRedirect)
        {
            _webRequest = (HttpWebRequest)WebRequest.Create(url);
            // Sends the stored session cookie on every request once one is held.
            if (!String.IsNullOrEmpty(_GoogleCookies))
                _webRequest.Headers["Cookie"] = _GoogleCookies;

            _webRequest.Accept = "*/*";
            _webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.0.3705)";
            _webRequest.AllowAutoRedirect = allowRedirect;
        }

        public static GObject ParseFeedList(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new System.ApplicationException("Empty Google Feed List XML!");
            }

            lock (xml)
            {
                XmlReader reader = CreateReaderInternal(xml);
                try
                {
                    GoogleFeedListParser parser = new GoogleFeedListParser();
                    while (reader.Read())
                    {
                        parser.Handle(reader);
                    }
                    // RootObject is whatever the parser has built once every node has been read.
                    return parser.RootObject;
                }
                catch (Exception ex)
                {
                    // Any read or parse failure is logged with its message and replaced by a
                    // generic ApplicationException.
                    CoreHelper.WriteLogEntry("Unable to read Google feed list data! Error:" + ex.Message);
                    throw new System.ApplicationException("Invalid Google Feed Data!");
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

        }

        public static Feed BuildFeedList(GObject obj)
        {
            // Maps each label to its category feed, so all subscriptions sharing a first label
            // land in the same folder. For subscriptions labelled Tech, Tech and none, the root
            // gets one Tech feed holding two subscriptions, plus the unlabelled one directly under
            // the root.
            Dictionary<string, Feed> catMaps = new Dictionary<string, Feed>();
            Feed rootFeed = new Feed(Guid.NewGuid(), null);
            rootFeed.UpdateNameIfDefault("Google Reader Feeds");
            foreach (GObject feedObj in obj.List)
            {
                Feed holdingFeed;
                if (feedObj.List == null || feedObj.List.Count == 0)
                {
                    holdingFeed = rootFeed;
                }
                else
                {
                    // Only the first label is used; any further labels of a subscription are
                    // ignored.
                    string label = feedObj.List[0].Label;
                    if (catMaps.ContainsKey(label))
                    {
                        holdingFeed = catMaps[label];
                    }
                    else
                    {
                        holdingFeed = new Feed(Guid.NewGuid(), rootFeed);
                        holdingFeed.Name = label;
                        catMaps[label] = holdingFeed;
                        rootFeed.Feeds.Add(holdingFeed);
                    }
                }

                Feed newFeed = new Feed(Guid.NewGuid(), holdingFeed);

                newFeed.Name = feedObj.Title;
                newFeed.FeedUrl = feedObj.GetIDAsUrl();

                holdingFeed.Feeds.Add(newFeed);
            }
            return rootFeed;
        }

        /// <summary>
        /// Create XML reader
        /// </summary>
        internal static XmlReader CreateReaderInternal(string xml)
        {
            // External resolution is switched off, and comments, processing instructions and
            // whitespace are skipped, so the parser is handed no such nodes. Auto conformance also
            // accepts fragments.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = null;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreComments = true;
            settings.ConformanceLevel = ConformanceLevel.Auto;
            settings.IgnoreWhitespace = true;
            settings.ValidationType = ValidationType.None;

            StringReader sreader = new StringReader(xml);

            XmlTextReader xreader = new XmlTextReader(sreader);
            xreader.XmlResolver = null;

            return XmlReader.Create(xreader, settings);
        }
    }
}
