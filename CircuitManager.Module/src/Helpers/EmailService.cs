/*
 * Opens a compose window in an external mail client by starting its executable from a fixed path
 * with "-compose" and one comma-separated list of key='value' pairs. The pairs are to, subject,
 * format=1, body and attachment. The method waits for the process to exit on a worker thread. It
 * returns a message when the process cannot be started, otherwise a text built from the exit code.
 */
namespace CircuitManager.Module.Helpers
{
    using System.Diagnostics;
    using System.Threading.Tasks;

    public static class EmailService
    {
        public static async Task<string> SendEmail(string to, string _subject, string _body, string[] _attachmentPath)
        {
            string result = "";
            string program = @"C:\Program Files\Mozilla Thunderbird\thunderbird.exe";
            // Apostrophes are backslash-escaped so they cannot end the quoted value early; a null
            // recipient or subject is concatenated as empty, giving to=''.
            string conversionTo = @"to='" + to?.Replace("'", @"\'") + @"'";
            string conversionSubject = @"subject='" + _subject?.Replace("'", @"\'") + @"'";
            string conversionFormat = @"format=1";
            string conversionBody = @"body='" + _body.Replace("'", @"\'") + @"'";
            // Several attachment paths are joined with commas inside a single attachment='...'
            // value.
            string conversionAttachmentPath = @"attachment='" + string.Join(',', _attachmentPath) + "'";
            string arguments = $@"{conversionTo},{conversionSubject},{conversionFormat},{conversionBody},{conversionAttachmentPath}";

            var startInfo = new ProcessStartInfo
            {
                FileName = program,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            startInfo.ArgumentList.Add("-compose");
            startInfo.ArgumentList.Add(arguments);

            using (Process process = Process.Start(startInfo))
            {
                // Process.Start returns null when no new process was started, so the method
                // returns early with the message below.
                if (process == null)
                {
                    result = "O processo não pode ser iniciado.";
                    return result;
                }
                await Task.Run(() =>
                {
                    process.WaitForExit();
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    result = "Saída do Processo:";
                    result = output;
                    result = "Erro do Processo:";
                    result = error;
                    int exitCode = process.ExitCode;
                    result = "Código de Saída: " + exitCode;
                });
            }

            return result;
        }
    }
}
