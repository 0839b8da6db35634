using System;
using System.Collections.Generic;
using System.IO;

namespace symenia.Mobile.EvviDor.FeedCore.Helpers
{
    /// <summary>
    /// A storage location (the volume that holds a path) and its free space.
    /// </summary>
    public class FlashStorageLocation
    {
        private readonly DriveInfo m_Drive;

        /// <summary>
        /// The location that holds the given path: the mounted volume whose root is the longest
        /// prefix of the path.
        /// </summary>
        public FlashStorageLocation(string path)
        {
            string full = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                string root = d.RootDirectory.FullName;
                if (full.StartsWith(root, StringComparison.InvariantCultureIgnoreCase) && (m_Drive == null || root.Length > m_Drive.RootDirectory.FullName.Length))
                    m_Drive = d;
            }
        }

        private FlashStorageLocation(DriveInfo drive)
        {
            m_Drive = drive;
        }

        /// <summary>
        /// Free bytes the user can use; null when the volume cannot be read.
        /// </summary>
        public long? AvailableSpace
        {
            get
            {
                try { return m_Drive.AvailableFreeSpace; }
                catch { return null; }
            }
        }

        public string AvailableSpaceAsString
        {
            get { return CoreHelper.GetFileLengthAsString(AvailableSpace); }
        }

        public string FriendlyLocationName
        {
            get { return m_Drive == null ? String.Empty : m_Drive.RootDirectory.FullName; }
        }

        /// <summary>
        /// True when at least the given number of bytes is free (or the free space cannot be read).
        /// </summary>
        public bool CheckIfSpaceIsAvailable(long bytes)
        {
            long? available = AvailableSpace;
            return !available.HasValue || available.Value >= bytes;
        }

        public static bool CheckIfSpaceIsAvailable(string path, long bytes)
        {
            return new FlashStorageLocation(path).CheckIfSpaceIsAvailable(bytes);
        }

        /// <summary>
        /// Free space where the feed downloads to (its folder, else the download root).
        /// </summary>
        public static long? GetFreeSpaceAtFeedDownloadPath(Feed feed)
        {
            string path = String.IsNullOrEmpty(feed.FeedPath) ? Configuration.EnclosureDownloadPath : feed.FeedPath;
            if (String.IsNullOrEmpty(path))
                path = Configuration.ApplicationInstallPath;
            return new FlashStorageLocation(path).AvailableSpace;
        }

        /// <summary>
        /// The ready, writable volumes (fixed and removable).
        /// </summary>
        public static List<FlashStorageLocation> GetAvailableStorageLocations()
        {
            List<FlashStorageLocation> ret = new List<FlashStorageLocation>();
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                if (d.IsReady && (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable))
                    ret.Add(new FlashStorageLocation(d));
            }
            return ret;
        }
    }
}
