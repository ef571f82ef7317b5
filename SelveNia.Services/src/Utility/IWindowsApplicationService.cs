namespace SelveNia.Services.Utility
{
    /// <summary>
    /// Encapsulates operations on the target System Operative.
    /// </summary>
    public interface IWindowsApplicationService
    {
        void ShutDownApplication();
        /// <summary>
        /// The url is passed as given.
        /// </summary>
        void OpenBrowserLink(string url);
    }
}
