/*
 * Runs command text in a cmd.exe child process with input, output and error redirected. RunCMD
 * makes the shell exit after the command and returns everything the shell wrote to standard
 * output. RunCMDUnexit writes two lines and returns at once, leaving the shell open.
 */
using System.Diagnostics;
using System.Windows;

namespace SollaDex.Helper
{
    public class CMDHelper
    {
        public static string RunCMD(string strInput, bool isExist = true)
        {
            string result = "";
            Process process = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };

            process.Start();
            // Appending "&exit" ends cmd after the command. That lets ReadToEnd below reach the
            // end of the stream; without it the read would wait on the still-open shell.
            process.StandardInput.WriteLine(strInput + "&exit");
            process.StandardInput.AutoFlush = true;

            // Standard error is redirected and drained in the background and its text discarded,
            // so a command that writes a lot to stderr cannot fill that pipe and stall here.
            process.BeginErrorReadLine();
            result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
            return result;
        }
        public static void RunCMDUnexit(string strInput1,string strInput2)
        {
            Process process = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            process.Start();
            // Both lines go to the same shell, so the second runs after the first and sees its
            // effects, such as a changed directory; nothing here waits for the process or reads
            // its output.
            process.StandardInput.WriteLine(strInput1);
            process.StandardInput.WriteLine(strInput2);
            process.StandardInput.AutoFlush = true;
        }
    }
}
