/*
 * Answers report requests by passing the report type, format and raw report data straight to the
 * injected registration repository and awaiting the string it returns. The constructor stores
 * three repository dependencies in read-only fields, and no other state is kept between calls.
 */
using System;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;
using VALVITRA.AppContainer.Core.SharedDomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Services;

namespace VALVITRA.AppContainer.Core.DomainServices
{
    /// <summary>
    /// Common domain service, stateless.
    /// </summary>
    public class CommonService : ICommonService
    {

        public readonly IRegistrationRepository _registrationRepository;
        private readonly ILoggingRepository _logger;
        private readonly IAnalyticsRepository _analyticsRepository;


        /// <summary>
        /// Initializes a new instance of the <see cref="CommonService" /> class.
        /// </summary>
        /// <param name="analyticsRepository">The analytics repository.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="registrationRepository">The registrationRepository</param>

        public CommonService(IAnalyticsRepository analyticsRepository, ILoggingRepository logger, IRegistrationRepository registrationRepository)
        {
            // Arguments are stored as given, so a null registration repository only surfaces when
            // GetReportAsync later calls it.
            _logger = logger;
            _registrationRepository = registrationRepository;
            _analyticsRepository= analyticsRepository;
        }

        /// <summary>
        /// Any exception from the repository call propagates through the await to the caller
        /// unchanged.
        /// </summary>
        public async Task<string> GetReportAsync(ReportTypes type, ReportFormats format, string reportData)
        {
            return await _registrationRepository.GetReportAsync(type, format, reportData); 
        }
    }
}
