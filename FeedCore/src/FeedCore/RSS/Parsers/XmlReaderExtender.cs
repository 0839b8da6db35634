/*
 * Declares a callback type that receives an XmlReader to handle an element.
 */
using System.Xml;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Parsers
{
    public delegate void ElementHandler(XmlReader aReader);
}
