/*
 * Carries the new logged-in state and whether the change was forced, both set once in the
 * constructor, with the forced flag defaulting to false.
 */
using System;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities
{
    public class LogInStatusChangedEventArgs : EventArgs
    {
        public bool IsLoggedIn { get; }
        public bool WasForceLoggedOut { get; }

        public LogInStatusChangedEventArgs(bool isLoggedIn, bool wasForceLoggedOut = false)
        {
            IsLoggedIn = isLoggedIn;
            WasForceLoggedOut = wasForceLoggedOut;
        }
    }
}
