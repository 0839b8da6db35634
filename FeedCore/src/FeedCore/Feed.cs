/*
 * Defines a feed node that holds per-feed download, display and playback settings and forms a tree
 * through its parent reference and its child FeedList. Several settings override global
 * Configuration values only when needed: the backing field holds null, or SortOrder.Unknown for
 * the track sort order, to follow the global value, and the setter stores that marker again when
 * given a value equal to the current global one. Track deletion, categories and player choice are
 * resolved by walking up ParentFeed. Most setters call MarkModified, which sets the dirty flag
 * read by IsModified and raises FeedChanged synchronously. Identity rests on a lazily created
 * Guid, so Equals and GetHashCode can assign an ID to a feed that had none.
 */
using System;
using System.IO;
using System.Net;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.FeedCore.RSS.Aggregators;

namespace symenia.Mobile.EvviDor.FeedCore
{
    /// <summary>
    /// Feeddeletiontype
    /// </summary>
    public enum AllowDeletions
    {
        Allow,
        DoNotAllow,
        /// <summary>
        /// CanDeleteTracks resolves this value from the parent feed, and treats it as allowed when
        /// there is no parent.
        /// </summary>
        UseParentSetting
    }

    /// <summary>
    /// FeedType values
    /// </summary>
    public enum FeedType
    {
        /// <summary>
        /// The Type getter returns OPMLFeed as stored; every other value it returns is derived from
        /// whether the feed has a URL and a download path.
        /// </summary>
        Unknown,
        LocalFolder,
        RSSFeed,
        RSSFeedWithPodcasts,
        OPMLFeed
    }

    /// <summary>
    /// User selectable view for feed items
    /// </summary>
    public enum FeedViewType
    {
        Auto,
        Tracks,
        RSS
    }

    public enum PlayerIntegration
    {
        /// <summary>
        /// The value -1 keeps the remaining members numbered from 0. CurrentFeedPlayer replaces
        /// UseDefault with Configuration.PlayerIntegration.
        /// </summary>
        UseDefault = -1,
        // Use our internal code
        UseInternalPlayer,
        // Play single Track in external player
        UseExternalPlayerTrack,
        // Play playlist in external player: PLS format
        UseExternalPlayerPlaylistPLS,
        // Play playlist in external player: ASX format
        UseExternalPlayerPlaylistASX
    }

    /// <summary>
    /// Defines a physical or virtual container of which the contents are different from the root feed.
    /// </summary>
    public class Feed
    {
        /// <summary>
        /// Raised synchronously from MarkModified, so handlers run before the changing setter
        /// returns.
        /// </summary>
        public event CoreHelper.FeedChangedEvent FeedChanged;

        /// <summary>
        /// Assigning the field directly skips the download-folder prefix stripping done by the
        /// FeedPath setter, and does not mark the feed modified.
        /// </summary>
        public Feed(DirectoryInfo i_directory, Feed i_Parent)
            : this(i_Parent)
        {
            m_Path = i_directory.FullName;
        }

        /// <summary>
        /// Setting the field here means the ID getter keeps this value instead of generating one,
        /// unless Guid.Empty is passed.
        /// </summary>
        public Feed(Guid i_FeedID, Feed i_Parent)
            : this(i_Parent)
        {
            m_FeedID = i_FeedID;
        }

        /// <summary>
        /// Null for a feed without a parent. It is set only by the private constructor, so a feed
        /// cannot be moved to another parent afterwards.
        /// </summary>
        private Feed m_ParentFeed = null;

        // holds last update state
        private bool m_DownloadFailed = false;
        private FeedType m_FeedType = FeedType.Unknown;
        private Uri m_FeedUri = null;
        private string m_FeedUrl = null;
        private string m_FeedImageUrl = null;
        private bool m_ForceUniqueNames = false;
        private bool m_LeftTruncateLongTrackNames = true;
        private bool m_HasNewContent = false;
        private bool m_HasUnreadItems = false;
        /// <summary>
        /// The nullable override fields use null to mean "use the global Configuration value"; the
        /// matching properties never expose the null.
        /// </summary>
        private TimeSpan? m_KeepEnclosuresDuration = null;
        private int? m_MaxEnclosures = null;
        private int? m_MaxEnclosuresToDownload = null;
        private bool m_Modified = false;
        private string m_Name = null;
        private int m_NumDownloadedEnclosures = 0;
        private int m_NumEnclosuresAvailableForDownload = 0;
        private string m_Path = null;        // the path
        private bool m_UpdateFailed = false;
        private FeedViewType m_ViewType = FeedViewType.Auto;
        private bool m_ForceFeedItemSort = false;
        private long m_UpdateSize = 0;
        private long m_UpdatedPortion = 0;
        private string m_UserName = null;
        private string m_Password = null;
        private bool m_HideReadItems = false;
        private int? m_NumToIncludeInWhatIsNew = null;

