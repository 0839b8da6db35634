/*
 * Plain data holders for download results. DownloadStatistics records one transfer's URL,
 * positions and sizes, timings, outcome flags, last error, and the track and feed it belongs to.
 * DownloadStatisticsList groups such records with a timestamp of its own. No property validates or
 * derives anything, so the values are only as consistent as whoever fills them.
 */
using System;
using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
	/// <summary>
	/// What one download did: its url, sizes, timings (ms), outcome and owner.
	/// </summary>
	public class DownloadStatistics
	{
		private string		m_Url;
		private long		m_StartPosition;
		/// <summary>
		/// These are nullable, so null marks a skip size or date that was never set, unlike the
		/// other numbers, whose unset value is zero.
		/// </summary>
		private long?		m_SkipSize;
		private DateTime?	m_SkipDate;
		private DateTime	m_EventDate;
		private int			m_DownloadTime;
		private int			m_TimeToFirstByte;
		private long		m_TotalSize;
		private long		m_DownloadedSize;
		/// <summary>
		/// Not nullable: an unset value reads as DateTime.MinValue.
		/// </summary>
		private DateTime	m_ContentLastModifyDate;
		private string		m_ContentEncoding;
		/// <summary>
		/// Three separate flags with no rule tying them together; a record may have any mix of them
		/// set.
		/// </summary>
		private bool		m_DownloadSkipped;
		private bool		m_CompletedNormaly;
		private bool		m_Terminated;
		private Exception	m_LastException;
		private Track		m_OwnerTrack;
		private Feed		m_OwnerFeed;

		public string		Url { get { return m_Url; } set { m_Url = value; } }
		public long			StartPosition { get { return m_StartPosition; } set { m_StartPosition = value; } }
		public long?		SkipSize { get { return m_SkipSize; } set { m_SkipSize = value; } }
		public DateTime?	SkipDate { get { return m_SkipDate; } set { m_SkipDate = value; } }
		public DateTime		EventDate { get { return m_EventDate; } set { m_EventDate = value; } }
		public int			DownloadTime { get { return m_DownloadTime; } set { m_DownloadTime = value; } }
		public int			TimeToFirstByte { get { return m_TimeToFirstByte; } set { m_TimeToFirstByte = value; } }
		public long			TotalSize { get { return m_TotalSize; } set { m_TotalSize = value; } }
		public long			DownloadedSize { get { return m_DownloadedSize; } set { m_DownloadedSize = value; } }
		public DateTime		ContentLastModifyDate { get { return m_ContentLastModifyDate; } set { m_ContentLastModifyDate = value; } }
		public string		ContentEncoding { get { return m_ContentEncoding; } set { m_ContentEncoding = value; } }
		public bool			DownloadSkipped { get { return m_DownloadSkipped; } set { m_DownloadSkipped = value; } }
		public bool			CompletedNormaly { get { return m_CompletedNormaly; } set { m_CompletedNormaly = value; } }
		public bool			Terminated { get { return m_Terminated; } set { m_Terminated = value; } }
		public Exception	LastException { get { return m_LastException; } set { m_LastException = value; } }
		public Track		OwnerTrack { get { return m_OwnerTrack; } set { m_OwnerTrack = value; } }
		public Feed			OwnerFeed { get { return m_OwnerFeed; } set { m_OwnerFeed = value; } }
	}

	/// <summary>
	/// The statistics of one batch, and when the batch started.
	/// </summary>
	public class DownloadStatisticsList : List<DownloadStatistics>
	{
		/// <summary>
		/// Despite sharing its name with the per-record int timing, this is a DateTime for the
		/// whole batch; it is the list's only added state and defaults to DateTime.MinValue.
		/// </summary>
		private DateTime m_DownloadTime;

		public DateTime DownloadTime { get { return m_DownloadTime; } set { m_DownloadTime = value; } }
	}
}
