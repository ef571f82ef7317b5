/*
 * Upload states: not begun, running, or ended as uploaded, failed or canceled.
 */
namespace VALVITRA.AppContainer.Core.DomainModels.Common.Enums
{
    public enum UploadStatuses
    {
        NotStarted,
        InProgress,
        Uploaded,
        Failed,
        Canceled
    }
}