        /// <summary>
        /// The getter falls back to the global duration. The setter stores null for a value equal
        /// to the global one. Example: with a global value of 7 days, setting 7 days stores null,
        /// so a later change of the global value still applies; setting 3 days stores 3 days.
        /// </summary>
        public TimeSpan KeepEnclosuresDuration
        {
            get { return (m_KeepEnclosuresDuration == null ? Configuration.GlobalKeepEnclosuresDuration : (TimeSpan)m_KeepEnclosuresDuration); }
            set
            {
                TimeSpan? newValue = value;
                if (value == Configuration.GlobalKeepEnclosuresDuration)
                    newValue = null;

                if (m_KeepEnclosuresDuration != newValue)
                {
                    m_KeepEnclosuresDuration = newValue;
                    MarkModified();
                }
            }
        }

        /// <summary>
        /// Same override pattern as KeepEnclosuresDuration. Example: with a global maximum of 10,
        /// setting 10 stores null and reading returns the global value; setting 5 stores 5.
        /// </summary>
        public int MaxEnclosures
        {
            get
            {
                if (m_MaxEnclosures == null)
                    return Configuration.GlobalMaxEnclosures;

                return (int)m_MaxEnclosures;
            }
            set
            {
                int? newValue = value;
                if (value == Configuration.GlobalMaxEnclosures)
                    newValue = null;

                if (m_MaxEnclosures != newValue)
                {
                    m_MaxEnclosures = newValue;
                    MarkModified();
                }
            }
        }

        /// <summary>
        /// Guid.Empty marks a feed whose ID has not been assigned yet.
        /// </summary>
        private Guid m_FeedID = Guid.Empty;

        /// <summary>
        /// The first read on an unassigned feed creates a new Guid and marks the feed modified, so
        /// the new ID is saved with it. Equals and GetHashCode read this property, so comparing or
        /// hashing a feed can also assign its ID.
        /// </summary>
        public Guid ID
        {
            get
            {
                if (m_FeedID == Guid.Empty)
                {
                    m_FeedID = Guid.NewGuid();
                    MarkModified();
                }
                return m_FeedID;
            }
        }

        private readonly TrackList m_Tracks = new TrackList();

        public TrackList Tracks
        {
            get { return m_Tracks; }
        }

        private readonly FeedList m_Feeds = new FeedList();

        public FeedList Feeds
        {
            get { return m_Feeds; }
        }

        public Feed ParentFeed
        {
            get { return m_ParentFeed; }
        }

        /// <summary>
        /// When the feed has child feeds, the count comes only from them and the feed's own tracks
        /// are not added.
        /// </summary>
        public int UnplayedTrackCount
        {
            get { return Feeds.Count > 0 ? Feeds.UnplayedTrackCount : Tracks.UnplayedTrackCount; }
        }

        /// <summary>
        /// m_Path is kept relative to Configuration.EnclosureDownloadPath when it lies under that
        /// folder. Example: with a download path of "\Storage\Podcasts", setting
        /// "\Storage\Podcasts\News" stores "News", and the getter combines it back to
        /// "\Storage\Podcasts\News". Null or empty values come back unchanged, and values starting
        /// with a backslash are returned as absolute paths.
        /// </summary>
        public string FeedPath
        {
            get
            {
                if (string.IsNullOrEmpty(m_Path))
                    return m_Path;

                if (m_Path.StartsWith("\\"))
                    return m_Path;

                return Path.Combine(Configuration.EnclosureDownloadPath, m_Path);
            }
            set
            {
                string pathValue = value;
                // The trailing separator keeps a sibling folder whose name only starts with the
                // download folder's name from being cut. The comparison ignores case.
                string partialPath = Configuration.EnclosureDownloadPath + "\\";

                if (pathValue.StartsWith(partialPath, StringComparison.InvariantCultureIgnoreCase))
                    pathValue = pathValue.Substring(partialPath.Length);

                if (m_Path != pathValue)
                {
                    m_Path = pathValue;
                    MarkModified();
                }
            }
        }

