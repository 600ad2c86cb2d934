/*
 * Stops the process whose command line contains /system/usr/bin/fp, if one is running.
 * KillFingerprint finds its PID with GetFingerprintPID, which runs ps ax and parses the listing.
 * It then sends a kill command as text to local TCP port 9100, waits five seconds and lists the
 * processes again. A ps run that fails or exits nonzero throws after logging, which aborts
 * KillFingerprint. Connection errors on port 9100 are not caught here either, so both kinds of
 * error reach the caller.
 */
using System.Diagnostics;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JalteTo.Logs;

namespace JalteTo.Intermec.Gui.Adapters
{
    static class AdaptersCommon
    {
        #region Methods

        /// <summary>
        /// Gets the fingerprint PID.
        /// </summary>
        private static int GetFingerprintPID(out bool fpIsRunning)
        {
            Logger.Trace("Grabbing running processes...");

            // Returned unchanged when no fp row is found, so the result is -1 whenever fpIsRunning
            // is false for that reason.
            var pid = -1;
            Process process;
            string output;

            try
            {
                using (process = Process.Start(new ProcessStartInfo
                {
                    FileName = "/bin/ps",
                    Arguments = "ax",
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }))
                {
                    // Reads the output before waiting for exit, so a listing longer than the pipe
                    // buffer cannot block ps; a nonzero exit code is still caught before parsing.
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode != 0)
                        throw new InvalidOperationException($"\"ps ax\" failed with code {process.ExitCode}");
                }
            }
            catch (Exception ex)
            {
                // Logs the exception type and message, then rethrows with the original stack
                // trace, so the caller sees the same exception.
                Logger.Error("Grabbing running processes failed: \r\n" + ex.GetType().Name + ": " + ex.Message);
                throw;
            }
            

            Logger.Trace("\r\n{0}", output);

            // Takes the first line of the listing that contains the fp path anywhere in it; any
            // later matching lines are ignored.
            var fpRow = output.Split('\n').FirstOrDefault(x => x.Contains("/system/usr/bin/fp"));
            if (fpRow == null)
            {
                fpIsRunning = false;
                return pid;
            }

            
            // Splitting on spaces with empty entries removed drops the padding ps puts before the
            // PID, so columns[0] is the PID column; for example "  312 ?  S  0:01
            // /system/usr/bin/fp" gives "312".
            var columns = fpRow.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // If the first column does not parse as an integer, TryParse sets pid to 0, and the
            // method returns 0 with fpIsRunning false.
            fpIsRunning = Int32.TryParse(columns[0], out pid);
            return pid;
        }


        /// <summary>
        /// Sends the data into fingerprint process.
        /// </summary>
        private static void SendKillYourselfToFingerprint(int pid)
        {
            // For pid 312 the bytes sent are RUN "kill -15 312" followed by CR LF; signal 15 is
            // SIGTERM.
            var command = $"RUN \"kill -15 {pid}\"\r\n";
            var commandBytes = Encoding.ASCII.GetBytes(command);
                 
            using (var tcpClient = new TcpClient("localhost", 9100))
            using (var networkStream = tcpClient.GetStream())
            {
                Logger.Trace("Connected to Fingerprint via net1 (localhost:9100)");

                networkStream.Write(commandBytes, 0, commandBytes.Length);
                networkStream.Flush();

                Logger.Trace("Kill command sent");
            }
        }

        /// <summary>
        /// Kills the fingerprint. APC #1158
        /// </summary>
        public static void KillFingerprint()
        {
            using (Logger.InScope("KillFingerprint"))
            {
                bool fpRuns;
                var fpPID = GetFingerprintPID(out fpRuns);

                if (!fpRuns)
                {
                    Logger.Info("Fingerprint process was not found, nothing to kill");
                    return;
                }

                Logger.Info($"Fingerprint process is running. Its pid is {fpPID}");

                SendKillYourselfToFingerprint(fpPID);

                // Waits a fixed five seconds, then checks once more; if fp is still found, the
                // method ends without logging or retrying.
                Thread.Sleep(5000);
                GetFingerprintPID(out fpRuns);

                if (!fpRuns)
                    Logger.Info("Fingerprint process has been killed!!!");
            }
        }
        #endregion
    }
}
