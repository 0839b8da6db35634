using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.Globalization;
using System.Collections;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Parsers
{
	/// <summary>
	/// Base class for the feed parsers. Dispatches XML elements to the
	/// registered element handlers and offers reading helpers.
	/// </summary>
	public class ParserBase
	{
		protected Dictionary<string, ElementHandler> m_handlers = new Dictionary<string, ElementHandler>();

		/// <summary>
		/// Handle provided XML according to
		/// handler dictionary and subparsers
		/// registered.
		/// </summary>
		/// <param name="aReader"></param>
		public void Handle(XmlReader aReader)
		{
			int aDepth = aReader.Depth;

			do
			{
				// stop at the end element of the starting depth
				if (aReader.NodeType == XmlNodeType.EndElement &&
					aDepth == aReader.Depth)
					break;

				//Check to see if the node type is an element
				//and this element has a registered parser/handler
				//then check the string/element name aginast the
				//hander dictionary and execute any found handlers.
				if (aReader.NodeType == XmlNodeType.Element)
				{
					//Sanity check.
					if (m_handlers.ContainsKey(aReader.LocalName)) 
					{
						ElementHandler aHandler = this.m_handlers[aReader.LocalName];
						if (aHandler != null)
							aHandler(aReader);
					}

					// allow parser to exit early if it doesn't need to parse the rest
					if (! ContinueParsing())
					{
						aReader.Close();
						break;
					}
				}
			} while (aReader.Read());
		}
				

		/// <summary>
		/// Derived classes return false, if they do not need to parse 
		/// the rest of the XmlReader stream.
		/// </summary>
		/// <returns>
		/// If true, continue parsing the stream otherwise just close the stream
		/// </returns>
		protected virtual bool	ContinueParsing()
		{
			return true;
		}

		/// <summary>
		/// Helper function to read attributes.
		/// 
		/// Assumed that the attribute spec name="value".
		/// </summary>
		/// <param name="aReader"></param>
		/// <returns></returns>
		protected static AttributeCollection ReadAttributes(XmlReader aReader)
		{
			AttributeCollection aCol = new AttributeCollection();

			while(aReader.MoveToNextAttribute())
				aCol[aReader.LocalName] = aReader.Value;
		
			return aCol;
		}

		/// <summary>
		/// Helper function to read the inner text of a XML element
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		protected static string ReadElementString(XmlReader reader)
		{
			if (reader.IsEmptyElement)	// <x/>
				return String.Empty;

			string val = reader.ReadString();	// Text

			//Added to handle mixed content elements
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				reader.Skip();
				val += reader.ReadString();
			}

			return val;
		}

		/// <summary>
		/// Helper function to read an integer value from the inner text of an 
		/// XML element. On error it returns null.
		/// </summary>
        protected static int? ReadInt(XmlReader reader)
        {
            string aNum = ReadElementString(reader);
						
            return ReadInt(aNum);		
        }

        /// <summary>
        /// Helper function to read an integer from a string.
        /// </summary>
        /// <param name="aNum"></param>
        /// <returns></returns>
        protected static int? ReadInt(string aNum)
        {
            if (!string.IsNullOrEmpty(aNum))
            {
                try
                {
                    return int.Parse(aNum);
                }
                catch { }
            }

            return null;
        }
		
		/// <summary>
		/// Helper function to read a guid value from the inner text of an XML element.
		/// On error it returns Guid.Empty.
		/// </summary>
		protected static Guid ReadGuid(XmlReader reader)
		{
			string val = ReadElementString(reader);

			try
			{
				return new Guid(val);
			}
			catch (Exception)
			{
				return Guid.Empty;	//error
			}
		}
						

		/// <summary>
		/// Helper function to parse a DateTime string
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="originalDate"></param>
		/// <returns></returns>
		protected static DateTime?	ReadDateTime(XmlReader reader, 
			out string originalDate)
		{
			originalDate = ReadElementString(reader);
			
			// internal parser first, it should successful for standard RFC822 dates
			if (! string.IsNullOrEmpty(originalDate))
			{
				DateTime? dt = Parse(originalDate);
				if (dt.HasValue)
					return dt;
			}

            return null;
		}
		

		private static DateTime? Parse(string dateTime) 
		{
			if (dateTime == null) 
				return DateTime.Now.ToUniversalTime();

			if (dateTime.Trim().Length == 0) 
				return DateTime.Now.ToUniversalTime();

			try {
				Match m = m_rfc2822.Match(dateTime);
				if (m.Success) {
					try {
						int day = int.Parse(m.Groups[ 1 ].Value, CultureInfo.InvariantCulture);
						int month = m_MonthAbbrArray.IndexOf(m.Groups[ 2 ].Value);
						if (month < 0) 
							month = m_MonthsArray.IndexOf(m.Groups[ 2 ].Value);
						
						int year = int.Parse(m.Groups[ 3 ].Value, CultureInfo.InvariantCulture);
						year = year < 50 ? 2000 + year : (year < 1000 ? 1900 + year : year);
						
						int hour = int.Parse(m.Groups[ 4 ].Value, CultureInfo.InvariantCulture);
						int minute = int.Parse(m.Groups[ 5 ].Value, CultureInfo.InvariantCulture);
						int second = m.Groups[ 6 ].Success ? int.Parse(m.Groups[ 6 ].Value, CultureInfo.InvariantCulture) : 0;
						
						string zone = m.Groups[ 7 ].Value;
						
						DateTime dt = new DateTime(year, month, day, hour, minute, second);
						return dt.AddHours(RFCTimeZoneToGMTBias(zone) * -1);
					}
					catch (FormatException) {
						return null;
					}
				}
				// generic attempt to parse non-standard dates
				
				return DateTime.Parse(dateTime, CultureInfo.InvariantCulture).ToUniversalTime();
			}
			catch {
				// if parsing fails give a default DateTime generated from current time
				return DateTime.Now.ToUniversalTime();
			}
		}

		/// <summary>
		/// Converts a RFC822 timezone string to a GMT offset
		/// </summary>
		/// <param name="zone"></param>
		/// <returns></returns>
		private static double RFCTimeZoneToGMTBias(string zone) 
		{
			if (_timeZones == null)
			{
				_timeZones = new Dictionary<string, int>();
				_timeZones.Add("GMT", 0);
				_timeZones.Add("UT",  0);
				_timeZones.Add("EST", -5 * 60);
				_timeZones.Add("EDT", -4 * 60);
				_timeZones.Add("CST", -6 * 60);
				_timeZones.Add("CDT", -5 * 60);
				_timeZones.Add("MST", -7 * 60);
				_timeZones.Add("MDT", -6 * 60);
				_timeZones.Add("PST", -8 * 60);
				_timeZones.Add("PDT", -7 * 60);
				_timeZones.Add("Z",   0);
				_timeZones.Add("A",   -1 * 60);
				_timeZones.Add("B",   -2 * 60);
				_timeZones.Add("C",   -3 * 60);
				_timeZones.Add("D",   -4 * 60);
				_timeZones.Add("E",   -5 * 60);
				_timeZones.Add("F",   -6 * 60);
				_timeZones.Add("G",   -7 * 60);
				_timeZones.Add("H",   -8 * 60);
				_timeZones.Add("I",   -9 * 60);
				_timeZones.Add("K",   -10 * 60);
				_timeZones.Add("L",   -11 * 60);
				_timeZones.Add("M",   -12 * 60);
				_timeZones.Add("N",   1 * 60);
				_timeZones.Add("O",   2 * 60);
				_timeZones.Add("P",   3 * 60);
				_timeZones.Add("Q",   4 * 60);
				_timeZones.Add("R",   5 * 60);
				_timeZones.Add("S",   6 * 60);
				_timeZones.Add("T",   7 * 60);
				_timeZones.Add("U",   8 * 60);
				_timeZones.Add("V",   9 * 60);
				_timeZones.Add("W",   10 * 60);
				_timeZones.Add("X",   11 * 60);
				_timeZones.Add("Y",   12 * 60);
			}

			if (zone.IndexOfAny(new char[]{'+', '-'}) == 0) 
			{
				int sign = zone[ 0 ] == '-' ? -1 : 1;
				string timezone = zone.Substring(1).TrimEnd();
				int hours = Math.Min(23, int.Parse(timezone.Substring(0, 2), CultureInfo.InvariantCulture));
				int minutes = Math.Min(59, int.Parse(timezone.Substring(2, 2), CultureInfo.InvariantCulture));
				return sign * (hours + (minutes / 60.0));
			}

			string uzone = zone.ToUpper(CultureInfo.InvariantCulture).Trim();
			foreach (string key in _timeZones.Keys) 
				if (key.Equals(uzone)) 
					return _timeZones[ key ] / 60.0;
			
			return 0;
		}

	
	    private static Dictionary<string, int> _timeZones = null;
	    private static readonly Regex m_rfc2822 = 
	      new System.Text.RegularExpressions.Regex(
	        @"\s*(?:(?:Mon|Tue|Wed|Thu|Fri|Sat|Sun)\s*,\s*)?" + 
	        @"(\d{1,2})\s+(Jan|January|Feb|February|Mar|March|Apr|April|May|Jun|Jul|July|Aug|August|" + 
	        @"Sep|September|Oct|October|Nov|November|Dec|December)\s+" + 
	        @"(\d{2,})\s+(\d{1,2})\s*:\s*(\d{1,2})\s*(?::\s*(\d{1,2}))?" + 
	        @"\s+([+\-]\d{4}|UT|GMT|EST|EDT|CST|CDT|MST|MDT|PST|PDT|[A-IK-Z])", 
	        RegexOptions.Compiled);
        
	    private static readonly ArrayList m_MonthAbbrArray = new ArrayList(new string[] { "ZeroIndex", 
		"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" });

	    private static readonly ArrayList m_MonthsArray = new ArrayList(new string[] { "ZeroIndex", "January", 
		"February", "March", "April", "May", "Jun", "July", "August", "September", "October", "November", "December" });

	}
}