        /// <summary>
        /// Without an explicit name, the last segment of FeedPath is used with underscores turned
        /// into spaces, so "My_Show" reads as "My Show". Without a path, the name is empty.
        /// </summary>
        public string Name
        {
            get
            {
                if (m_Name == null)
                    if (FeedPath != null)
                        return Path.GetFileName(FeedPath).Replace("_", " ");
                    else
                        return string.Empty;

                return m_Name;
            }
            set
            {
                if (m_Name != value)
                {
                    m_Name = value;
                    MarkModified();
                }
            }
        }

        /// <summary>
        /// True if the DownloadPath exists
        /// </summary>
        public bool DownloadPathExists
        {
            get { return FeedPath != null && Directory.Exists(FeedPath); }
        }

        /// <summary>
        /// True if tracks (enclosures) may be deleted for this feed
        /// </summary>
        /// <remarks>I have this method to facilitate alterations in the deletion logic</remarks>
        public bool CanDeleteTracks
        {
            get
            {
                switch (AllowAutoTrackDeletions)
                {
                    case AllowDeletions.Allow:
                        return true;
                    case AllowDeletions.DoNotAllow:
                        return false;
                    case AllowDeletions.UseParentSetting:
                        // use the parent feed's setting
                        if (m_ParentFeed != null)
                            return m_ParentFeed.CanDeleteTracks;
                        break;
                }

                // by default, allow auto tracks to be deleted
                return true;
            }
        }

        public string FeedUrl
        {
            get { return m_FeedUrl; }
            set
            {
                if (m_FeedUrl != value)
                {
                    // MarkModified runs before the assignment, so FeedChanged handlers that read
                    // FeedUrl still see the old value. The cached Uri is cleared so FeedUri parses
                    // the new URL on its next read.
                    MarkModified();
                    m_FeedUrl = value;
                    m_FeedUri = null;
                }
            }
        }

        /// <summary>
        /// The URI is parsed lazily with CoreHelper.SafeCreateUri and cached. A null result is not
        /// cached, so the parse is tried again on each read.
        /// </summary>
        public Uri FeedUri
        {
            get
            {
                if (m_FeedUri == null)
                    m_FeedUri = CoreHelper.SafeCreateUri(m_FeedUrl);

                return m_FeedUri;
            }
        }

        public string FeedImageUrl
        {
            get { return m_FeedImageUrl; }
            set
            {
                if (m_FeedImageUrl != value)
                {
                    MarkModified();
                    m_FeedImageUrl = value;
                }
            }
        }

        /// <summary>
        /// Returns or sets non-user initiated track deletion setting for this feed
        /// </summary>
        public AllowDeletions AllowAutoTrackDeletions
        {
            get
            {
                // For the root feed, found by ID through Equals, the stored value is refreshed
                // from Configuration.AllowAutoTrackDeletions on every read. Other feeds return
                // their own value, which defaults to UseParentSetting.
                if (Equals(FeedRepository.RootFeed))
                    m_AllowAutoTrackDeletions = Configuration.AllowAutoTrackDeletions ? AllowDeletions.Allow : AllowDeletions.DoNotAllow;

                return m_AllowAutoTrackDeletions;
            }
            set
            {
                m_AllowAutoTrackDeletions = value;
                MarkModified();
            }
        }

        public bool ForceUniqueTrackNames
        {
            get { return m_ForceUniqueNames; }
            set
            {
                m_ForceUniqueNames = value;
                MarkModified();
            }
        }

        public bool LeftTruncateLongTrackNames
        {
            get { return m_LeftTruncateLongTrackNames; }
            set
            {
                m_LeftTruncateLongTrackNames = value;
                MarkModified();
            }
        }

        /// <summary>
        /// Is set to true when the feed has been changed but not yet saved
        /// </summary>
        public bool IsModified
        {
            // Categories can resolve to a parent's categories when this feed's own are unassigned,
            // so a change to the parent's categories can make this feed report itself as modified.
            get { return m_Modified || this.Categories.IsModified; }
        }

