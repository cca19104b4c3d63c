/*
 * Starts a bundled Python script from the launcher's own folder and waits for it, passing each
 * command-line argument on as an absolute, re-quoted path. Main finds the runtime and the script,
 * then builds one quoted argument string. It starts the interpreter with standard error captured
 * into a buffer. A message box appears if the files are missing, if the start throws, or if the
 * script exits with a failing code after writing to standard error, and Pick chooses English or
 * German text for each message.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PdfDecrypt
{
    /// <summary>
    /// Small launcher for the portable runtime.
    ///
    /// It reports failures that happen while starting Python (missing runtime,
    /// broken installation, process start errors).
    /// </summary>
    internal static class Program
    {
        private const string Title = "PDF-Decrypt";

        /// <summary>
        /// This is true for any German UI culture, such as de-DE or de-AT, because only the
        /// two-letter language code is compared.
        /// </summary>
        private static bool De
        {
            get
            {
                return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
                    .Equals("de", StringComparison.OrdinalIgnoreCase);
            }
        }

        private static string Pick(string en, string de)
        {
            return De ? de : en;
        }

        [STAThread]
        private static void Main(string[] argv)
        {
            Application.EnableVisualStyles();

            string appDir = AppDir();
            string pythonW = Path.Combine(appDir, "runtime", "pythonw.exe");
            string pythonC = Path.Combine(appDir, "runtime", "python.exe");
            string uiPath = Path.Combine(appDir, "app", "ui.py");
            // The windowless pythonw.exe is preferred, and python.exe is used only when it is
            // absent.
            string python = File.Exists(pythonW) ? pythonW : pythonC;

            if (!File.Exists(python) || !File.Exists(uiPath))
            {
                MessageBox.Show(
                    string.Format(Pick(
                        "The bundled Python runtime was not found.\nExpected: {0}\n\nPlease run build.bat first, or re-install the app using Install.exe.",
                        "Die mitgelieferte Python-Umgebung wurde nicht gefunden.\nErwartet: {0}\n\nBitte zuerst build.bat ausführen oder die App mit Install.exe neu installieren."),
                        python),
                    Title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            StringBuilder diagnostics = new StringBuilder();
            StringBuilder arguments = new StringBuilder();
            arguments.Append('"').Append(uiPath).Append('"');

            foreach (string raw in argv)
            {
                if (string.IsNullOrEmpty(raw)) continue;
                string path;
                // Relative paths are resolved here against the launcher's current directory,
                // because the child starts in appDir and would resolve them differently; a path
                // that GetFullPath rejects is passed on unchanged.
                try { path = Path.GetFullPath(raw); }
                catch { path = raw; }
                // Backslashes before a quote are doubled and the quote is escaped, so under
                // Windows argument parsing a"b becomes a\"b and x\"y becomes x\\\"y.
                path = Regex.Replace(path, @"(\\*)""", @"$1$1\""");
                // Trailing backslashes are doubled so that the closing quote added below is not
                // escaped: C:\dir\ becomes C:\dir\\.
                path = Regex.Replace(path, @"(\\+)$", "$1$1");
                arguments.Append(" \"").Append(path).Append('"');
            }

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = python;
            info.Arguments = arguments.ToString();
            // Shell execution must be off for standard error redirection and custom environment
            // variables to take effect.
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.WorkingDirectory = appDir;
            info.RedirectStandardError = true;
            info.StandardErrorEncoding = Encoding.UTF8;
            info.EnvironmentVariables["PYTHONUTF8"] = "1";
            info.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8";

            try
            {
                Process proc = Process.Start(info);
                if (proc != null)
                {
                    proc.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e)
                    {
                        // The length check runs before appending, so the buffer can pass 8000
                        // characters by one line.
                        if (e.Data != null && diagnostics.Length < 8000)
                            diagnostics.AppendLine(e.Data);
                    };
                    // Standard error is read asynchronously before waiting, so the child never
                    // blocks on a full pipe.
                    proc.BeginErrorReadLine();
                    proc.WaitForExit();
                    // Exit codes 0 and 2 show no dialog, and neither does a failure with empty
                    // standard error.
                    if (proc.ExitCode != 0 && proc.ExitCode != 2 && diagnostics.Length > 0)
                    {
                        MessageBox.Show(
                            string.Format(Pick("PDF-Decrypt could not start.\n\n{0}",
                                                "PDF-Decrypt konnte nicht gestartet werden.\n\n{0}"),
                                          Tail(diagnostics.ToString(), 1200)),
                            Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    string.Format(Pick("Could not start PDF-Decrypt.\n\n{0}",
                                        "PDF-Decrypt konnte nicht gestartet werden.\n\n{0}"),
                                  ex.Message),
                    Title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private static string Tail(string text, int chars)
        {
            text = text.Trim();
            // The text is trimmed and then cut to its last chars characters: a 1500-character text
            // with chars 1200 becomes an ellipsis plus its final 1200 characters.
            return text.Length > chars ? "…" + text.Substring(text.Length - chars) : text;
        }

        private static string AppDir()
        {
            // This is the folder that holds the launcher assembly, and the runtime and app
            // subfolders are resolved against it.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
