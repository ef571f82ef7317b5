/*
 * Describes one page view for the analytics contracts: a page name, a duration and string
 * properties.
 */
using System;
using System.Collections.Generic;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities
{
    public class PageViewTelemetryInfo
    {
        public string PageName { get; set; }

        public TimeSpan Duration { get; set; }

        public IDictionary<string, string> Properties { get; set; }
    }
}