        private DateTime? m_LastModifiedDate = null;

        public DateTime? LastModifiedDate
        {
            get { return m_LastModifiedDate; }
            set
            {
                if (m_LastModifiedDate != value)
                {
                    MarkModified();
                    m_LastModifiedDate = value;
                }
            }
        }

        private int? m_LastItemID = null;

        public int? LastItemID
        {
            get { return m_LastItemID; }
            set
            {
                if (m_LastItemID != value)
                {
                    MarkModified();
                    m_LastItemID = value;
                }
            }
        }

        private DateTime? m_LastServerModifiedDate = null;

        public DateTime? LastServerModifiedDate
        {
            get { return m_LastServerModifiedDate; }
            set
            {
                if (m_LastServerModifiedDate != value)
                {
                    MarkModified();
                    m_LastServerModifiedDate = value;
                }
            }
        }

        /// <summary>
        /// The feed can only be updated if the DownloadPath has been set
        /// </summary>
        public bool AllowEnclosures
        {
            // Depends on FeedPath only; a feed without a download folder cannot store enclosures.
            // The Type getter uses this to tell podcast feeds apart.
            get { return !string.IsNullOrEmpty(FeedPath); }
        }

        public bool HasUrl
        {
            get { return !string.IsNullOrEmpty(FeedUrl); }
        }

        public bool HasUri
        {
            get { return HasUrl && FeedUri != null; }
        }

        public FeedViewType ViewType
        {
            get { return m_ViewType; }
            set
            {
                if (m_ViewType != value)
                {
                    MarkModified();
                    m_ViewType = value;
                }
            }
        }

        /// <summary>
        /// Gets the view type of this Feed
        /// </summary>
        public FeedType Type
        {
            // The stored value only counts when it is OPMLFeed. Otherwise: a URL with a download
            // path gives RSSFeedWithPodcasts, no URL gives LocalFolder, and a URL without a path
            // gives RSSFeed.
            get
            {
                if (m_FeedType == FeedType.OPMLFeed)
                    return m_FeedType;
                else if(this.HasUrl && this.AllowEnclosures)
                    return FeedType.RSSFeedWithPodcasts;
                else if (!this.HasUrl)
                        return FeedType.LocalFolder;
                    else
                        return FeedType.RSSFeed;
            }
            set
            {
                if (m_FeedType != value)
                {
                    MarkModified();
                    m_FeedType = value;
                }
            }
        }

        /// <summary>
        /// Whether the last successful update resulted in new content for this feed
        /// </summary>
        public bool HasNewContent
        {
            get { return m_HasNewContent; }
            set
            {
                if (m_HasNewContent != value)
                {
                    m_HasNewContent = value;
                    MarkModified();
                }
            }
        }

        /// <summary>
        /// Whether this feed has unread items
        /// </summary>
        public bool HasUnreadItems
        {
            get { return m_HasUnreadItems; }
            set
            {
                if (m_HasUnreadItems != value)
                {
                    m_HasUnreadItems = value;
                    MarkModified();
                }
            }
        }

        /// <summary>
        /// The update and download failure flags, like the progress counters below, do not call
        /// MarkModified, so changing them does not make the feed dirty or raise FeedChanged.
        /// EnclosureDownloader sets DownloadFailed on error and clears it when a download starts.
        /// </summary>
        public bool UpdateFailed
        {
            get { return m_UpdateFailed; }
            set { m_UpdateFailed = value; }
        }

        public bool DownloadFailed
        {
            get { return m_DownloadFailed; }
            set { m_DownloadFailed = value; }
        }

        private FeedCategories m_Category = new FeedCategories();

        public FeedCategories Categories
        {
            get 
            {
                // An unassigned category set is inherited from the parent, but not from the root
                // feed (compared by reference), so direct children of the root keep their own set.
                if (m_Category.IsUnassigned && ParentFeed != null && ParentFeed != FeedRepository.RootFeed)
                    return ParentFeed.Categories;
                
                return m_Category; 
            }
            set
            {
                if (m_Category != value)
                {
                    m_Category = value;
                    MarkModified();
                }
            }
        }

        /// <summary>
        /// If this feed's enclosures are to be downloaded when using
        /// the One-Step Download feature.
        /// </summary>
        bool m_IncludeInOneStepDownload = true;

