/*
 * Numbers the follow-up choices for feedback, starting at one rather than zero.
 */
namespace VALVITRA.AppContainer.Core.DomainModels.Common.Enums
{
    public enum FollowUpTypes
    {
        Email = 1,
        Call = 2,
        DontFollowUp = 3
    }
}
