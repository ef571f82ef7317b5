namespace VALVITRA.AppContainer.Infrastructure.ExternalServices.RegistrationAPI.Models
{
    using System;
    using System.Collections.Generic;
    using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

    /// <summary>
    /// A null AssetDate is serialized as JSON null.
    /// </summary>
    public class UpdateRequestItem
    {
        public string AssetName { get; set; }
        public DateTime? AssetDate { get; set; }
    }

    /// <summary>
    /// SerializedContent is a string already serialized by the caller, so it is embedded as a JSON
    /// string, not as a nested object.
    /// </summary>
    public class ReportRequest
    {
        public ReportTypes Type { get; set; }
        public ReportFormats Format { get; set; }
        public string SerializedContent { get; set; }
    }

    public class UpdatesRequest
    {
        public List<UpdateRequestItem> UpdateRequestItems { get; set; }
        public string ApplicationVersion { get; set; }
    }

    public class UpdatesResponse
    {
        public string AssetName { get; set; }
        public DateTimeOffset? LastModified { get; set; }
        public string StorageUrl { get; set; }
    }

    /// <summary>
    /// Class to expect data from the external Ceiling Technix™ API
    /// Every endpoint needs to return an object using this class
    /// </summary>
    /// <typeparam name="T">Data that is returned upon a successful call</typeparam>
    public class ApiResponse<T> 
    {
        /// <summary>
        /// Success and Error are independent fields; a response can carry Success false with a null
        /// Error.
        /// </summary>
        public bool Success { get; set; }
        public T Data { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// Sets the Value of our APIResponse based on the Success property
        /// </summary>
        /// <returns>T Data if successful response, will throw error if unsuccessful or no value from API call</returns>
        /// <exception cref="Exception">Throws an exception if unsuccessful API call</exception>
        public T GetDataOrThrow()
        {
            if (!Success)
            {
                // A null Error falls back to the generic message so the exception text is never
                // empty.
                throw new Exception(Error ?? "Error communicating with API");
            }

            return Data;
        }

        /// <summary>
        /// Sets the Value of our APIResponse based on the Success property
        /// </summary>
        /// <returns>T Data if successful response, will return default if unsuccessful or no value from API call</returns>
        public T GetDataOrDefault()
        {
            // When the call fails this returns default, which is null for reference types and zero
            // or false for value types.
            if (!Success) return default;
            return Data;
        }
    }
}
