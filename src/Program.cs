/*
 * Unpacks a zip archive embedded as a manifest resource into a per-user folder under local
 * application data, then starts otclient.exe from that folder. On later runs, if both the marker
 * file and the executable exist, Main skips straight to launching. Otherwise a small fixed dialog
 * shows a progress bar while a background thread extracts the archive, writes the marker, launches
 * the client and closes the dialog. Any exception along that path is shown in a message box
 * instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

internal static class Program {
    /// <summary>
    /// Used as the folder name under ArcanumOnline and as the marker's contents, so a different
    /// value extracts into a fresh folder.
    /// </summary>
    private const string PayloadHash = "639deac032";

    [STAThread]
    private static void Main() {
        string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ArcanumOnline", PayloadHash);
        string marker = Path.Combine(root, ".installed");
        string exe = Path.Combine(root, "otclient.exe");
        // The marker is written only after extraction finishes, so an interrupted run leaves no
        // marker and the next start extracts everything again.
        if (File.Exists(marker) && File.Exists(exe)) {
            Launch(exe, root);
            return;
        }

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Form form = new Form();
        form.Text = "Arcanum Online";
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.MaximizeBox = false;
        form.MinimizeBox = false;
        form.StartPosition = FormStartPosition.CenterScreen;
        form.ClientSize = new System.Drawing.Size(380, 92);
        try { form.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch {}
        Label label = new Label();
        label.Text = "Przygotowywanie klienta Arcanum Online...";
        label.SetBounds(15, 15, 350, 20);
        ProgressBar bar = new ProgressBar();
        bar.SetBounds(15, 45, 350, 22);
        bar.Minimum = 0;
        bar.Maximum = 1000;
        form.Controls.Add(label);
        form.Controls.Add(bar);
        Thread worker = new Thread(delegate() {
            try {
                Extract(root, delegate(double fraction) {
                    try {
                        // Progress arrives on the worker thread, so the bar update is marshalled
                        // to the UI thread. With Maximum 1000, a fraction of 0.5 sets the bar to
                        // 500. Failures, such as after the form has closed, are ignored.
                        form.BeginInvoke((Action)delegate() { bar.Value = (int)(fraction * bar.Maximum); });
                    } catch {}
                });
                File.WriteAllText(marker, PayloadHash);
                Launch(exe, root);
                try { form.BeginInvoke((Action)delegate() { form.Close(); }); } catch {}
            } catch (Exception ex) {
                try { form.BeginInvoke((Action)delegate() { MessageBox.Show(form, "Nie udalo sie przygotowac klienta:\r\n" + ex.Message, "Arcanum Online", MessageBoxButtons.OK, MessageBoxIcon.Error); form.Close(); }); } catch {}
            }
        });
        worker.IsBackground = true;
        // Starting the worker on Shown ensures the window handle exists before any BeginInvoke
        // call.
        form.Shown += delegate(object sender, EventArgs e) { worker.Start(); };
        Application.Run(form);
    }

    private static void Extract(string root, Action<double> progress) {
        // Clears leftovers from an earlier partial extraction so no stale files remain.
        if (Directory.Exists(root)) Directory.Delete(root, true);
        Directory.CreateDirectory(root);
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
        using (ZipArchive zip = new ZipArchive(s, ZipArchiveMode.Read)) {
            int total = zip.Entries.Count;
            int done = 0;
            foreach (ZipArchiveEntry entry in zip.Entries) {
                string path = Path.Combine(root, entry.FullName.Replace('/', Path.DirectorySeparatorChar));
                // Entries with an empty Name are directory entries.
                if (entry.Name.Length == 0) {
                    Directory.CreateDirectory(path);
                } else {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
                done++;
                // Reports after every 64 entries and after the last one. With 130 entries it fires
                // at 64, 128 and 130. An empty archive never reports.
                if ((done & 63) == 0 || done == total) progress((double)done / total);
            }
        }
    }

    private static void Launch(string exe, string workdir) {
        ProcessStartInfo info = new ProcessStartInfo(exe);
        info.WorkingDirectory = workdir;
        info.UseShellExecute = true;
        Process.Start(info);
    }
}