        public bool IncludeInOneStepDownload
        {
            get { return m_IncludeInOneStepDownload; }
            set
            {
                if (m_IncludeInOneStepDownload != value)
                {
                    m_IncludeInOneStepDownload = value;
                    MarkModified();
                }
            }
        }

        public bool ForceFeedItemSort
        {
            get { return m_ForceFeedItemSort; }
            set
            {
                if (m_ForceFeedItemSort != value)
                {
                    m_ForceFeedItemSort = value;
                    MarkModified();
                }
            }
        }

        /// <summary>
        /// Defines the maximum number of enclosures to download for one step download.
        /// If local setting is not set, then global setting is used
        /// </summary>
        public int MaxEnclosuresToOneStepDownload
        {
            // Same override pattern as MaxEnclosures, checked against
            // Configuration.GlobalMaxEnclosuresToOneStepDownload.
            get
            {
                if (m_MaxEnclosuresToDownload == null)
                    return Configuration.GlobalMaxEnclosuresToOneStepDownload;

                return (int)m_MaxEnclosuresToDownload;
            }
            set
            {
                int? newValue = value;
                if (value == Configuration.GlobalMaxEnclosuresToOneStepDownload)
                    newValue = null;

                if (m_MaxEnclosuresToDownload != newValue)
                {
                    m_MaxEnclosuresToDownload = newValue;
                    MarkModified();
                }
            }
        }

        
        public int NumDownloadedEnclosures
        {
            get { return m_NumDownloadedEnclosures; }
            set { m_NumDownloadedEnclosures = value; }
        }

        public int NumEnclosuresAvailableForDownload
        {
            get { return m_NumEnclosuresAvailableForDownload; }
            set { m_NumEnclosuresAvailableForDownload = value; }
        }

        private CoreHelper.SortOrder m_TrackSortOrder = CoreHelper.SortOrder.Unknown;

        /// <summary>
        /// Here SortOrder.Unknown, rather than null, is the marker for following
        /// Configuration.TracksSortOrder. A value equal to the global order is stored as Unknown.
        /// </summary>
        public CoreHelper.SortOrder TrackSortOrder
        {
            get
            {
                if (m_TrackSortOrder == CoreHelper.SortOrder.Unknown)
                    return Configuration.TracksSortOrder;

                return m_TrackSortOrder;
            }

            set
            {
                if (m_TrackSortOrder != value)
                {
                    if (value == Configuration.TracksSortOrder)
                        m_TrackSortOrder = CoreHelper.SortOrder.Unknown;
                    else
                        m_TrackSortOrder = value;

                    MarkModified();
                }
            }
        }

        private PlayerIntegration m_FeedPlayer = PlayerIntegration.UseDefault;

        /// <summary>
        /// A sub-feed takes its parent's effective player, recursing upward. A feed that is not a
        /// sub-feed uses its own FeedPlayer, or the global Configuration.PlayerIntegration when
        /// that is UseDefault.
        /// </summary>
        public PlayerIntegration CurrentFeedPlayer
        {
            get 
            {
                if (this.IsSubFeed)
                    return m_ParentFeed.CurrentFeedPlayer;

                if (FeedPlayer == PlayerIntegration.UseDefault)
                    return Configuration.PlayerIntegration;

                return FeedPlayer;
            }
        }

        public PlayerIntegration FeedPlayer
        {
            get { return m_FeedPlayer; }

            set
            {
                if (m_FeedPlayer != value)
                {
                    m_FeedPlayer = value;
                    MarkModified();
                }
            }
        }

        public bool IsSubFeed
        {
            // True when the parent itself has a parent, so direct children of a parentless feed
            // are not sub-feeds. The GoUpPlaceholder feed also counts as a sub-feed.
            get { return (this.ParentFeed != null && this.ParentFeed.ParentFeed != null) || Equals(FeedRepository.GoUpPlaceholder); }
        }

        public bool CanNavigateUp
        {
            get { return this.ParentFeed != null; }
        }

        public long UpdateSize
        {
            get { return m_UpdateSize; }
            set { m_UpdateSize = value; }
        }

        public long UpdatedPortion
        {
            get { return m_UpdatedPortion; }
            set { m_UpdatedPortion = value; }
        }

