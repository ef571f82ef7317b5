/*
 * Exception for an unauthenticated user, whose only constructor requires a message.
 */
using System;

namespace VALVITRA.AppContainer.Core.DomainModels.Exceptions
{
    public class UserNotAuthenticatedException: Exception
    {
        public UserNotAuthenticatedException(string message) : base(message)
        {
        }
    }
}
