/*
 * Names five notification kinds, numbered from zero in listed order.
 */
namespace VALVITRA.AppContainer.Core.DomainModels.Common.Enums
{
    public enum NotificationTypes
    {
        Success,
        Error,
        Warning,
        Information,
        Question
    }
}
