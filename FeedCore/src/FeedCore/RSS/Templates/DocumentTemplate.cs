/*
 * Renders a feed and its item templates to one or more HTML pages from RSSDocument.htm. That
 * template is loaded once per TemplateType into a static array shared by all instances. It is a
 * list of key/value parts, and the constructor finds the part whose value is #FEED_ITEMS#.
 * SaveAsHtml writes the parts before it, then the items, then the parts after it, while
 * WriteContentFor supplies the text for each placeholder key. When a page passes the page size in
 * KB, the page is closed with a next-page link and the trailing parts. Output continues in a
 * numbered file that opens with the leading parts and a previous-page link.
 */
using System;
using System.IO;
using System.Text;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;
using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates {

	public class DocumentTemplate : TemplateBase {
		// One template for each TemplateTypes value.
		private static List<KeyValuePair<string, string>>[] m_Template = new List<KeyValuePair<string, string>>[2];
		/// <summary>
		/// Index of the #FEED_ITEMS# part, or Template.Count when no part matches; being static,
		/// each constructor sets it for every instance.
		/// </summary>
		private static int m_ItemsContentIndex = -1;

		private readonly List<FeedItemTemplate> m_Items = new List<FeedItemTemplate>();
		private readonly NextPageTemplate m_NextPage;
		private readonly PrevPageTemplate m_PrevPage;
		private readonly int m_PageSize;
		private readonly string m_SaveFile;
		private bool m_IsAggregatedFeed;
		private DateTime? m_LastRetrievalDate;
		private FeedTemplate m_Feed;
		private int m_FeedAge;
		private int m_LastItemID;
		private int m_PageNumber;
		private Encoding m_FeedEncoding = Encoding.UTF8;
        private StreamWriter m_HTMLWriter;
        private bool m_HasHiddenReadItems;
        private bool m_HideReadItems;

		public DocumentTemplate(string i_SaveFile, int i_PageSize, TemplateBase.TemplateTypes type) : base(type) {
			this.m_SaveFile = i_SaveFile;
			m_PageSize = i_PageSize;
			m_NextPage = new NextPageTemplate(type);
			m_PrevPage = new PrevPageTemplate(type);
			m_ItemsContentIndex = 0;
			// With no matching part the index stops at Template.Count, so WritePreItems writes
			// every part and WritePostItems writes none.
			while (m_ItemsContentIndex != Template.Count) {
				if (Template[m_ItemsContentIndex].Value == "#FEED_ITEMS#")
					break;
				m_ItemsContentIndex++;
			}
		}

		public override List<KeyValuePair<string, string>> Template {
			get {
				// Loaded on first access for this TemplateType and reused until RefreshTemplate
				// clears the array.
				if (DocumentTemplate.m_Template[(int)m_TemplateType] == null) {
					m_TemplateFileName = "RSSDocument.htm";
					DocumentTemplate.m_Template[(int)m_TemplateType] = base.LoadTemplate();
				}
				return DocumentTemplate.m_Template[(int)m_TemplateType];
			}
		}

		public bool IsAggregateFeed {
			get { return m_IsAggregatedFeed; }
			set { m_IsAggregatedFeed = value; }
		}

		public DateTime? LastRetrievalDate {
			get { return m_LastRetrievalDate; }
			set { m_LastRetrievalDate = value; }
		}

        public bool HasHiddenReadItems {
            get { return m_HasHiddenReadItems; }
            set { m_HasHiddenReadItems = value; }
        }

		public int FeedAge {
			get { return m_FeedAge; }
			set { m_FeedAge = value; }
		}

		public int LastItemID {
			get { return m_LastItemID; }
			set { m_LastItemID = value; }
		}

		public FeedTemplate Feed {
			get { return m_Feed; }
			set { m_Feed = value; }
		}

		public Encoding FeedEncoding {
			get { return m_FeedEncoding; }
			set { m_FeedEncoding = value; }
		}

		public List<FeedItemTemplate> Items {
			get { return m_Items; }
		}

        public bool HideReadItems {
            get { return m_HideReadItems; }
            set { m_HideReadItems = value; }
        }

		private string GetCurrentFileName() {
			string fileName = m_SaveFile;
			// Page 0 uses m_SaveFile unchanged; page n inserts n before the extension, e.g.
			// feed.htm, feed1.htm, feed2.htm.
			if (m_PageNumber > 0)
				fileName = Path.Combine(Path.GetDirectoryName(m_SaveFile), Path.GetFileNameWithoutExtension(m_SaveFile) + m_PageNumber + Path.GetExtension(m_SaveFile));
			return fileName;
		}

		private string GenerateNextFileName() {
			// Advances the page counter, so every later GetCurrentFileName call points at the new
			// page.
			m_PageNumber++;
			return GetCurrentFileName();
		}

        public bool SaveAsHtml() {
            CoreHelper.WriteTraceEntry("Generating Feed HTML...");
            try {
                // The writer lives in a field because WriteFeedItems may replace it with one for a
                // new page; the finally closes whichever writer is current.
                FileStream stream = new FileStream(GetCurrentFileName(), FileMode.Create, FileAccess.Write, FileShare.Read);
                m_HTMLWriter = new StreamWriter(stream);
                WritePreItems();
                WriteFeedItems();
                WritePostItems();
                return true;
            } catch (Exception ex) {
                throw new ApplicationException("Error loading feed Content! Reason: " + ex.Message, ex);
            } finally {
                if (m_HTMLWriter != null)
                    m_HTMLWriter.Close();
                CoreHelper.WriteTraceEntry("DONE Generating Feed HTML!");
            }
        }

        private void WritePreItems() {
            for (int i = 0; i < m_ItemsContentIndex; i++) {
                WriteTemplateFor(Template[i], m_HTMLWriter);
            }
            // Of the items part, only its Key is written, as literal text ahead of the items.
            if (m_ItemsContentIndex < Template.Count)
                m_HTMLWriter.Write(Template[m_ItemsContentIndex].Key);
        }

        private void WritePostItems() {
            if (m_ItemsContentIndex + 1 >= Template.Count) return;
            for (int i = m_ItemsContentIndex + 1; i < Template.Count; i++) {
                WriteTemplateFor(Template[i], m_HTMLWriter);
            }
        }

		protected override void WriteContentFor(string Key, StreamWriter sr) {
			switch (Key) {
				case "#IS_OLD_MSG#":
					if (FeedAge > 0) {
                        FeedOldTemplate oldTemplate = new FeedOldTemplate(this.TemplateType) { DaysOld = FeedAge.ToString() };
                        oldTemplate.ToHtml(sr);
					}
					break;
				case "#FEED_ENCODING#":
                    if (FeedEncoding != null)
                        sr.Write(FeedEncoding.WebName);
					break;
				case "#SYS_COLOR_A#":
					sr.Write(CoreHelper.SYS_COLOR_A);
					break;
				case "#LAST_ITEM_ID#":
					sr.Write(LastItemID);
					break;
				case "#FEED_TEMPLATE#":
					m_Feed.ToHtml(sr);
					break;
				// This placeholder and #SHOW_SHORTCUTS_VISIBILITY# are opposites: one is "block"
				// exactly when read items were hidden, the other when they were not.
				case "#SHOW_ALL_READ_ITEMS_VISIBILITY#":
                    sr.Write(m_HasHiddenReadItems ? "block" : "hidden");
					break;
                case "#NEXT_PREV_FEED_VISIBILITY#":
                    // Aggregate documents hide the next/previous feed controls.
                    sr.Write(IsAggregateFeed ? "hidden" : "block");
                    break;
                case "#SHOW_SHORTCUTS_VISIBILITY#":
                    sr.Write(m_HasHiddenReadItems ? "hidden" : "block");
                    break;
                case "#DOCUMENT_FONT_SIZE#":
                    if (String.IsNullOrEmpty(Configuration.DefaultDocFontSize))
                        sr.Write("medium"); 
                    else
                        sr.Write(Configuration.DefaultDocFontSize);
                    break;
				case "#FEED_LAST_UPDATE_DATE#":
					{
						// Aggregate documents, and documents without a retrieval date, get no
						// last-update text.
						if (this.IsAggregateFeed || !LastRetrievalDate.HasValue) break;

                        FeedLastUpdateTemplate lastUpdateDate = new FeedLastUpdateTemplate(this.TemplateType);
                        lastUpdateDate.LastUpdateDate = CoreHelper.FormatDateTime(m_LastRetrievalDate);
                        lastUpdateDate.ToHtml(sr);

						break;
					}
			}
		}

        /// <summary>
        /// Writes feed items and saves a new page if the page size exceedes the configured page size
        /// </summary>
		private void WriteFeedItems() {
			int num = 1;
            string prevPage;
            FileStream stream;

			foreach (FeedItemTemplate item in m_Items) {
				// Numbering restarts at 1 on each new page, so item IDs are unique only within a
				// page.
				item.FeedPageItemID = (num++).ToString();
				item.ToHtml(m_HTMLWriter);
				// The size is checked after each item is written, so a page may run past
				// m_PageSize KB by up to one item; with m_PageSize 20 the split happens once the
				// stream passes 20480 bytes.
				if (m_HTMLWriter.BaseStream.Length > (m_PageSize * 1024)) {
					// Captured before GenerateNextFileName advances the page, so it names the page
					// being closed.
					prevPage = Path.GetFileName(GetCurrentFileName());
					m_NextPage.NextPageFile = Path.GetFileName(GenerateNextFileName()) + "?BeyondPodPage";
					m_NextPage.ToHtml(m_HTMLWriter);
					// Set before the trailing parts are written, so a #LAST_ITEM_ID# among them
					// shows this page's item count.
					LastItemID = num - 1;
					WritePostItems();
					m_HTMLWriter.Close();
					num = 1;
					stream = new FileStream(GetCurrentFileName(), FileMode.Create, FileAccess.Write, FileShare.Read);
					m_HTMLWriter = new StreamWriter(stream);
					WritePreItems();
					m_PrevPage.PrevPageFile = prevPage + "?BeyondPodPage";
					m_PrevPage.ToHtml(m_HTMLWriter);
				}				
			}
			// After the loop this holds the item count of the last page.
			LastItemID = num - 1;
		}

		public static void RefreshTemplate() {
            // Swapping in a fresh empty array makes the next Template access reload the file for
            // each type.
            DocumentTemplate.m_Template = new List<KeyValuePair<string, string>>[2];
		}
	}
}
