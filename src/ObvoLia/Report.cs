using System.Collections.Generic;
using System.Windows.Forms;

namespace ObvoLia
{
    /// <summary>
    /// Lists what keeps a run from going on, for example the co-workers who own elements; the
    /// first line is the heading given by the caller. Shown modeless, closed by the user.
    /// </summary>
    public class Report : Form
    {
        internal readonly ListBox lbReport = new ListBox { Name = "lbReport", Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
        private readonly Button btnClose = new Button { Name = "btnClose", Text = "Close", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };

        public Report(IEnumerable<string> lines)
        {
            Text = "Code Tracker Report";
            Width = 520;
            Height = 360;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;

            System.Windows.Forms.Panel buttons = new System.Windows.Forms.Panel { Dock = DockStyle.Bottom, Height = 32 };
            buttons.Controls.Add(btnClose);
            Controls.Add(lbReport);
            Controls.Add(buttons);
            CancelButton = btnClose;

            if (lines != null)
            {
                foreach (var line in lines)
                {
                    lbReport.Items.Add(line ?? string.Empty);
                }
            }
            btnClose.Click += (sender, e) => Close();
        }
    }
}
