using System.Collections.Generic;
using System.ServiceModel;
using VALVITRA.GlobalsForRevit;

namespace SelveNia.Services.Communications
{
    /// <summary>
    /// The session is required so that callbacks can reach the client that opened the channel.
    /// </summary>
    [ServiceContract(Namespace = "Revit", SessionMode = SessionMode.Required, CallbackContract = typeof(IRevitCallback))]
    public interface IRevitConnector
    {
        // Does not require a return object and does not block
        [OperationContract(IsOneWay = true)]
        void DoCommand(RevitAction action, Dictionary<string, string> data);

        // Blocks waiting for a response - use this for when a return value is required
        [OperationContract(IsOneWay = false, AsyncPattern = false)]
        string GetCommand(RevitAction action);

        // Blocks waiting for a response - use this for when a return value is required
        [OperationContract(IsOneWay = false, AsyncPattern = false)]
        List<ValvitraEle> GetMaterialsCommand(RevitAction action);

        /// <summary>
        /// Blocks until the design application replies.
        /// </summary>
        [OperationContract(IsOneWay = false, AsyncPattern = false)]
        List<string> GetStringMaterialsCommand(RevitAction action);

        /// <summary>
        /// One-way: a failure inside the design application is not reported back to the caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SelectElementsInRevit(RevitAction action, ElementFromRevit element);

        [OperationContract(IsOneWay = true)]
        void NotifyRevitCommand(RevitAction action, string connectionString);

        [OperationContract(IsOneWay = true)]
        void NotifyRevitStringMaterialsCommand(RevitAction action, string connectionString);
    }
}
