/*
 * Builds HTML from a template by plain text substitution. A subclass supplies Template, normally
 * by reading a file from the templates folder through LoadTemplate, and fills m_Parameters. ToHtml
 * then replaces each placeholder key with its value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using symenia.Mobile.EvviDor.Objects;

namespace symenia.Mobile.EvviDor.Objects.RSS
{
  public class TemplateBase
  {
    protected string m_TemplateFileName; //should be initialized in child classes...
    /// <summary>
    /// Maps each placeholder token to its replacement text. Keys are matched literally wherever
    /// they appear in the template.
    /// </summary>
    protected Dictionary<string,string> m_Parameters = new Dictionary<string,string>();
    
    public TemplateBase()
    {
    }

    public virtual string Template
    { 
      get
      {
        // The base class has no template of its own, so calling ToHtml on it throws.
        throw new NotSupportedException("Must override in a child class");
      }
    }

    public virtual StringBuilder ToHtml()
    {
      return ApplyParameters();
    }

    protected string LoadTemplate()
    {
      string template = Path.Combine(Configuration.RssTemplatesPath, m_TemplateFileName);
      string templateContents = null;
      // Returns null when the file is missing. ApplyParameters turns that null into a message
      // naming the expected path.
      if (File.Exists(template))
      {
        using (StreamReader sr = File.OpenText(template))
        {
          templateContents = sr.ReadToEnd();
          sr.Close();
        }
      }
      return templateContents;
    }

    protected StringBuilder ApplyParameters()
    {
      if (Template == null)
        return new StringBuilder("Template file " + Path.Combine(Configuration.RssTemplatesPath,m_TemplateFileName) + " does not exist!");

      StringBuilder sb = new StringBuilder(Template);

      // Each replacement runs on text already changed by earlier ones. A value that contains
      // another key can therefore be replaced again by a later pass.
      foreach (KeyValuePair<string, string> param in m_Parameters)
      {
        sb = sb.Replace(param.Key, param.Value);
      }

      return sb;

    }
  }
}
