namespace symenia.Mobile.EvviDor.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("symenia.Mobile.EvviDor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AboutScreenMessage {
            get {
                return ResourceManager.GetString("AboutScreenMessage", resourceCulture);
            }
        }
        
        internal static string AboutScreenTitle {
            get {
                return ResourceManager.GetString("AboutScreenTitle", resourceCulture);
            }
        }
        
        internal static string AboutToDeleteFileMsg {
            get {
                return ResourceManager.GetString("AboutToDeleteFileMsg", resourceCulture);
            }
        }
        
        internal static string AboutToDeleteFileTitle {
            get {
                return ResourceManager.GetString("AboutToDeleteFileTitle", resourceCulture);
            }
        }
        
        internal static string AboutToDeleteMsg {
            get {
                return ResourceManager.GetString("AboutToDeleteMsg", resourceCulture);
            }
        }
        
        internal static string AboutToDeleteTitle {
            get {
                return ResourceManager.GetString("AboutToDeleteTitle", resourceCulture);
            }
        }
        
        internal static string AnotherDownloadInProgressMsg {
            get {
                return ResourceManager.GetString("AnotherDownloadInProgressMsg", resourceCulture);
            }
        }
        
        internal static string AnotherDownloadInProgressTitle {
            get {
                return ResourceManager.GetString("AnotherDownloadInProgressTitle", resourceCulture);
            }
        }
        
        internal static string CantUseFeedsRootFolderMessage {
            get {
                return ResourceManager.GetString("CantUseFeedsRootFolderMessage", resourceCulture);
            }
        }
        
        internal static string CantUseFeedsRootFolderTitle {
            get {
                return ResourceManager.GetString("CantUseFeedsRootFolderTitle", resourceCulture);
            }
        }
        
        internal static string ConfirmAddFeedHistoryMessage {
            get {
                return ResourceManager.GetString("ConfirmAddFeedHistoryMessage", resourceCulture);
            }
        }
        
        internal static string ConfirmAddFeedHistoryTitle {
            get {
                return ResourceManager.GetString("ConfirmAddFeedHistoryTitle", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteFeedDirectoryMsg {
            get {
                return ResourceManager.GetString("ConfirmDeleteFeedDirectoryMsg", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteFeedDirectoryTitle {
            get {
                return ResourceManager.GetString("ConfirmDeleteFeedDirectoryTitle", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteFeedHistoryMessage {
            get {
                return ResourceManager.GetString("ConfirmDeleteFeedHistoryMessage", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteFeedHistoryTitle {
            get {
                return ResourceManager.GetString("ConfirmDeleteFeedHistoryTitle", resourceCulture);
            }
        }
        
        internal static string ConfirmFeedDeleteMsg {
            get {
                return ResourceManager.GetString("ConfirmFeedDeleteMsg", resourceCulture);
            }
        }
        
        internal static string ConfirmFeedDeleteTitle {
            get {
                return ResourceManager.GetString("ConfirmFeedDeleteTitle", resourceCulture);
            }
        }
        
        internal static string CustomUpdateEmptyMsg {
            get {
                return ResourceManager.GetString("CustomUpdateEmptyMsg", resourceCulture);
            }
        }
        
        internal static string CustomUpdateEmptyTitle {
            get {
                return ResourceManager.GetString("CustomUpdateEmptyTitle", resourceCulture);
            }
        }
        
        internal static string DefaultFooterText {
            get {
                return ResourceManager.GetString("DefaultFooterText", resourceCulture);
            }
        }
        
        internal static string DeleteCategoryMsg {
            get {
                return ResourceManager.GetString("DeleteCategoryMsg", resourceCulture);
            }
        }
        
        internal static string DeleteCategoryTitle {
            get {
                return ResourceManager.GetString("DeleteCategoryTitle", resourceCulture);
            }
        }
        
        internal static string DeletedMsg {
            get {
                return ResourceManager.GetString("DeletedMsg", resourceCulture);
            }
        }
        
        internal static string DeleteFeedCacheMsg {
            get {
                return ResourceManager.GetString("DeleteFeedCacheMsg", resourceCulture);
            }
        }
        
        internal static string DeleteFeedCacheTitle {
            get {
                return ResourceManager.GetString("DeleteFeedCacheTitle", resourceCulture);
            }
        }
        
        internal static string DeviceNotConnectedMsg {
            get {
                return ResourceManager.GetString("DeviceNotConnectedMsg", resourceCulture);
            }
        }
        
        internal static string DeviceNotConnectedTitle {
            get {
                return ResourceManager.GetString("DeviceNotConnectedTitle", resourceCulture);
            }
        }
        
        internal static string DonationPledgeMessage {
            get {
                return ResourceManager.GetString("DonationPledgeMessage", resourceCulture);
            }
        }
        
        internal static string EnclosureAlreadyDownloadedMsg {
            get {
                return ResourceManager.GetString("EnclosureAlreadyDownloadedMsg", resourceCulture);
            }
        }
        
        internal static string EnclosureAlreadyDownloadedTitle {
            get {
                return ResourceManager.GetString("EnclosureAlreadyDownloadedTitle", resourceCulture);
            }
        }
        
        internal static string EnclosureAlreadyInQueueMsg {
            get {
                return ResourceManager.GetString("EnclosureAlreadyInQueueMsg", resourceCulture);
            }
        }
        
        internal static string EnclosureAlreadyInQueueTitle {
            get {
                return ResourceManager.GetString("EnclosureAlreadyInQueueTitle", resourceCulture);
            }
        }
        
        internal static string EnclosureDownloadErrorMsg {
            get {
                return ResourceManager.GetString("EnclosureDownloadErrorMsg", resourceCulture);
            }
        }
        
        internal static string EnclosureDownloadErrorTitle {
            get {
                return ResourceManager.GetString("EnclosureDownloadErrorTitle", resourceCulture);
            }
        }
        
        internal static string FailedToExportOpmlMsg {
            get {
                return ResourceManager.GetString("FailedToExportOpmlMsg", resourceCulture);
            }
        }
        
        internal static string FailedToExportOpmlTitle {
            get {
                return ResourceManager.GetString("FailedToExportOpmlTitle", resourceCulture);
            }
        }
        
        internal static string FeedNameEmpty {
            get {
                return ResourceManager.GetString("FeedNameEmpty", resourceCulture);
            }
        }
        
        internal static string FeedNameEmptyTitle {
            get {
                return ResourceManager.GetString("FeedNameEmptyTitle", resourceCulture);
            }
        }
        
        internal static string FeedViewCategoryIsEmpty {
            get {
                return ResourceManager.GetString("FeedViewCategoryIsEmpty", resourceCulture);
            }
        }
        
        internal static string FeedViewIsEmpty {
            get {
                return ResourceManager.GetString("FeedViewIsEmpty", resourceCulture);
            }
        }
        
        internal static string GenericExceptionTitle {
            get {
                return ResourceManager.GetString("GenericExceptionTitle", resourceCulture);
            }
        }
        
        internal static string InsufficientSpaceToDownloadPodcastMsg {
            get {
                return ResourceManager.GetString("InsufficientSpaceToDownloadPodcastMsg", resourceCulture);
            }
        }
        
        internal static string InsufficientSpaceToDownloadPodcastTitle {
            get {
                return ResourceManager.GetString("InsufficientSpaceToDownloadPodcastTitle", resourceCulture);
            }
        }
        
        internal static string InvalidFeedDownloadFolderMsg {
            get {
                return ResourceManager.GetString("InvalidFeedDownloadFolderMsg", resourceCulture);
            }
        }
        
        internal static string InvalidFeedDownloadFolderTitle {
            get {
                return ResourceManager.GetString("InvalidFeedDownloadFolderTitle", resourceCulture);
            }
        }
        
        internal static string InvalidFeedsFolderMsg {
            get {
                return ResourceManager.GetString("InvalidFeedsFolderMsg", resourceCulture);
            }
        }
        
        internal static string InvalidFeedsFolderTitle {
            get {
                return ResourceManager.GetString("InvalidFeedsFolderTitle", resourceCulture);
            }
        }
        
        internal static string InvalidFeedUrlMsg {
            get {
                return ResourceManager.GetString("InvalidFeedUrlMsg", resourceCulture);
            }
        }
        
        internal static string InvalidFeedUrlTitle {
            get {
                return ResourceManager.GetString("InvalidFeedUrlTitle", resourceCulture);
            }
        }
        
        internal static string IssuficientStorageSpaceMsg {
            get {
                return ResourceManager.GetString("IssuficientStorageSpaceMsg", resourceCulture);
            }
        }
        
        internal static string IssuficientStorageSpaceTitle {
            get {
                return ResourceManager.GetString("IssuficientStorageSpaceTitle", resourceCulture);
            }
        }
        
        internal static string IvalidFeedsRootFolderMsg {
            get {
                return ResourceManager.GetString("IvalidFeedsRootFolderMsg", resourceCulture);
            }
        }
        
        internal static string IvalidFeedsRootFolderTitle {
            get {
                return ResourceManager.GetString("IvalidFeedsRootFolderTitle", resourceCulture);
            }
        }
        
        internal static string LongSkipValidationMsg {
            get {
                return ResourceManager.GetString("LongSkipValidationMsg", resourceCulture);
            }
        }
        
        internal static string LongSkipValidationTitle {
            get {
                return ResourceManager.GetString("LongSkipValidationTitle", resourceCulture);
            }
        }
        
        internal static string MaxCountValidationMsg {
            get {
                return ResourceManager.GetString("MaxCountValidationMsg", resourceCulture);
            }
        }
        
        internal static string MaxCountValidationTitle {
            get {
                return ResourceManager.GetString("MaxCountValidationTitle", resourceCulture);
            }
        }
        
        internal static string MaxDownloadValidationMsg {
            get {
                return ResourceManager.GetString("MaxDownloadValidationMsg", resourceCulture);
            }
        }
        
        internal static string MaxDownloadValidationTitle {
            get {
                return ResourceManager.GetString("MaxDownloadValidationTitle", resourceCulture);
            }
        }
        
        internal static string MaxOldValidationMsg {
            get {
                return ResourceManager.GetString("MaxOldValidationMsg", resourceCulture);
            }
        }
        
        internal static string MaxOldValidationTitle {
            get {
                return ResourceManager.GetString("MaxOldValidationTitle", resourceCulture);
            }
        }
        
        internal static string MaxWhatIsNewValidationMsg {
            get {
                return ResourceManager.GetString("MaxWhatIsNewValidationMsg", resourceCulture);
            }
        }
        
        internal static string MaxWhatIsNewValidationTitle {
            get {
                return ResourceManager.GetString("MaxWhatIsNewValidationTitle", resourceCulture);
            }
        }
        
        internal static string NewVersionAvailableMessage {
            get {
                return ResourceManager.GetString("NewVersionAvailableMessage", resourceCulture);
            }
        }
        
        internal static string NothingToDeleteMsg {
            get {
                return ResourceManager.GetString("NothingToDeleteMsg", resourceCulture);
            }
        }
        
        internal static string OpmlFeedIsEmpty {
            get {
                return ResourceManager.GetString("OpmlFeedIsEmpty", resourceCulture);
            }
        }
        
        internal static string PlaylistGenerationFailedMsg {
            get {
                return ResourceManager.GetString("PlaylistGenerationFailedMsg", resourceCulture);
            }
        }
        
        internal static string PlaylistGenerationFailedTitle {
            get {
                return ResourceManager.GetString("PlaylistGenerationFailedTitle", resourceCulture);
            }
        }
        
        internal static string PodcastDownloadFolderDoesNotExistMsg {
            get {
                return ResourceManager.GetString("PodcastDownloadFolderDoesNotExistMsg", resourceCulture);
            }
        }
        
        internal static string PodcastDownloadFolderDoesNotExistTitle {
            get {
                return ResourceManager.GetString("PodcastDownloadFolderDoesNotExistTitle", resourceCulture);
            }
        }
        
        internal static string ProblemPlayingTrackMessage {
            get {
                return ResourceManager.GetString("ProblemPlayingTrackMessage", resourceCulture);
            }
        }
        
        internal static string ProblemPlayingTrackTitle {
            get {
                return ResourceManager.GetString("ProblemPlayingTrackTitle", resourceCulture);
            }
        }
        
        internal static string RssFeedNotUpdatedMsg {
            get {
                return ResourceManager.GetString("RssFeedNotUpdatedMsg", resourceCulture);
            }
        }
        
        internal static string RssFeedNotUpdatedTitle {
            get {
                return ResourceManager.GetString("RssFeedNotUpdatedTitle", resourceCulture);
            }
        }
        
        internal static string SelectedTrackDoesNotExistMessage {
            get {
                return ResourceManager.GetString("SelectedTrackDoesNotExistMessage", resourceCulture);
            }
        }
        
        internal static string SelectedTrackDoesNotExistTitle {
            get {
                return ResourceManager.GetString("SelectedTrackDoesNotExistTitle", resourceCulture);
            }
        }
        
        internal static string ShortSkipValidationMsg {
            get {
                return ResourceManager.GetString("ShortSkipValidationMsg", resourceCulture);
            }
        }
        
        internal static string ShortSkipValidationTitle {
            get {
                return ResourceManager.GetString("ShortSkipValidationTitle", resourceCulture);
            }
        }
        
        internal static string SkinChangedMessage {
            get {
                return ResourceManager.GetString("SkinChangedMessage", resourceCulture);
            }
        }
        
        internal static string SkinChangedTitle {
            get {
                return ResourceManager.GetString("SkinChangedTitle", resourceCulture);
            }
        }
        
        internal static string SMSImportCompleteMsg {
            get {
                return ResourceManager.GetString("SMSImportCompleteMsg", resourceCulture);
            }
        }
        
        internal static string SMSImportCompleteTitle {
            get {
                return ResourceManager.GetString("SMSImportCompleteTitle", resourceCulture);
            }
        }
        
        internal static string SMSImportFeedExistsMsg {
            get {
                return ResourceManager.GetString("SMSImportFeedExistsMsg", resourceCulture);
            }
        }
        
        internal static string SMSImportFeedExistsTitle {
            get {
                return ResourceManager.GetString("SMSImportFeedExistsTitle", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap Splash {
            get {
                object obj = ResourceManager.GetObject("Splash", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string UnableToDeleteTitle {
            get {
                return ResourceManager.GetString("UnableToDeleteTitle", resourceCulture);
            }
        }
        
        internal static string UnableToOpenFeedUrl {
            get {
                return ResourceManager.GetString("UnableToOpenFeedUrl", resourceCulture);
            }
        }
        
        internal static string UnableToOpenFeedUrlTitle {
            get {
                return ResourceManager.GetString("UnableToOpenFeedUrlTitle", resourceCulture);
            }
        }
        
        internal static string UnsupportedFileTypeMessage {
            get {
                return ResourceManager.GetString("UnsupportedFileTypeMessage", resourceCulture);
            }
        }
        
        internal static string UnsupportedFileTypeTitle {
            get {
                return ResourceManager.GetString("UnsupportedFileTypeTitle", resourceCulture);
            }
        }
        
        internal static string WrongMediaPlayerVersion {
            get {
                return ResourceManager.GetString("WrongMediaPlayerVersion", resourceCulture);
            }
        }
        
        internal static string WrongSkinOrientation {
            get {
                return ResourceManager.GetString("WrongSkinOrientation", resourceCulture);
            }
        }
    }
}