        /// <summary>
        /// The decimal cast avoids integer division. Example: 250 of 1000 bytes gives 25. The
        /// result is 0 when the size is unknown (0), negative, or smaller than the portion.
        /// </summary>
        public int UpdatePercent
        {
            get
            {
                if (UpdatedPortion >= 0 && UpdateSize > 0 && UpdateSize >= UpdatedPortion)
                    return (int)((decimal)UpdatedPortion / UpdateSize * 100);

                return 0;
            }
        }

        public string UserName
        {
            get { return m_UserName; }
            set
            {
                if (m_UserName == value)
                    return;

                m_UserName = value;
                MarkModified();
            }
        }

        public string Password
        {
            get { return m_Password; }
            set
            {
                if (m_Password == value)
                    return;

                m_Password = value;
                MarkModified();
            }
        }

        /// <summary>
        /// A new credential is built on each read from the current values. It is null unless both
        /// the user name and the password are non-empty.
        /// </summary>
        public NetworkCredential Credentials
        {
            get
            {
                if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password))
                    return null;

                return new NetworkCredential(UserName, Password);
            }
        }

        public bool HideReadItems
        {
            get { return m_HideReadItems; }
            set { m_HideReadItems = value; }
        }

        public bool IsAggregate
        {
            // A parsable URI is required before CategoryAggregate is asked, so a feed with a bad
            // URL is never treated as an aggregate.
            get { return HasUri && CategoryAggregate.IsAggreagateFeed(this.FeedUri); }
        }

        /// <summary>
        /// Same override pattern, checked against Configuration.GlobalNumItemsToIncludeInWhatIsNew.
        /// </summary>
        public int NumToIncludeInWhatIsNew
        {
            get
            {
                if (m_NumToIncludeInWhatIsNew == null)
                    return Configuration.GlobalNumItemsToIncludeInWhatIsNew;

                return (int)m_NumToIncludeInWhatIsNew;
            }
            set
            {
                int? newValue = value;
                if (value == Configuration.GlobalNumItemsToIncludeInWhatIsNew)
                    newValue = null;

                if (m_NumToIncludeInWhatIsNew != newValue)
                {
                    m_NumToIncludeInWhatIsNew = newValue;
                    MarkModified();
                }
            }
        }

        /// <summary>
        /// Returns the stored path without combining it with the download folder, for example
        /// "News" rather than the full path.
        /// </summary>
        internal string GetRawFeedPath()
        {
            return m_Path;
        }

        /// <summary>
        /// UseParentSetting by default, so a new feed follows its parent unless it is set
        /// otherwise.
        /// </summary>
        private AllowDeletions m_AllowAutoTrackDeletions = AllowDeletions.UseParentSetting;

        #region Construction

        /// <summary>
        /// Hidden default constructor
        /// </summary>
        private Feed(Feed i_Parent)
        {
            m_ParentFeed = i_Parent;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Replaces the name only while it is empty or still equals the URL, so a name the user has
        /// chosen is kept. Because Name falls back to the folder name, a feed with a download path
        /// keeps that derived name. Example: Name equals FeedUrl and the title is "Daily News", so
        /// Name becomes "Daily News".
        /// </summary>
        public void UpdateNameIfDefault(string title)
        {
            if ((Name == FeedUrl || string.IsNullOrEmpty(Name)) && !string.IsNullOrEmpty(title))
            {
                Name = title;
            }
        }

        #endregion

        // override object.ToString
        public override string ToString()
        {
            return string.Format("Feed: {0}", Name);
        }

        // override object.Equals
        public override bool Equals(object obj)
        {
            // The reference check handles the same instance. Otherwise feeds are equal by ID, and
            // reading ID may assign and mark a new Guid on either feed.
            if (this == obj)
                return true;

            Feed feed = obj as Feed;
            if (feed == null)
                return false;

            return object.Equals(this.ID, feed.ID);
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            // Hashes the same ID that Equals compares, so equal feeds hash alike.
            return ID.GetHashCode();
        }


        #region Private methods

        /// <summary>
        /// Every tracked change goes through here. The flag stays set until it is reset elsewhere,
        /// and handlers are called on the caller's thread.
        /// </summary>
        private void MarkModified()
        {
            m_Modified = true;

            if (FeedChanged != null)
                FeedChanged(this);
        }

        #endregion
    }
}
