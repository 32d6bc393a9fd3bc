// Stand-in for the AutoMate host: its login dialog, a plain Windows Forms dialog with user name,
// password, OK and Cancel.
using System;
using System.Windows.Forms;

namespace AutoMate.Plugins.Advanced.Runtime.Dialogs
{
    public class AuthenticateBox : Form
    {
        private readonly TextBox _username = new TextBox { Left = 100, Top = 12, Width = 180 };
        private readonly TextBox _password = new TextBox { Left = 100, Top = 42, Width = 180, UseSystemPasswordChar = true };
        private bool _isTaskAborting;

        public AuthenticateBox(bool topMost)
        {
            TopMost = topMost;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(295, 110);
            var ok = new Button { Text = "OK", Left = 124, Top = 75, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Left = 205, Top = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "User name:", Left = 10, Top = 15 }, _username,
                new Label { Text = "Password:", Left = 10, Top = 45 }, _password, ok, cancel
            });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string EnteredUsername => _username.Text;
        public string EnteredPassword => _password.Text;
        public bool IsOKClicked => DialogResult == DialogResult.OK;

        /// <summary>
        /// Set when the task is aborted: closes the dialog as cancelled, from any thread.
        /// </summary>
        public bool IsTaskAborting
        {
            get { return _isTaskAborting; }
            set
            {
                _isTaskAborting = value;
                if (value && IsHandleCreated)
                    BeginInvoke((Action)(() => DialogResult = DialogResult.Cancel));
            }
        }

        public void setCaption(string caption)
        {
            Text = caption;
        }

        public void CleanUp()
        {
            Dispose();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (IsTaskAborting)
                DialogResult = DialogResult.Cancel;
        }
    }
}
