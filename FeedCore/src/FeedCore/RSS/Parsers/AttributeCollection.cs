using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Parsers
{
	/// <summary>
	/// Attributes of an XML element by local name.
	/// </summary>
	public class AttributeCollection : Dictionary<string, string>
	{
	}
}
