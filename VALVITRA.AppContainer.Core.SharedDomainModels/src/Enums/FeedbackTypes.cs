/*
 * Values start at 1 and are set explicitly, so the default value 0 matches no member.
 */
namespace VALVITRA.AppContainer.Core.SharedDomainModels.Enums
{
    public enum FeedbackTypes
    {
        ReportAProblem = 1,

        SuggestImprovement = 2,

        GiveAComepliment = 3,

        AskAQuestion = 4,
    }
}
