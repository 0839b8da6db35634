using System.Windows.Forms;

namespace symenia.Mobile.EvviDor.UiCore
{
    /// <summary>
    /// Message boxes that can be shown from any thread: from a worker thread the box is shown on
    /// the thread of the program's first form, which waits for the answer.
    /// </summary>
    public static class MessageBoxEx
    {
        #region Delegates

        private delegate DialogResult ShowDelegate(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);

        #endregion

        #region Methods

        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;

            if (owner != null && owner.InvokeRequired && !owner.IsDisposed)
            {
                return (DialogResult)owner.Invoke(new ShowDelegate(Show), text, caption, buttons, icon, defaultButton);
            }

            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }

        #endregion
    }
}
