/*
 * Parses an OPML file into a Feed tree. Each XmlReader node from RssFeedCache.CreateReader goes to
 * an OpmlFeedParser, and the method returns the parser's root Feed. An empty path throws, and a
 * missing file returns null. Any read or parse error is logged and rethrown as an
 * ApplicationException naming the file, and the reader is closed in every case.
 */
using System;
using System.Xml;
using symenia.Mobile.EvviDor.FeedCore.RSS.Parsers;
using System.IO;

namespace symenia.Mobile.EvviDor.FeedCore.RSS {
	/// <summary>
	/// A class to manage and parse OPML files.
	/// </summary>
    public class OpmlManager {
        public static Feed LoadOpml(string file)
        {
			Feed opmlFeed = null;

			if (String.IsNullOrEmpty(file)) throw new ApplicationException("The OPML Path is invalid!");
			lock (file) {
				if (File.Exists(file)) {
					XmlReader reader = null;
					try {
                        reader = RssFeedCache.CreateReader(file);
						
						OpmlFeedParser parser = new OpmlFeedParser();
						while (reader.Read()) parser.Handle(reader);
						opmlFeed = parser.Feed;
					} catch (Exception ex) {
						CoreHelper.WriteLogEntry("Unable to read the OPML data for feed " + file + " Error:" + ex.Message);
						throw new ApplicationException(String.Format("File: '{0}' is not a valid OPML file!", file));
					} finally {
						if (reader != null)
							reader.Close();
					}
				}	
			}
			return opmlFeed;
        }
    }
}
