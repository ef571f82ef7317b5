using System.Collections.Generic;
using System.ServiceModel;
using VALVITRA.GlobalsForRevit;

namespace SelveNia.Services.Communications {
    [ServiceContract(Namespace = "Revit", SessionMode = SessionMode.Required, CallbackContract = typeof(IRevitCallback))]
    public interface IRevitConnector {
        /// <summary>
        /// One-way: the client does not wait, so the callback is its only confirmation.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DoCommand(RevitAction action, Dictionary<string, string> data);

        /// <summary>
        /// Request-reply: the client blocks until a value comes back.
        /// </summary>
        [OperationContract(IsOneWay = false, AsyncPattern = false)]
        string GetCommand(RevitAction action);

        [OperationContract(IsOneWay = false, AsyncPattern = false)]
        List<ValvitraEle> GetMaterialsCommand(RevitAction action);

        [OperationContract(IsOneWay = false, AsyncPattern = false)]
        List<string> GetStringMaterialsCommand(RevitAction action);

        [OperationContract(IsOneWay = true)]
        void SelectElementsInRevit(RevitAction action, ElementFromRevit element);

        [OperationContract(IsOneWay = true)]
        void NotifyRevitCommand(RevitAction action, string connectionString);

        [OperationContract(IsOneWay = true)]
        void NotifyRevitStringMaterialsCommand(RevitAction action, string connectionString);
    }

    public interface IRevitCallback {
        /// <summary>
        /// One-way, so the service does not wait on the client while replying.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReceiveResponse(RevitAction action, string v);
    }
}
