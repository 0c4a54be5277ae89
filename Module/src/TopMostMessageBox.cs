using System.Windows.Forms;

namespace Module
{
    /// <summary>
    /// Message box owned by a TopMost form, so that it shows above the TopMost Setup window
    /// </summary>
    public static class TopMostMessageBox
    {
        public static DialogResult Show(string Text, string Caption, MessageBoxIcon Icon)
        {
            return Show(Text, Caption, MessageBoxButtons.OK, Icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string Text, string Caption, MessageBoxButtons Buttons, MessageBoxIcon Icon, MessageBoxDefaultButton DefaultButton)
        {
            using (Form frmTop = new Form() { TopMost = true })
            {
                return MessageBox.Show(frmTop, Text, Caption, Buttons, Icon, DefaultButton);
            }
        }
    }
}
