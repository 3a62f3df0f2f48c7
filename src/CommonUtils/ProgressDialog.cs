using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace CommonUtils
{
    /// <summary>
    /// A small progress window for long jobs that run on the UI thread (Revit's API thread).
    /// RunDialog shows it modeless and returns at once, so the caller goes on with its work and
    /// sets the texts and values; each change repaints the window and lets it take a Cancel click,
    /// which CancelPending then reports. While it is shown the other open forms are disabled, as
    /// under a modal dialog, so nothing else starts in the middle of the job.
    /// </summary>
    public class ProgressDialog : IDisposable
    {
        /// <summary>
        /// Input is taken at most this often, so a tight loop that polls CancelPending stays fast.
        /// </summary>
        private const int PumpIntervalMs = 100;

        private readonly string caption;
        private readonly bool marquee;
        private readonly bool canCancel;
        private readonly int minimum;
        private readonly Stopwatch stopwatch = new Stopwatch();
        private readonly List<Form> disabledForms = new List<Form>();
        private Form window;
        private Label lbPrefix;
        private Label lbText;
        private Label lbTime;
        private ProgressBar progressBar;
        private Button btnCancel;
        private long lastPump = -PumpIntervalMs;
        private bool closing;
        private bool cancelPending;
        private string progressTextPrefix = string.Empty;
        private string progressText;
        private int progressMax;
        private int progressValue;

        /// <summary>
        /// The window is made only by RunDialog, so a dialog that is never run costs nothing.
        /// </summary>
        /// <param name="caption">The window title.</param>
        /// <param name="text">The first progress text.</param>
        /// <param name="minimum">The bar's lowest value.</param>
        /// <param name="step">Kept for callers; values are set through ProgressValue.</param>
        /// <param name="maximum">The bar's highest value, until ProgressMax changes it.</param>
        /// <param name="marquee">True for a running bar without a known end.</param>
        /// <param name="canCancel">True to offer a Cancel button.</param>
        public ProgressDialog(string caption, string text, int minimum, int step, int maximum, bool marquee, bool canCancel)
        {
            this.caption = caption ?? string.Empty;
            progressText = text ?? string.Empty;
            this.minimum = minimum;
            progressValue = minimum;
            progressMax = Math.Max(minimum, maximum);
            this.marquee = marquee;
            this.canCancel = canCancel;
        }

        /// <summary>
        /// Shows the time elapsed since RunDialog.
        /// </summary>
        public bool UseTimer { get; set; }

        /// <summary>
        /// True once the user pressed Cancel (or closed the window).
        /// </summary>
        public bool CancelPending
        {
            get
            {
                Pump(false);
                return cancelPending;
            }
        }

        /// <summary>
        /// The heading line above the progress text.
        /// </summary>
        public string ProgressTextPrefix
        {
            get => progressTextPrefix;
            set
            {
                progressTextPrefix = value ?? string.Empty;
                UpdateWindow();
            }
        }

        public string ProgressText
        {
            get => progressText;
            set
            {
                progressText = value ?? string.Empty;
                UpdateWindow();
            }
        }

        /// <summary>
        /// The bar's highest value; the current value is kept within it.
        /// </summary>
        public int ProgressMax
        {
            get => progressMax;
            set
            {
                progressMax = Math.Max(minimum, value);
                progressValue = Math.Min(progressValue, progressMax);
                UpdateWindow();
            }
        }

        public int ProgressValue
        {
            get => progressValue;
            set
            {
                progressValue = Math.Max(minimum, Math.Min(progressMax, value));
                UpdateWindow();
            }
        }

        /// <summary>
        /// Shows the window modeless and returns at once. Where no window can be shown (no
        /// interactive session or no display) it shows nothing and the job runs without it.
        /// </summary>
        public void RunDialog()
        {
            stopwatch.Restart();
            if (window != null || closing || !CanShowWindow())
            {
                return;
            }
            CreateWindow();
            // Like a modal dialog: the other windows take no input while the job runs.
            foreach (Form form in Application.OpenForms)
            {
                if (form != window && form.Enabled)
                {
                    disabledForms.Add(form);
                }
            }
            disabledForms.ForEach(t => t.Enabled = false);
            window.Show();
            UpdateWindow();
            Pump(true);
        }

        /// <summary>
        /// Closes the window and gives the other windows back their input; may be called more than
        /// once.
        /// </summary>
        public void CloseIt()
        {
            stopwatch.Stop();
            if (window == null)
            {
                return;
            }
            closing = true;
            foreach (var form in disabledForms)
            {
                if (!form.IsDisposed)
                {
                    form.Enabled = true;
                }
            }
            disabledForms.Clear();
            var closed = window;
            window = null;
            if (!closed.IsDisposed)
            {
                closed.Close();
                closed.Dispose();
            }
            closing = false;
        }

        public void Dispose()
        {
            CloseIt();
        }

        private static bool CanShowWindow()
        {
            // X11 (Mono on Linux) needs a display; Mono reports no user session there, so only
            // Windows is asked for one.
            var platform = Environment.OSVersion.Platform;
            if (platform == PlatformID.Unix || platform == PlatformID.MacOSX)
            {
                return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
            }
            return Environment.UserInteractive;
        }

        private void CreateWindow()
        {
            window = new Form
            {
                Name = "ProgressDialog",
                Text = caption,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                TopMost = true,
                ClientSize = new Size(420, 130),
            };
            lbPrefix = new Label { Name = "lbPrefix", Location = new Point(12, 10), Size = new Size(396, 18), AutoEllipsis = true };
            lbText = new Label { Name = "lbText", Location = new Point(12, 30), Size = new Size(396, 18), AutoEllipsis = true };
            progressBar = new ProgressBar
            {
                Name = "progressBar",
                Location = new Point(12, 54),
                Size = new Size(396, 20),
                Style = marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous,
            };
            lbTime = new Label { Name = "lbTime", Location = new Point(12, 96), Size = new Size(200, 18), Visible = UseTimer };
            btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(333, 92), Size = new Size(75, 25), Enabled = canCancel };
            btnCancel.Click += (sender, e) => RequestCancel();
            window.Controls.AddRange(new Control[] { lbPrefix, lbText, progressBar, lbTime, btnCancel });
            // Closing the window by hand is a Cancel; the window itself stays until CloseIt.
            window.FormClosing += (sender, e) =>
            {
                if (!closing && e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    if (canCancel)
                    {
                        RequestCancel();
                    }
                }
            };
        }

        private void RequestCancel()
        {
            cancelPending = true;
            if (btnCancel != null)
            {
                btnCancel.Enabled = false;
                btnCancel.Text = "Cancelling";
            }
        }

        private void UpdateWindow()
        {
            if (window == null || window.IsDisposed)
            {
                return;
            }
            lbPrefix.Text = progressTextPrefix;
            lbText.Text = progressText;
            if (!marquee)
            {
                progressBar.Minimum = minimum;
                progressBar.Maximum = progressMax;
                progressBar.Value = progressValue;
            }
            Pump(false);
        }

        /// <summary>
        /// Repaints the window and handles waiting input (a Cancel click); the other windows are
        /// disabled, so they take none.
        /// </summary>
        private void Pump(bool force)
        {
            if (window == null || window.IsDisposed)
            {
                return;
            }
            var now = stopwatch.ElapsedMilliseconds;
            if (!force && now - lastPump < PumpIntervalMs)
            {
                return;
            }
            lastPump = now;
            lbTime.Visible = UseTimer;
            if (UseTimer)
            {
                lbTime.Text = "Elapsed: " + stopwatch.Elapsed.ToString(@"hh\:mm\:ss");
            }
            window.Refresh();
            Application.DoEvents();
        }
    }
}
