using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace SettingsDialogs
{
    internal class ConfirmDialog : Form
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConfirmDialog(string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HostControl(Control control)
        {
            ClientSize = control.Size;
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnWorkFinished(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
