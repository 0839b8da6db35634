using System;
using System.Drawing;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.Objects;
using static symenia.Mobile.EvviDor.Objects.Helpers;
using symenia.Mobile.EvviDor.UiCore.GDI;

namespace symenia.Mobile.EvviDor.Controls
{
  /// <summary>
  /// The in-app browser for public links (those the feed content opens). Back goes back in the
  /// browser's history, and from its first page to the feed content the link came from.
  /// </summary>
  internal class WebBrowserView : WebBrowser, IView
  {
    #region Private Vars
    private string m_Title = "Web";
    #endregion

    #region Events
    public event EventHandler BackClick;
    #endregion

    #region Public Propeties
    public string Title
    {
      get { return m_Title; }
    }
    public MainMenu ViewMenu
    {
      get { return MenuManager.GetMenu(ViewNames.WebBrowser); }
    }
    #endregion

    #region IView Methods
    public void OnBeforeActivate()
    {
    }
    public Bitmap CreateScreenShot()
    {
      return Gdi.CreateControlSnapshot(this);
    }
    public void OnAfterDeactivate()
    {
    }
    public void OnAfterActivate()
    {
      Focus();
    }
    #endregion

    #region Public Methods
    public void SetExternalURL(Uri aUri, string title)
    {
      if (InvokeRequired)
      {
        Invoke(new SetExternalUrlDelegate(SetExternalURL), new object[] { aUri, title });
        return;
      }
      m_Title = string.IsNullOrEmpty(title) ? aUri.Host : title;
      ViewManager.TrySetTitle(m_Title);
      Url = aUri;
      Focus();
    }
    public void NavigateBack()
    {
      if (CanGoBack)
      {
        GoBack();
      }
      else
      {
        CommandManager.CmdGoToView(ViewNames.FeedContent);
      }
    }
    public void BrowserStop()
    {
      Stop();
    }
    #endregion

    #region Overrides
    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      if (e.KeyChar == 27)
      {
        // Escape - capture it and do not pass forward, handle it internally!
        e.Handled = true;
        if (BackClick != null)
        {
          BackClick(this, null);
        }
      }
    }
    #endregion

    #region IView Members
    bool IView.Visible
    {
      get { return Visible; }
      set { Visible = value; }
    }
    bool IView.Focus()
    {
      return Focus();
    }
    #endregion

    #region Private delegates
    delegate void SetExternalUrlDelegate(Uri i_uri, string title);
    #endregion
  }
}
