/*
 * Reads an OPML subscription file into a Feed by feeding each XML node, in document order, to an
 * OpmlFeedParser and then taking the Feed it has built. A null or empty path throws at once. A
 * path to a file that does not exist returns null. Any failure while reading or parsing is logged
 * and rethrown as an ApplicationException that names the file.
 */
using System;
using System.IO;
using System.Xml;
using symenia.Mobile.EvviDor.FeedCore;

namespace symenia.Mobile.EvviDor.Objects.RSS
{
    /// <summary>
    /// Summary description for OpmlManager
    /// </summary>
    public class OpmlManager
    {
        public static Feed LoadOpml(string file)
        {
            Feed opmlFeed = null;

            if (string.IsNullOrEmpty(file))
                throw new ApplicationException("The OPML Path is invalid!");

            //Lock the current feed - lock key by URL - we can have mulitple feeds in the list 
            lock (file)
            {
                // A missing file is not treated as an error: the method skips the block and
                // returns null, so callers must check for it.
                if (File.Exists(file))
                {
                    // The reader is declared outside the try so the finally block can close it
                    // even when creation or parsing throws partway through.
                    XmlReader reader = null;
                    try
                    {
                        reader = RssFeedCache.CreateReader(file);

                        symenia.Mobile.EvviDor.FeedCore.OpmlFeedParser feedParser = new OpmlFeedParser();

                        // Each Read moves to the next node, and Handle sees every node before Feed
                        // is read below.
                        while (reader.Read())
                            feedParser.Handle(reader);

                        opmlFeed = feedParser.Feed;
                    }
                    catch (Exception e)
                    {
                        CoreHelper.WriteLogEntry("Unable to read the OPML data for feed " + file + " Error:" + e.Message);
                        throw new ApplicationException(string.Format("File: '{0}' is not a valid OPML file!", file));
                    }
                    finally
                    {
                        //Close and release internal file resource
                        if (reader != null)
                            reader.Close();
                    }
                }
            } //End lock: thread-safe
            
            return opmlFeed;
        }
    }
}
