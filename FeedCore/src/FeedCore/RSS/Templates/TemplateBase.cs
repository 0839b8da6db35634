/*
 * Base for templates that render HTML by filling placeholder tokens in a text file. A subclass
 * sets the file name, overrides Template (for example with the list LoadTemplate returns) and
 * fills m_Parameters. ToHtml then streams each literal chunk followed by the value for its token.
 * The template type picks whether the file is read from the RSS or the TTS templates folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates
{
    public abstract class TemplateBase
    {
        public enum TemplateTypes
        {
            RSS,
            TTS
        }

        protected string m_TemplateFileName;
        protected TemplateTypes m_TemplateType;
        /// <summary>
        /// Keys are the full token text as matched, delimiters included. Lookups are case-sensitive
        /// even though token matching ignores case.
        /// </summary>
        protected Dictionary<string, string> m_Parameters = new Dictionary<string, string>();

        protected TemplateBase(TemplateTypes type)
        {
            m_TemplateType = type;
        }

        public TemplateTypes TemplateType
        {
            get
            {
                return m_TemplateType;
            }
        }
                
        /// <summary>
        /// The base throws, and ApplyParameters reads this property, so every subclass used with
        /// ToHtml must override it.
        /// </summary>
        public virtual List<KeyValuePair<string,string>> Template
        {
            get
            {
                throw new System.NotSupportedException("Must override in a child class");
            }
        }

        public virtual void ToHtml(StreamWriter writer)
        {
            ApplyParameters(writer);
        }

        /// <summary>
        /// A missing file is logged and yields an empty list, so rendering writes nothing rather
        /// than failing.
        /// </summary>
        protected List<KeyValuePair<string, string>> LoadTemplate()
        {
            string path = Path.Combine(m_TemplateType == TemplateTypes.RSS ? Configuration.RssTemplatesPath : Configuration.TTSTemplatesPath, m_TemplateFileName);

            string content = null;
            if (File.Exists(path))
            {
                using (StreamReader sr = File.OpenText(path))
                {
                    content = sr.ReadToEnd();
                    sr.Close();
                }
                return ParseTemplate(content);
            }
            else
            {
                CoreHelper.WriteLogEntry("Template " + path + " does not exist!");
                return new List<KeyValuePair<string, string>>();
            }
        }

        /// <summary>
        /// Splits the text at each token into pairs of (literal text before the token, token). Text
        /// of the form "A", token, "B" gives ("A", token) then ("B", null). The trailing
        /// null-valued pair carries the text after the last token and is always added, even when no
        /// token matched.
        /// </summary>
        private static List<KeyValuePair<string, string>> ParseTemplate(string val)
        {

            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();

            Regex regex = new Regex(@"(?<Key>\x23[A-Z_]*\x23)", RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
            MatchCollection mc = regex.Matches(val);

            // End of the previous token, which is where the next literal chunk starts.
            int lastMatchPos = 0;
            foreach (Match m in mc)
            {
                KeyValuePair<string, string> pair = new KeyValuePair<string, string>
                    (val.Substring(lastMatchPos, m.Index - lastMatchPos), m.Value);
                lastMatchPos = m.Index + m.Length;
                result.Add(pair);
            }
            KeyValuePair<string, string> finalPair = new KeyValuePair<string, string>
                (val.Substring(lastMatchPos), null);
            result.Add(finalPair);

            return result;
        }

        /// <summary>
        /// Perform Parameter replacment
        /// </summary>
        protected void ApplyParameters(StreamWriter writer) 
        {
            if (Template == null)
            {
                writer.Write("Template file " + Path.Combine(Configuration.RssTemplatesPath, m_TemplateFileName) + " does not exist!");
                return;
            }

            // Tokens without an entry in m_Parameters are dropped from the output rather than
            // written literally.
            foreach (KeyValuePair<string, string> pair in Template)
            {
                if (!string.IsNullOrEmpty(pair.Key))
                {
                    writer.Write(pair.Key);
                }
                if (!string.IsNullOrEmpty(pair.Value) && m_Parameters.ContainsKey(pair.Value))
                {
                    writer.Write(m_Parameters[pair.Value]);
                }
            }
        }

        /// <summary>
        /// Write the key and content for a Found KVP
        /// </summary>
        protected void WriteTemplateFor(KeyValuePair<string,string> pair, StreamWriter sr)
        {
            // Produces the same per-pair output as ApplyParameters, but token content goes through
            // the virtual WriteContentFor, so a subclass can generate it instead of using
            // m_Parameters.
            if (!string.IsNullOrEmpty(pair.Key))
            {
                sr.Write(pair.Key);
            } 
            if (!string.IsNullOrEmpty(pair.Value))
            {
                WriteContentFor(pair.Value, sr);
            }
        }

        /// <summary>
        /// Write the content for a Key
        /// </summary>
        protected virtual void WriteContentFor(string key, StreamWriter sr)
        {
            // Default behaviour: write the stored parameter value, or nothing for an unknown key.
            if (!string.IsNullOrEmpty(key) && m_Parameters.ContainsKey(key))
            {
                sr.Write(m_Parameters[key]);
            }

        }
    }
}
