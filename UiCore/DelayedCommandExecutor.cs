using System.Windows.Forms;

namespace symenia.Mobile.EvviDor.UiCore
{
    /// <summary>
    /// Runs a command once, on the UI thread, after a delay.
    /// </summary>
    public static class DelayedCommandExecutor
    {
        #region Delegates

        public delegate void Command();

        private delegate void StartDelegate(int delay, Command command);

        #endregion

        #region Methods

        /// <summary>
        /// Runs command once, delay milliseconds from now, on the UI thread. Called from another
        /// thread, the wait starts on the thread of the program's first form.
        /// </summary>
        public static void ExecuteCommand(int delay, Command command)
        {
            Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;

            if (owner != null && owner.InvokeRequired)
            {
                owner.BeginInvoke(new StartDelegate(Start), delay, command);
            }
            else
            {
                Start(delay, command);
            }
        }

        private static void Start(int delay, Command command)
        {
            Timer timer = new Timer();

            timer.Interval = System.Math.Max(1, delay);
            timer.Tick += delegate
                          {
                              timer.Enabled = false;
                              timer.Dispose();
                              command();
                          };
            timer.Enabled = true;
        }

        #endregion
    }
}
