namespace Torritix.SupportAssist.Client.Utilities.Contracts
{
    /// <summary>
    /// Starts processes from the service.
    /// </summary>
    public interface IServiceWindowLauncher
    {
        /// <summary>
        /// Starts the program hidden; returns its exit code when waiting for it, else 0.
        /// </summary>
        int StartProcess(string fileName, string arguments, bool waitForExit);
        void CheckAdminPrivilegesForCurrentUser();
    }
}
