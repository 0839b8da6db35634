/*
 * Stand-in for OpenNETCF.Windows.Forms (the Smart Device Framework's forms): InputBoxEx, a small
 * modal prompt that checks the entered text with the caller's validator, and FolderBrowserDialog,
 * which hands on to the host's System.Windows.Forms.FolderBrowserDialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
    public class InputBoxEx : Form
    {
        public delegate bool InputValidator(string input);

        private readonly TextBox m_Input = new TextBox();
        private readonly InputValidator m_Validator;
        private readonly string m_InvalidMessage;
        private readonly string m_InvalidTitle;

        private InputBoxEx(string title, string prompt, string defaultValue, string description,
            InputValidator validator, string invalidMessage, string invalidTitle)
        {
            m_Validator = validator;
            m_InvalidMessage = invalidMessage;
            m_InvalidTitle = invalidTitle;

            Label promptLabel = new Label();
            promptLabel.Font = new Font("Segoe Condensed", 12F, FontStyle.Bold);
            promptLabel.Location = new Point(3, 3);
            promptLabel.Size = new Size(234, 22);
            promptLabel.Text = prompt;
            promptLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            m_Input.Location = new Point(8, 28);
            m_Input.Size = new Size(224, 22);
            m_Input.Text = defaultValue;
            m_Input.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            Label descriptionLabel = new Label();
            descriptionLabel.Font = new Font("Segoe Condensed", 8F, FontStyle.Italic);
            descriptionLabel.Location = new Point(8, 55);
            descriptionLabel.Size = new Size(224, 80);
            descriptionLabel.Text = description;
            descriptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            MainMenu menu = new MainMenu();
            MenuItem ok = new MenuItem("OK");
            ok.Click += delegate { Accept(); };
            MenuItem cancel = new MenuItem("Cancel");
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; };
            menu.MenuItems.Add(ok);
            menu.MenuItems.Add(cancel);

            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(240, 268);
            Controls.Add(descriptionLabel);
            Controls.Add(m_Input);
            Controls.Add(promptLabel);
            Menu = menu;
            Text = title;
            KeyPreview = true;
            KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Return)
                {
                    e.Handled = true;
                    Accept();
                }
            };
        }

        /// <summary>
        /// Closes with OK when the validator accepts the text; otherwise shows the message and stays.
        /// </summary>
        private void Accept()
        {
            if (m_Validator != null && !m_Validator(m_Input.Text.Trim()))
            {
                MessageBox.Show(m_InvalidMessage, m_InvalidTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                m_Input.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The entered (trimmed) text, or null when the prompt was cancelled.
        /// </summary>
        public static string ShowInputBox(string title, string prompt, string defaultValue, string description,
            InputValidator validator, string invalidMessage, string invalidTitle)
        {
            using (InputBoxEx box = new InputBoxEx(title, prompt, defaultValue, description, validator, invalidMessage, invalidTitle))
            {
                return box.ShowDialog() == DialogResult.OK ? box.m_Input.Text.Trim() : null;
            }
        }
    }

    public class FolderBrowserDialog : System.IDisposable
    {
        private readonly System.Windows.Forms.FolderBrowserDialog m_Dialog = new System.Windows.Forms.FolderBrowserDialog();

        public bool ShowNewFolderButton
        {
            get { return m_Dialog.ShowNewFolderButton; }
            set { m_Dialog.ShowNewFolderButton = value; }
        }

        public string SelectedPath
        {
            get { return m_Dialog.SelectedPath; }
        }

        public DialogResult ShowDialog()
        {
            return m_Dialog.ShowDialog();
        }

        public void Dispose()
        {
            m_Dialog.Dispose();
        }
    }
}
