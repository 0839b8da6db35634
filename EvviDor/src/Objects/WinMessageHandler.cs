/*
 * The app's message window: the scheduler's podcast-update operation finds it by its text and
 * posts WM_CUSTOMMSG with the number of its task, which starts the update of that task's category.
 */
using Microsoft.WindowsCE.Forms;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;

namespace symenia.Mobile.EvviDor.Objects
{
    internal class WinMessageHandler : MessageWindow
    {
        public WinMessageHandler()
        {
            Text = OperationStartBeyondPodUpdate.BeyondPodHandlerWindowName;
        }

        protected override void WndProc(ref Message msg)
        {
            if (msg.Msg == OperationStartBeyondPodUpdate.WM_CUSTOMMSG)
                CommandManager.CmdProcessExternalMessage(msg.WParam.ToInt32(), null);
            base.WndProc(ref msg);
        }
    }
}
