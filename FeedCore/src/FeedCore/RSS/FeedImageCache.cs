/*
 * Keeps one small bitmap per feed logo in Configuration.RssImageCachePath, a folder the static
 * constructor creates if missing. The file name comes from the feed URI's host and hash code, and
 * is null when the feed lacks an image URL or URI. FormatImage reads the logo from the temp path,
 * which is the final path plus ".temp". It scales the logo to fit m_imageSize keeping its aspect
 * ratio, centres it on a WhiteSmoke canvas, saves it as BMP at the final path and deletes the temp
 * file. HasImageToDownload and HasCachedImageFor let callers see whether that step is still
 * pending.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;

namespace symenia.Mobile.EvviDor.FeedCore.RSS {
	/// <summary>
	/// Provides functionality to cache feed images/logos.
	/// </summary>
	public static class FeedImageCache {

		/// <summary>
		/// Canvas size for FormatImage; Initialize replaces the 46x46 default and affects only
		/// images formatted after it runs.
		/// </summary>
		static Size m_imageSize = new Size(46,46);
		

        public delegate void NewImageDownloadedDelegate(Feed feed);

		static FeedImageCache(){
			if (!Directory.Exists(Configuration.RssImageCachePath))
				Directory.CreateDirectory(Configuration.RssImageCachePath);
        }

		public static bool HasImageToDownload(Feed feed){
				return !String.IsNullOrEmpty(feed.FeedImageUrl) && ! FeedImageCache.HasCachedImageFor(feed);
		}

		public static void DeleteImageCacheFor(Feed feed) {
			// A null path means the feed has no image URL or URI, so there is nothing to delete.
			if (GetFeedImagePath(feed) != null)
				File.Delete(GetFeedImagePath(feed));
		}

        /// <summary>
        /// Deletes alle cached FeedImages
        /// </summary>
        /// <returns>The number of cached images that could no be deleted.</returns>
        public static int DeleteImageCacheForAllFeeds()
        {
            // Takes every file in the cache folder, leftover .temp files included; a failed delete
            // is counted and the loop continues.
            string[] files = Directory.GetFiles(Configuration.RssImageCachePath);
            int errors = 0;
            foreach (string image in files)
            {
                try
                {
                    File.Delete(image);
                }catch { errors++; }
            }
            return errors;
        }

		public static bool HasCachedImageFor(Feed feed) {
			// No file can exist when the path is null, so the null check comes first.
			return GetFeedImagePath(feed) != null && File.Exists(GetFeedImagePath(feed));
		}

		public static string GetFeedImagePath(Feed feed) {
			if (String.IsNullOrEmpty(feed.FeedImageUrl) || feed.FeedUri == null) return null;
            
            try
            {
                // Example: host "news.example.org" with a URI hash of 255 gives
                // "news_example_org_FF.img"; any exception here is logged and null is returned.
                return Path.Combine(Configuration.RssImageCachePath, String.Format("{0}_{1:X}.img", feed.FeedUri.Host.Replace('.', '_'), feed.FeedUri.GetHashCode()));
            }catch(Exception ex){
				CoreHelper.WriteLogEntry(String.Format("Unable to Get Feed Image Path for feed: {0}. (Url: {1}). Reason: {2}", feed.Name, feed.FeedUri, ex.Message));
            }
           return null;
		}

		public static string GetTempFeedImagePath(Feed feed) {
			return GetFeedImagePath(feed) + ".temp";
		}

		public static void Initialize(Size imageSize) {
			m_imageSize = imageSize;
		}

		public static void FormatImage(Feed feed) {
			try {
                using (Bitmap bmpFormatted = new Bitmap(m_imageSize.Width, m_imageSize.Height)) {
                    using (Graphics gpnew = Graphics.FromImage(bmpFormatted)) {
                        gpnew.Clear(Color.WhiteSmoke);
                        using (Bitmap bmpLogo = new Bitmap(GetTempFeedImagePath(feed))) {
                            float nw, nh;

                            // Figure out the ratio
                            if (bmpLogo.Width >= bmpLogo.Height) {
                                nw = m_imageSize.Width;
                                float ratio = (float)bmpLogo.Width / (float)bmpLogo.Height;
                                nh = nw / ratio;
                            } else {
                                nh = m_imageSize.Height;
                                float Vratio = (float)bmpLogo.Height / (float)bmpLogo.Width;
                                nw = nh / Vratio;
                            }

                            int newHeight = (int)Math.Floor(nh);
                            int newWidth = (int)Math.Floor(nw);
                            // Example with the 46x46 default and a 100x50 logo: the width branch
                            // gives nw=46, ratio 2, nh=23, so top = 23 - 11 = 12 and left = 23 -
                            // 23 = 0, centring the logo vertically across the full width.
                            int topPos = m_imageSize.Height / 2 - (newHeight / 2);
                            int leftPos = m_imageSize.Width / 2 - (newWidth / 2);
                            Rectangle DestRect = new Rectangle(leftPos, topPos, newWidth, newHeight);
                            ImageAttributes imgAttr = new ImageAttributes();

                            gpnew.DrawImage(bmpLogo,
                                DestRect,
                                0, 0,
                                bmpLogo.Width, bmpLogo.Height,
                                GraphicsUnit.Pixel,
                                imgAttr);
                            // Written as BMP regardless of the .img extension the path uses.
                            bmpFormatted.Save(GetFeedImagePath(feed), ImageFormat.Bmp);
                        }
                    }
                }
                // Reached only after a successful save; if loading, drawing or saving throws, the
                // error is logged and the temp file is left in place.
                File.Delete(GetTempFeedImagePath(feed));
            } catch (Exception ex) {
                CoreHelper.WriteLogEntry("Unablet to Format image for " + GetTempFeedImagePath(feed) + "! Reason: " + ex.Message);
            }
		}
	}
}
