using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;



namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
	/// <summary>
	/// Encapsulates the download from the manual Feed Update.
	/// </summary>
	internal class DownloadAgent
	{
		#region Fields

		private string			m_Destination;
		private Thread			m_DownloadThread;
		private Stream			m_LocalStream;
		private Uri				m_Source;
		private DownloadStatistics	m_Statistics;
		private bool			m_StopDownload;
		private HttpWebRequest	m_WebRequest;
		private HttpWebResponse	m_WebResponse;
		private Stream			m_WebResponseStream;
		private bool			m_AllowResume = true;
		private DateTime?		m_IgnoreIfNotModifiedSinceDate;
		private long?			m_IgnoreIfSize;
		private Int64?			m_ResourceContentLength = -1;
		private DateTime?		m_ResourceLastModified;
		private NetworkCredential	m_Credentials;

		#endregion
		#region Properties

		public Int64?			ResourceContentLength { get { return m_ResourceContentLength; } }
		public DateTime?		LastModifiedDate { get { return m_ResourceLastModified; } }
		public bool				IsDownloading { get { return m_DownloadThread != null; } }
		public bool				AllowResume { get { return m_AllowResume; } set { m_AllowResume = value; } }
		public long?			IgnoreIfSize { get { return m_IgnoreIfSize; } set { m_IgnoreIfSize = value; } }
		public DateTime?		IgnoreIfNotModifiedSinceDate { get { return m_IgnoreIfNotModifiedSinceDate; } set { m_IgnoreIfNotModifiedSinceDate = value; } }
		public DownloadStatistics	Statistics { get { return m_Statistics; } }

		#endregion
		#region Events

		public delegate void DownloadEvent(string destination);
		public delegate void DownloadErrorEvent(string destination, Exception ex);
		public delegate void DownloadProgressEvent(string destination, Int64 current, Int64 total);
		public delegate void DownloadCompletedEvent(string destination, bool ContentUpdated);

		public event DownloadEvent DownloadStarted;
		public event DownloadCompletedEvent DownloadCompleted;
		public event DownloadEvent DownloadTerminated;
		public event DownloadProgressEvent DownloadProgress;
		public event DownloadErrorEvent DownloadError;

		#endregion




		/// <summary>
		/// Initializes a new instance of the <see cref="DownloadAgent"/> class.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="destination">The destination.</param>
		public DownloadAgent(Uri source, string destination, NetworkCredential credentials)
		{
			m_Destination = destination;
			m_Source = TransformSourceUrl(source);
			m_Credentials = credentials;
		}


		/// <summary>
		/// Transforms url which was wronlgy constructed.
		/// </summary>
		/// <param name="source">The original url.</param>
		/// <returns></returns>
		private Uri TransformSourceUrl(Uri source)
		{
			string url = "http:/";
			int indx = source.AbsolutePath.IndexOf(url);

			if (indx >= 0)
			{
				CoreHelper.WriteLogEntry("Found url with http:/ in the path. Url:" + source + " Original Url:" + source.OriginalString);
				string path = source.PathAndQuery.Substring(indx + url.Length);
				return new Uri("http://" + path);
			}
			return source;
		}


		/// <summary>
		/// Starts the download.
		/// </summary>
		public void StartDownload()
		{
			if (m_DownloadThread != null)
				throw new ApplicationException("Downlod is already in progress!");

			m_DownloadThread = new Thread(new ThreadStart(Download));
			m_DownloadThread.Name = "Download thread: " + m_Source;
			m_DownloadThread.IsBackground = true;
			m_DownloadThread.Start();
		}


		/// <summary>
		/// Stops the download.
		/// </summary>
		public void Stop()
		{
			CoreHelper.WriteTraceEntry(">> Received Stop command to terminate the Download of: " + m_Source);
			if (!this.IsDownloading)
			{
				CoreHelper.WriteTraceEntry(">> Download is already stopped!");
				return;
			}


			CoreHelper.WriteTraceEntry(">> Download is in progress! Waitng for the download thread to stop!");
			// terminate download
			if (m_WebRequest != null)
			{
				if (m_WebRequest.HaveResponse == false)
				{ // No response received yet... 
					CoreHelper.WriteTraceEntry(">> Awaitng Response! Canceling the request...");
					m_WebRequest.Abort();
				}
				else
				{
					// The download is in progress. Set the flag to abort the downlad at the next iteration...
					CoreHelper.WriteTraceEntry(">> Got Response and downloading. Setting the abort flag...");
					m_StopDownload = true;
				}
			}


			if (DownloadTerminated != null)
				DownloadTerminated(m_Destination);


			CoreHelper.WriteTraceEntry(">> Stop Download operation complete!");
		}



		/// <summary>
		/// Active download logic
		/// </summary>
		private void Download()
		{
			// reset state
			this.m_StopDownload = false;
			this.m_Statistics = new DownloadStatistics();

			try
			{
				Int64 srcOffset = 0;
				if (this.AllowResume == true)
				{
					if (File.Exists(m_Destination))
						srcOffset = new FileInfo(m_Destination).Length;
				}

				// notify
				this.m_Statistics.StartPosition = srcOffset;
				m_Statistics.Url = m_Source.ToString();
				m_Statistics.SkipSize = this.IgnoreIfSize;
				m_Statistics.SkipDate = this.IgnoreIfNotModifiedSinceDate;


				m_ResourceLastModified = null;
				if (DownloadStarted != null)
					DownloadStarted(this.m_Destination);


				CoreHelper.WriteTraceEntry(">> Download of " + m_Source + " started! --------------");
				int offset = Convert.ToInt32(srcOffset);

				m_WebRequest			= (HttpWebRequest)WebRequest.Create(m_Source);
				m_WebRequest.UserAgent	= "Mozilla/4.0 (compatible; MSIE 6.0)";
				m_WebRequest.Accept		= "*/*";

				// set the request headers...
				if (StreamCompressPlugin.IsAvailable == true)
					m_WebRequest.Headers["Accept-Encoding"] = "gzip, deflate";

				m_WebRequest.Timeout = 30000;
				m_WebRequest.ReadWriteTimeout = 30000;
				if (offset > 0) m_WebRequest.AddRange(offset);
				m_WebRequest.Credentials = m_Credentials != null ? (ICredentials)m_Credentials : CredentialCache.DefaultCredentials;

				// make the request
				m_Statistics.EventDate = DateTime.Now;
				int startTicks = Environment.TickCount;
				CoreHelper.WriteTraceEntry(">> Sending Request...");
				m_WebResponse = (HttpWebResponse)m_WebRequest.GetResponse();
				if (m_WebResponse.StatusCode != HttpStatusCode.PartialContent)
					offset = 0;		// the whole resource came: it replaces the file, not appends to it
				int firstByteTicks = Environment.TickCount;

				// statistics
				m_Statistics.DownloadTime = m_Statistics.TimeToFirstByte = firstByteTicks - startTicks;
				
				CoreHelper.WriteTraceEntry(">> Got Response...");
				m_ResourceContentLength = m_WebResponse.ContentLength;
				m_ResourceLastModified = m_WebResponse.LastModified;
				m_Statistics.TotalSize = m_WebResponse.ContentLength;
				m_Statistics.ContentLastModifyDate = m_WebResponse.LastModified;
				m_Statistics.ContentEncoding = m_WebResponse.ContentEncoding;

				bool skip = false;
				if (IgnoreIfNotModifiedSinceDate.HasValue &&
					IgnoreIfNotModifiedSinceDate == this.LastModifiedDate)
				{
					if ((  m_ResourceContentLength == -1) ||
						(IgnoreIfSize.HasValue &&
						 IgnoreIfSize == m_ResourceContentLength))
					{
						skip = true;					// not newer content...
					}
				}

				if (skip == true)
				{
					m_Statistics.DownloadSkipped = true;
					CoreHelper.WriteTraceEntry(">> Download skipped!");
					DoCleanup();
					OnDownloadProgress(m_ResourceContentLength.HasValue ? m_ResourceContentLength.Value : 0,
						m_ResourceContentLength.HasValue ? m_ResourceContentLength.Value : 0);
					OnDownloadCompleted(false);
				}
				else
				{
					// get source stream
					CoreHelper.WriteTraceEntry(">> Getting Response Stream...");
					m_WebResponseStream = GetResponseStream();
					m_LocalStream = new FileStream(m_Destination, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);

					// let's do the data transfer				
					byte[] buffer = new byte[51200];
					int bytesRead;
					while (this.m_StopDownload == false &&
						((bytesRead = m_WebResponseStream.Read(buffer, 0, buffer.Length)) > 0))
					{
						CoreHelper.WriteTraceEntry(">> Read " + bytesRead + " bytes");
						m_LocalStream.Write(buffer, 0, bytesRead);
						OnDownloadProgress(m_LocalStream.Length, (m_ResourceContentLength.HasValue ? m_ResourceContentLength.Value : 0) + offset);
					}

					m_Statistics.DownloadedSize = m_LocalStream.Length;
					DoCleanup();

					if (m_StopDownload == false)
					{
						CoreHelper.WriteTraceEntry(">> Download completed!");
						m_Statistics.CompletedNormaly = true;
						m_Statistics.DownloadTime = Environment.TickCount - firstByteTicks;
						OnDownloadCompleted(true);
					}
					else
					{
						CoreHelper.WriteTraceEntry(">> Download Canceled!");
						m_Statistics.Terminated = true;
					}
				}
			}
			catch (ThreadAbortException ex)
			{
				// when we abort a thread (e.g.) Stop(), we receive an exception.
				// it needs to be ignored
				DoCleanup();
				CoreHelper.WriteTraceEntry(">> The download thread was aborted when downloading: " + m_Source + ". Reason: " + ex.Message);
			}
			catch (WebException ex)
			{
				DoCleanup();
				if (ex.Response != null)
					ex.Response.Close();

				// Dev NOTE: Even though we call the 'Stop()' method which aborts the request 'm_WebRequest.Abort()'
				// the 'Download()' logic still can get a WebException with the status code 'WebExceptionStatus.RequestCanceled'.
				// In UI the error message is displayed! We have to ignore it.
				if (ex.Status != WebExceptionStatus.RequestCanceled)
					OnDownloadError(ex);
			}
			catch (Exception ex)
			{
				DoCleanup();
				OnDownloadError(ex);
			}
			finally
			{
				DoCleanup();
				CoreHelper.WriteTraceEntry(">> Download thread is terminated! " + Thread.CurrentThread.Name);
			}
		}


		/// <summary>
		/// Performs current download logic cleanup.
		/// </summary>
		private void DoCleanup()
		{
			CoreHelper.WriteTraceEntry(">> Cleanup Started...");

			// Dev NOTE: !!!THIS SHOULD BE THE FIRST THING THAT WE DO. ALSO WE ASSUME THAT THIS METHOD
			// WILL BE CALLED BY ONLY ONE THREAD - WE DO NOT CHECK FOR 'NULL' BECAUSE WE HAVE 
			// SEVERAL RETURN STATEMENTS WITHIN THE 'Download()' LOGIC. NOBODY ELSE CAN SET THE
			// 'm_DownloadThread' TO NULL!!!
			this.m_DownloadThread = null;


			// The response is closed whether or not its stream was opened, so its connection is freed.
			if (m_WebResponse != null)
			{
				// Closes the response.
				// This method has to be called to make the submission process complete.
				CoreHelper.WriteTraceEntry(">>   Closing Response object...");
				m_WebResponse.Close();
				CoreHelper.WriteTraceEntry(">>   Closed!");
			}

			if (this.m_WebResponseStream != null)
			{

				// Closes the stream.
				// This method has to be called to make the submission process complete.
				try
				{
					CoreHelper.WriteTraceEntry(">>   Closing response stream...");
					m_WebResponseStream.Close();
					CoreHelper.WriteTraceEntry(">>   Closed!");
				}
				catch(Exception ex)
				{
					// Some times on exit we get an exception from the 'm_WebResponseStream.Close()' method!
					CoreHelper.WriteTraceEntry(">> Unable to close the HTTP stream. Reason: "+ ex.Message);
				}
			}

			if (m_LocalStream != null)
			{
				CoreHelper.WriteTraceEntry(">>   Closing local stream...");
				m_LocalStream.Close();
				CoreHelper.WriteTraceEntry(">>   Closed!");
			}

			m_WebResponseStream = null;
			m_WebResponse = null;
			m_LocalStream = null;

			CoreHelper.WriteTraceEntry(">> Cleanup Complete...");
		}

		/// <summary>
		/// Gets the response stream, taking hidden compression into account.
		/// </summary>
		/// <returns></returns>
		private Stream GetResponseStream()
		{
			Stream responseStream = null;
			if (StreamCompressPlugin.IsAvailable == true)
			{
				// if compression is enabled, the stream is wrapped into an
				// input stream which automatically decompresses data
				// as they're read...
				if (m_WebResponse.ContentEncoding == "gzip")
					responseStream = StreamCompressPlugin.CreateGZipInputStream(m_WebResponse.GetResponseStream());
				else if (m_WebResponse.ContentEncoding == "deflate")
					responseStream = StreamCompressPlugin.CreateInflaterInputStream(m_WebResponse.GetResponseStream());
				else
					responseStream = m_WebResponse.GetResponseStream();
			}

			// if null (compression unavailable or no decompression stream created)
			// send the raw response stream
			if (responseStream == null)
				responseStream = m_WebResponse.GetResponseStream();

			return responseStream;
		}


		#region Events (Error, Progress, Completion)

		/// <summary>
		/// Called when the download is needs to report an error.
		/// </summary>
		/// <param name="ex">The exception that was thrown.</param>
		private void OnDownloadError(Exception ex)
		{
			m_Statistics.LastException = ex;
			if (DownloadError != null) DownloadError(this.m_Destination, ex);
		}


		/// <summary>
		/// Called when the download has progresed.
		/// </summary>
		/// <param name="current">The current count of the bytes that were downloaded so far.</param>
		/// <param name="total">The toral bytes to be downloaded.</param>
		private void OnDownloadProgress(long current, Int64 total)
		{
			if (this.m_StopDownload == false)
			{
				if (DownloadProgress != null) DownloadProgress(this.m_Destination, current, total);
			}
		}

		/// <summary>
		/// Called when the download has completed.
		/// </summary>
		/// <param name="hasnewContent">if set to <c>true</c> [hasnew content].</param>
		private void OnDownloadCompleted(bool hasnewContent)
		{
			m_DownloadThread = null;

			if (DownloadCompleted != null)
				DownloadCompleted(this.m_Destination, hasnewContent);
		}

		#endregion
	}
}
