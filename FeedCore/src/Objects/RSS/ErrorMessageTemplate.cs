/*
 * Fills the #MESSAGE# placeholder of the ErrorMessage.htm template with an error text.
 */
namespace symenia.Mobile.EvviDor.Objects.RSS
{
  public class ErrorMessageTemplate : TemplateBase
  {
    /// <summary>
    /// Shared by all instances, so the file is read only once. A null result from a missing file
    /// makes each later access try to load it again.
    /// </summary>
    static string m_Template;

    public override string Template
    {
      get
      {
        if (m_Template == null)
        {
          m_TemplateFileName = "ErrorMessage.htm";
          m_Template = LoadTemplate();
        }
        return m_Template;
      }
    }
    public string Message
    {
      get { return m_Parameters["#MESSAGE#"]; }
      set { m_Parameters["#MESSAGE#"] = value; }
    }
  }
}
