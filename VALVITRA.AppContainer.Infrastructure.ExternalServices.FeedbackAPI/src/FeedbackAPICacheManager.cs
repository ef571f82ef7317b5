/*
 * Caches the product, follow-up type and feedback type lists in static fields for the life of the
 * process. Each list is fetched from FeedbackAPIService on its first request, and later calls get
 * the same list object back. Submitting feedback and reading acceptable file extensions are passed
 * straight through without caching. All callers share each cached list, so any change one caller
 * makes to it is seen by later callers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback;

namespace VALVITRA.AppContainer.Infrastructure.ExternalServices.FeedbackAPI
{
    internal static class FeedbackAPICacheManager
    {
        /// <summary>
        /// Null until a fetch returns a list, and never cleared afterwards.
        /// </summary>
        private static List<Product> _products;
        private static List<FollowUpType> _followUpTypes;
        private static List<FeedbackType> _feedbackTypes;

        #region Products

        internal static async Task<List<Product>> GetOrFetchProducts()
        {
            // If the service call throws, the field stays null and the next call fetches again. A
            // null Data returned by the API also leaves it null, so that case is fetched again
            // too.
            if (_products == null)
            {
                _products = await FeedbackAPIService.GetProducts();
            }

            return _products;
        }

        #endregion

        #region FollowUpType

        internal static async Task<List<FollowUpType>> GetOrFetchFollowUpTypes()
        {
            if (_followUpTypes == null)
            {
                _followUpTypes = await FeedbackAPIService.GetFollowUpTypes();
            }

            return _followUpTypes;
        }

        #endregion

        #region FeedbackType

        internal static async Task<List<FeedbackType>> GetOrFetchFeedbackTypes()
        {
            if (_feedbackTypes == null)
            {
                _feedbackTypes = await FeedbackAPIService.GetFeedbackTypes();
            }

            return _feedbackTypes;
        }

        #endregion

        #region Feedback

        internal static async Task<object> SubmitFeedback(FeedbackInfo request)
        {
            return await FeedbackAPIService.SubmitFeedback(request);
        }

        #endregion

        #region Feedback Attachments

        internal static async Task<List<string>> GetAcceptableFileExtensions()
        {
            return await FeedbackAPIService.GetAcceptableFileExtensions();
        }

        #endregion
    }
}
