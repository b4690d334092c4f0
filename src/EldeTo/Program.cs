/*
 * Main needs a URL and a destination, builds a small window whose grey frame holds a green fill
 * box, and gives both boxes to CustomProgressBar. When the form is first shown it starts a
 * FileDownload whose progress reports copy byte counts into the bar. On completion it closes the
 * form, which ends Application.Run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EldeTo
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                MessageBox.Show("usage: EldeTo URL DESTINATION");
                return;
            }

            var form = new Form { Text = "EldeTo", ClientSize = new Size(320, 40) };
            var progressOut = new PictureBox { BackColor = Color.DimGray, Bounds = new Rectangle(10, 10, 300, 20) };
            var progressIn = new PictureBox { BackColor = Color.LimeGreen, Size = new Size(0, 20) };
            progressOut.Controls.Add(progressIn);
            form.Controls.Add(progressOut);
            var progressBar = new CustomProgressBar();
            progressBar.SetPictureBox(progressOut, progressIn);

            form.Shown += (sender, e) =>
            {
                // Declared before the assignment so the progress lambda can read ContentLength and
                // BytesWritten; the reported fraction p is not used.
                FileDownload download = null;
                download = new FileDownload(args[0], args[1], progress: new Progress<double>(p =>
                {
                    progressBar.MaxValue = download.ContentLength;
                    progressBar.Value = download.BytesWritten;
                }));
                // BeginInvoke queues Close onto the form's own thread, whichever thread runs the
                // done action.
                download.ActionOnDone = () => form.BeginInvoke((Action)form.Close);
                download.Start();
            };
            Application.Run(form);
        }
    }
}
