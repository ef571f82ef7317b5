/*
 * Exception for an offline network that carries no message and adds no members.
 */
using System;

namespace VALVITRA.AppContainer.Core.DomainModels.Exceptions
{
    public class NetworkOfflineException : Exception
    {
        public NetworkOfflineException()
        {
        }
    }
}
