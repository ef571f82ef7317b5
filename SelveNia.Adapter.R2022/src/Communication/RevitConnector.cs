/*
 * Implements the WCF service a client uses to drive Revit. Command calls wrap their arguments in a
 * RevitQueuedAction and push it onto DispatchQueue instead of acting on Revit directly, and some
 * then reply through the session's callback channel that the command was queued. Read calls return
 * values held in static AppBase fields. The two material-list getters take the current list and
 * reset the field to null, so a second call before the field is set again returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using VALVITRA.DataAccessLayer.DataTypes;
using VALVITRA.GlobalsForRevit;
using SelveNia.Adapter.R2022.Helpers;
using SelveNia.Services.Communications;

namespace SelveNia.Adapter.R2022.Communication {
    /// <summary>
    /// Read-only holder for one queued request: the payload, the action to run, and optional extra
    /// string data, which stays null unless the caller passes it.
    /// </summary>
    public class RevitQueuedAction {
        public readonly DynamicDictionary Data;
        public readonly RevitAction Action;
        public readonly Dictionary<String, String> AdditionalData;

        public RevitQueuedAction(DynamicDictionary data, RevitAction action, Dictionary<string, string> additionalData = null) {
            Data = data;
            Action = action;
            AdditionalData = additionalData;
        }
    }

    /// <summary>
    /// PerSession gives each client session its own connector instance, but the class holds no
    /// instance fields, so the state it reads lives in AppBase.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class VALVITRARevitConnector : IRevitConnector {
        /// <summary>
        /// Looked up from OperationContext.Current on every access, so it works only while a
        /// service operation is being handled.
        /// </summary>
        private IRevitCallback Callback => OperationContext.Current.GetCallbackChannel<IRevitCallback>();

        public void DoCommand(RevitAction action, Dictionary<String, String> data) {
            // String values are recast as dynamic so this payload has the same shape as the
            // object-valued one built in SelectElementsInRevit.
            DispatchQueue.Enqueue(new RevitQueuedAction(new DynamicDictionary(data.ToDictionary(key => key.Key, value => (dynamic)value.Value)), action));
            Callback.ReceiveResponse(action, $@"Command queued successfully in Revit with {data.Count} key/value pair(s) in sent data.");
        }

        public String GetCommand(RevitAction action) {
            if (action == RevitAction.GetSetProjectGUID) { return "12345"; }
            else if (action == RevitAction.GetVALVITRAMaterials) { return AppBase.CurrentMaterials; }
            return null;
        }

        public List<ValvitraEle> GetMaterialsCommand(RevitAction action) {
            
            var materials = AppBase.matList;
            // The null-conditional skips the loop when no list is stored, and null is then
            // returned.
            materials?.ForEach(x => { x.DbDoc = null; });
            AppBase.matList = null;

            return materials;
        }

        public void SelectElementsInRevit(RevitAction action, ElementFromRevit element) {
            DispatchQueue.Enqueue(new RevitQueuedAction(new DynamicDictionary(new Dictionary<string, object>() { { "ElementToSelect", element } }), action));
            Callback.ReceiveResponse(action, "Command queued successfully in Revit.");
        }

        public void NotifyRevitCommand(RevitAction action, string connectionString) {
            Dictionary<string, string> additionalData = new Dictionary<string, string>();
            additionalData.Add("connectionString",connectionString);

            Dictionary<string, string> dicConnectionString = new Dictionary<string, string>();
            dicConnectionString.Add("connectionString", connectionString);

            // Unlike DoCommand and SelectElementsInRevit, no callback reply is sent, so the caller
            // gets no confirmation that the action was queued.
            DispatchQueue.Enqueue(new RevitQueuedAction(new DynamicDictionary(dicConnectionString.ToDictionary(key => key.Key, value => (dynamic)value.Value)), action, additionalData));

        }

        public List<string> GetStringMaterialsCommand(RevitAction action)
        {
            var strMaterials = AppBase.stringMatList;
            AppBase.stringMatList = null;
            return strMaterials;
        }

        public void NotifyRevitStringMaterialsCommand(RevitAction action, string connectionString)
        {
            Dictionary<string, string> additionalData = new Dictionary<string, string>();
            additionalData.Add("connectionString", connectionString);

            Dictionary<string, string> dicConnectionString = new Dictionary<string, string>();
            dicConnectionString.Add("connectionString", connectionString);

            DispatchQueue.Enqueue(new RevitQueuedAction(new DynamicDictionary(dicConnectionString.ToDictionary(key => key.Key, value => (dynamic)value.Value)), action, additionalData));
        }
    }
}
