using System;
using System.IO;
using VALVITRA.AppContainer.Core.DomainModels.Common.Enums;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;

namespace VALVITRA.AppContainer.Infrastructure.Common
{
    /// <summary>
    /// Resolves a known folder through the runtime's special folders; the folders that have none
    /// lie under the user's profile.
    /// </summary>
    public class FolderUtilitiesRepository : IFolderUtilitiesRepository
    {
        private const string DefaultUserProfile = "Default";

        public string GetPath(KnownFolder knownFolder)
        {
            return GetPath(knownFolder, false);
        }

        /// <summary>
        /// The default user's folder is the same folder under the "Default" profile beside the current one.
        /// </summary>
        public string GetPath(KnownFolder knownFolder, bool defaultUser)
        {
            // Resolved even for default-user requests, because the default path is derived from
            // the current one.
            var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var path = GetCurrentUserPath(knownFolder, profile);
            if (!defaultUser)
            {
                return path;
            }

            // Example: a profile of C:\Users\me\ trims to C:\Users\me, whose parent gives
            // C:\Users\Default.
            var defaultProfile = Path.Combine(Path.GetDirectoryName(profile.TrimEnd(Path.DirectorySeparatorChar)), DefaultUserProfile);
            // Only paths under the current profile are rebased: C:\Users\me\Saved Games becomes
            // C:\Users\Default\Saved Games. A folder redirected elsewhere is returned unchanged.
            return path.StartsWith(profile, StringComparison.OrdinalIgnoreCase) ? defaultProfile + path.Substring(profile.Length) : path;
        }

        private static string GetCurrentUserPath(KnownFolder knownFolder, string profile)
        {
            switch (knownFolder)
            {
                case KnownFolder.Desktop: return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                case KnownFolder.Documents: return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                case KnownFolder.Favorites: return Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                case KnownFolder.LocalApplicationData: return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                case KnownFolder.Music: return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                case KnownFolder.Pictures: return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                case KnownFolder.Videos: return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                case KnownFolder.SavedGames: return Path.Combine(profile, "Saved Games");
                case KnownFolder.SavedSearches: return Path.Combine(profile, "Searches");
                // Any other member falls back to a profile subfolder named after the enum member
                // as ToString spells it.
                default: return Path.Combine(profile, knownFolder.ToString());
            }
        }
    }
}
