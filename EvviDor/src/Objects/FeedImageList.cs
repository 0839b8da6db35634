/*
 * Keeps an in-memory list of the app's built-in icons and of per-feed images, so each picture is
 * loaded once and then served from memory. Initialize must run first: it fills slots 0 to 16 in a
 * fixed order, and every Default and Image property reads one of those slots by position. Feed
 * images loaded later are added after the built-in icons, and a map from feed ID to list index
 * finds them again. Each built-in icon is loaded from a file in a DPI-specific folder, falling
 * back to a lower DPI when no file matches the screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.UiCore.KineticControls;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using symenia.Mobile.EvviDor.UiCore;



namespace symenia.Mobile.EvviDor.Objects {
	public static class FeedImageList {
		public static ImageData DefaultFeedImage {
			get {
				return m_CachedImages[0];
			}
		}

		public static ImageData DefaultOpmlImage {
			get {
				return m_CachedImages[1];
			}
		}
		public static ImageData DefaultAudioFolderImage {
			get {
				return m_CachedImages[2];
			}
		}

		public static ImageData DefaultSubAudioFolderImage {
			get {
				return m_CachedImages[3];
			}
		}
		public static ImageData WarnOverlay {
			get {
				return m_CachedImages[5];
			}
		}

		public static ImageData LockedOverlay {
			get {
				return m_CachedImages[4];
			}
		}
		public static ImageData FeedHasPodcastImage {
			get {
				return m_CachedImages[6];
			}
		}
		public static ImageData TrackImage {
			get {
				return m_CachedImages[7];
			}
		}
		public static ImageData ExternalTrackImage {
			get {
				return m_CachedImages[8];
			}
		}
		public static ImageData DownloadingTrackImage {
			get {
				return m_CachedImages[9];
			}
		}
		public static ImageData MoreArrowImage {
			get {
				return m_CachedImages[10];
			}
		}
		public static ImageData GoUpImage {
			get {
				return m_CachedImages[11];
			}
		}
		public static ImageData DefaultExternalFeedImage {
			get {
				return m_CachedImages[12];
			}
		}
		public static ImageData PlayingTrackImage {
			get {
				return m_CachedImages[13];
			}
		}
		public static ImageData PausedTrackImage {
			get {
				return m_CachedImages[14];
			}
		}
		public static ImageData PlayedTrackImage {
			get {
				return m_CachedImages[15];
			}
		}
		public static ImageData PlayedExternalTrackImage {
			get {
				return m_CachedImages[16];
			}
		}
		/// <summary>
		/// Slots 0-16 hold the built-in icons in the order Initialize adds them; feed images start
		/// at 17.
		/// </summary>
		static readonly List<ImageData> m_CachedImages = new List<ImageData>(20);
		/// <summary>
		/// Only feeds whose image was actually loaded are recorded here, keyed by feed ID.
		/// </summary>
		static readonly Dictionary<Guid, int> m_FeedImageIndexMap = new Dictionary<Guid, int>();



		/// <summary>
		/// The first call for a feed with a cached image loads it, adds it to the list and records
		/// its index. A feed without a cached image gets the default icon and is not recorded, so
		/// the next call checks the cache again. Any failure is logged and also returns the default
		/// icon.
		/// </summary>
		public static ImageData GetFeedImageFor(Feed feed) {
			try {
				if (!m_FeedImageIndexMap.ContainsKey(feed.ID)) {
					if (FeedImageCache.HasCachedImageFor(feed)) {
						m_CachedImages.Add(new ImageData(FeedImageCache.GetFeedImagePath(feed)));
						m_FeedImageIndexMap[feed.ID] = m_CachedImages.Count - 1;
					}//if we have cached images
					else {
						return DefaultFeedImage;
					}//if there are no cached images
				}//if image isn't loaded yet
				return m_CachedImages[m_FeedImageIndexMap[feed.ID]];
			}//try
			catch (Exception ex) {
				CoreHelper.WriteLogEntry("Unable to load image for: " + FeedImageCache.GetFeedImagePath(feed) + "! Reason:" + ex);
			}//catch

			return DefaultFeedImage;
		}//method

		/// <summary>
		/// Returns an empty string instead of a path when the feed has no cached image.
		/// </summary>
		public static string GetFeedImagePathFor(Feed feed) {
				if (!FeedImageCache.HasCachedImageFor(feed)) {
					return string.Empty;
				}
			return FeedImageCache.GetFeedImagePath(feed);
		}
		/// <summary>
		/// Clearing both collections drops every per-feed index, so feed images are loaded again on
		/// demand. The order of the Add calls must match the indexes used by the properties above.
		/// </summary>
		public static void Initialize(Size imageSize, int screenDpi) {
			m_FeedImageIndexMap.Clear();
			m_CachedImages.Clear();

			m_CachedImages.Add(LoadImageForDPI("DefaultFeedImage.png", screenDpi, Color.Red));
			m_CachedImages.Add(LoadImageForDPI("DefaultOpmlImage.png", screenDpi, Color.Red));
			m_CachedImages.Add(LoadImageForDPI("FolderAudio.png", screenDpi, Color.Red));
			m_CachedImages.Add(LoadImageForDPI("SubFolderAudio.png", screenDpi, Color.Red));
			m_CachedImages.Add(LoadImageForDPI("locked.png", screenDpi, Color.White));
			m_CachedImages.Add(LoadImageForDPI("warn.png", screenDpi, Color.Red));
			m_CachedImages.Add(LoadImageForDPI("podcasts.png", screenDpi, Color.White));
			m_CachedImages.Add(LoadImageForDPI("track.png", screenDpi, Color.White));
			m_CachedImages.Add(LoadImageForDPI("externalTrack.png", screenDpi, Color.White));

			ImageData downloadingIndicatorImage = LoadImageForDPI("Downloading.png", screenDpi, Color.White);
			downloadingIndicatorImage.ViewportSize = new Size(21, 36);
			m_CachedImages.Add(downloadingIndicatorImage);

			m_CachedImages.Add(LoadImageForDPI("MoreArrow.png", screenDpi, Color.White));
			m_CachedImages.Add(LoadImageForDPI("GoUp.png", screenDpi, Color.White));
			m_CachedImages.Add(LoadImageForDPI("DefaultExternalFeedImage.png", screenDpi, Color.Red));
			m_CachedImages.Add(LoadImageForDPI("playingTrack.png", screenDpi, Color.White));
			m_CachedImages.Add(LoadImageForDPI("pausedTrack.png", screenDpi, Color.White));
			m_CachedImages.Add(LoadImageForDPI("playedTrack.png", screenDpi, Color.White));
			m_CachedImages.Add(LoadImageForDPI("playedExternalTrack.png", screenDpi, Color.White));
			FeedImageCache.Initialize(imageSize);

		}//method
		/// <summary>
		/// Tries the requested DPI, then steps down. Starting at 192, it tries 192, 131, 128 and
		/// then 96. Starting at 128, it tries 128, then 131, then 96. Any other value, such as 120,
		/// tries itself and then 96. If nothing exists at 96, an empty path is passed to ImageData.
		/// </summary>
		static private ImageData LoadImageForDPI(string name, int DPI, Color transparentColor) {
			//get matching image
			bool found = false;
			int requestedDPI = DPI;
			string newResourceName = null;
			bool searchOthers = false;
			while (!found) {
				newResourceName = GetImagePathForDPI(name, requestedDPI);
				if (newResourceName != null) {
					break;
				}
				switch (requestedDPI) {
					case 192:
						requestedDPI = 131;
						break;
					case 131:
						// Set here so that the 128 case does not try 131 again after it has
						// already failed.
						searchOthers = true;
						requestedDPI = 128;
						break;
					case 128:
						if (!searchOthers) {
							newResourceName = GetImagePathForDPI(name, 131);
							if (newResourceName != null) {
								found = true;
								// This break only leaves the switch. The loop ends because found
								// is now true.
								break;
							}
						}
						requestedDPI = 96;
						break;
					case 96:
						newResourceName = string.Empty;
						found = true;
						break;
					default:
						requestedDPI = 96;
						break;
				}//switch
			}//while
			return new ImageData(newResourceName, transparentColor);
		}

		static readonly int[] _SupportedDPIs = new int[] { 96, 131, 128, 192 };

		/// <summary>
		/// Builds a path such as templates\img\131\131_GoUp.png, and returns null when that file
		/// does not exist.
		/// </summary>
		static string GetImagePathForDPI(string name, int dpi) {
			string path = string.Format(@"{0}\img\{1}\{1}_{2}",Configuration.RssTemplatesPath, dpi, name);
			if (!File.Exists(path)) {
				return null;
			}//if file doesnt exist
			return path;
		}
	}//class
}
