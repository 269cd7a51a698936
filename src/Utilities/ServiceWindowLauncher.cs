/*
 * Runs an external program without the shell and with no window, either returning at once or
 * blocking until it exits and returning its exit code; it also logs whether the current process
 * runs privileged.
 */
using System;
using System.Diagnostics;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Starts processes from the service, hidden and without the shell.
    /// </summary>
    public class ServiceWindowLauncher : IServiceWindowLauncher
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(ServiceWindowLauncher));

        public int StartProcess(string fileName, string arguments, bool waitForExit)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            using Process process = Process.Start(startInfo);
            if (!waitForExit)
            {
                // With no wait there is no exit code yet, so 0 comes back whatever the program
                // later returns; disposing the Process object here does not stop the program.
                return 0;
            }
            process.WaitForExit();
            _logger.Debug($"{fileName} exited with code {process.ExitCode}");
            return process.ExitCode;
        }

        public void CheckAdminPrivilegesForCurrentUser()
        {
            _logger.Info($"Process has administrator privileges: {Environment.IsPrivilegedProcess}");
        }
    }
}
