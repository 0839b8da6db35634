using symenia.Mobile.EvviDor.FeedCore;

using symenia.Mobile.EvviDor.FeedCore.RSS;

namespace symenia.Mobile.EvviDor.Objects.RSS
{
	/// <summary>
	/// Represents main html template that is used for the content display...
	/// </summary>
	public class FeedOldTemplate : TemplateBase
	{
		#region Properties and Fields

		static string	m_Template;

		/// <summary>
		/// Gets the template.
		/// </summary>
		/// <value>The template.</value>
		public override string Template
		{
			get
			{
				if (m_Template == null)
				{
					m_TemplateFileName = "FeedOld.htm";
					m_Template = LoadTemplate();
				}
				return m_Template;
			}
		}


		/// <summary>
		/// Gets / sets the feed age setting.
		/// </summary>
		/// <value>The days old.</value>
		public string DaysOld
		{
			get { return m_Parameters["#FEED_AGE#"]; }
			set { m_Parameters["#FEED_AGE#"] = value; }
		}

		#endregion
	}
}
