/*
 * Names the standard folders a path lookup can resolve, along with the flag bits that can be
 * combined for such a lookup.
 */
using System;

namespace VALVITRA.AppContainer.Core.DomainModels.Common.Enums
{
    public enum KnownFolder
    {
        Contacts,
        Desktop,
        Documents,
        Downloads,
        Favorites,
        Links,
        LocalApplicationData,
        Music,
        Pictures,
        SavedGames,
        SavedSearches,
        Videos
    }

    /// <summary>
    /// Flags lets these values be OR-ed together, and AliasOnly sets the top bit, which does not
    /// fit in an int, so the enum is backed by uint.
    /// </summary>
    [Flags]
    public enum KnownFolderFlags : uint
    {
        SimpleIDList = 0x00000100,
        NotParentRelative = 0x00000200,
        DefaultPath = 0x00000400,
        Init = 0x00000800,
        NoAlias = 0x00001000,
        DontUnexpand = 0x00002000,
        DontVerify = 0x00004000,
        Create = 0x00008000,
        NoAppcontainerRedirection = 0x00010000,
        AliasOnly = 0x80000000
    }
}
