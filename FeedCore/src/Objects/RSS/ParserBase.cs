using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace symenia.Mobile.EvviDor.Objects.RSS
{
	public class ParserBase
	{
		/// <summary>
		/// Primary parsing method that reads the next node from the XmlReader
		/// and dispatches it to the appropriate handler
		/// </summary>
		/// <param name="aReader"></param>
		public void Handle (XmlReader aReader)
		{
			int depth = aReader.Depth;
			do 
			{
				if (aReader.NodeType == XmlNodeType.EndElement && depth == aReader.Depth)
					return;
				if ((aReader.NodeType == XmlNodeType.Element) && m_handlers.ContainsKey(aReader.LocalName))
				{
					ElementHandler handler = m_handlers[aReader.LocalName];

					if (handler != null)
						handler(aReader);
				}

			} 
			while (aReader.Read());

		}


		/// <summary>
		/// Stores a specific element handler for a given element name.
		/// </summary>
		protected Dictionary<string, ElementHandler> m_handlers = new Dictionary<string, ElementHandler>();


		/// <summary>
		/// Utility method to read all of the attributes at the
		/// current XmlReader position into an AttributeCollection
		/// </summary>
		/// <param name="aReader"></param>
		/// <returns></returns>
		protected static AttributeCollection ReadAttributes(XmlReader aReader)
		{
			AttributeCollection attributes = new AttributeCollection();

			while (aReader.MoveToNextAttribute())
				attributes[aReader.LocalName] = aReader.Value;

			return attributes;
		}


		/// <summary>
		/// Reads the string value of the current element
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		protected static string ReadElementString(XmlReader reader)
		{
			// dispatch element string parsing...
			if (reader.IsEmptyElement) return string.Empty;

			string value = reader.ReadString();

			// reading all child elements (e.g. </channel></rss>)
			while(reader.NodeType != XmlNodeType.EndElement)
			{
				reader.Skip();
				value += reader.ReadString();
			}

			return value;
		}



		/// <summary>
		/// Reads integer from the xml node.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns>Value read or NULL</returns>
		protected static int? ReadInt(XmlReader reader)
		{
			string value = ReadElementString(reader);
			return ReadInt(value);
		}

		/// <summary>
		/// Reads integer from the string
		/// </summary>
		/// <param name="aNum"></param>
		/// <returns></returns>
		protected static int? ReadInt(string aNum)
		{
			if (string.IsNullOrEmpty(aNum)) return null;

			try
			{
				return int.Parse(aNum);
			}
			catch
			{
				return null;
			}
		}


		/// <summary>
		/// Reads a DateTime initialized from a pre-determined set of valid, expected formats
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		protected static DateTime? ReadDateTime (XmlReader reader)
		{
			string value = ReadElementString(reader);
			string[] acceptedStamps = {"ddd, dd MMM yyyy HH:mm:ss", "ddd, d MMM yyyy HH:mm:ss", "ddd, dd MMM yyyy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss zzz"};

			// Sat, 30 Apr 2005 16:46:00 GMT: a zone name is cut off; a numeric offset (+0200) is parsed
			// and the time given in GMT.

			try
			{
				IFormatProvider provider = new CultureInfo("en-US", true);				
				string paramDate = (char.IsLetter(value, value.Length-1) ? value.Substring(0, value.Length-4 ) : value).Trim();
				DateTime pubDate = DateTime.ParseExact(paramDate, acceptedStamps, provider, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AdjustToUniversal);
				return pubDate;

			}
			catch
			{
				return null;
			}
		}		
	}
}
