/*
 * Receives one-way responses pushed back over the duplex Revit channel.
 */
using System.ServiceModel;

namespace SelveNia.Services.Communications
{
    public interface IRevitCallback
    {
        [OperationContract(IsOneWay = true)]
        void ReceiveResponse(RevitAction action, string v);
    }
}
