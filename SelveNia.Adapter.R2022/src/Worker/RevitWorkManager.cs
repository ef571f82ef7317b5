/*
 * Holds the data last sent to Revit in static fields and forwards each request to a RevitWorker,
 * recording the requested action. SetData must run before Work or SelectElementsInRevit, which
 * throw otherwise; the getter methods pass no data function. Execute retries an action with a
 * blocking delay between attempts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;

using Autodesk.Revit.UI;
using VALVITRA.GlobalsForRevit;
using SelveNia.Adapter.R2022.Helpers;
using SelveNia.Services.Communications;

namespace SelveNia.Adapter.R2022.Worker
{
    public static class RevitWorkManager
    {
        /// <summary>
        /// Declared dynamic so workers can read members by name; SetData places a DynamicDictionary
        /// here.
        /// </summary>
        private static dynamic _data;
        private static Dictionary<string, string> _additionalData;
        /// <summary>
        /// The last action handed to any forwarding method, exposed through the RevitAction
        /// property.
        /// </summary>
        private static RevitAction _revitAction;

        public static void Work(UIApplication uiApplication, RevitAction revitAction, RevitWorker worker)
        {
            if (_data == null)
                throw new InvalidOperationException("Data must be set before calling Work");

            _revitAction = revitAction;
            // The lambda reads _data each time it is called, so the worker sees data replaced by
            // SetData after this call starts.
            worker.DoWork(uiApplication, revitAction, () => _data, _additionalData);
        }
        
        public static string Get(UIApplication uiApplication, RevitAction revitAction, RevitWorker worker)
        {
            _revitAction = revitAction;
            return worker.DoGet(uiApplication, revitAction);
        }
        
        public static List<ValvitraEle> GetMaterials(UIApplication uiApplication, RevitAction revitAction, RevitWorker worker, string cs)
        {
            _revitAction = revitAction;
            // No data function is passed; cs reaches the worker as its connection string.
            return worker.DoGetMaterials(uiApplication, revitAction, null, cs);
        }

        public static List<string> GetStringMaterials(UIApplication uiApplication, RevitAction revitAction, RevitWorker worker,
            string cs)
        {
            _revitAction = revitAction;
            return worker.DoGetStringMaterials(uiApplication, revitAction, null, cs);
        }
        
        public static void SelectElementsInRevit(UIApplication uiApplication, RevitAction revitAction, RevitWorker worker)
        {
            if (_data == null)
                throw new InvalidOperationException("Data must be set before calling Work");

            _revitAction = revitAction;
            worker.SelectElementsInRevit(uiApplication, revitAction, () => _data, _additionalData);
        }

        public static void SetData(DynamicDictionary data, Dictionary<string, string> additionalData)
        {
            // Each reference is swapped atomically on its own.
            Interlocked.Exchange(ref _data, data);
            Interlocked.Exchange(ref _additionalData, additionalData);
        }

        public static bool HasData()
        {
            return _data != null;
        }

        public static RevitAction RevitAction => _revitAction;

        /// <summary>
        /// If action throws, Commit is not reached, the transaction is rolled back when it is
        /// disposed and the exception propagates to the caller.
        /// </summary>
        public static void InTransaction(Document document, string name, Action<Document> action)
        {
            using var t = new Transaction(document, name);
            t.Start();
            action(document);
            t.Commit();
        }

        /// <summary>
        /// Runs the action until it returns, retrying after waitTime milliseconds on any exception.
        /// With numRetries 5 it runs at most 6 times with 5 waits, and the sixth failure is
        /// rethrown; numRetries 0 means a single attempt.
        /// </summary>
        public static void Execute(int numRetries, int waitTime, Action action)
        {
            var keepTrying = true;
            var count = 0;

            do
            {
                try
                {
                    action();
                    keepTrying = false;
                }
                catch (Exception)
                {
                    count = count + 1;
                    if (count > numRetries)
                        throw;

                    // Blocks the calling thread for the whole wait.
                    Delay(waitTime).Wait();
                }
            } while (keepTrying && count <= numRetries);
        }

        /// <summary>
        /// One-shot timer: a period of -1 disables repeats, and the callback completes the task and
        /// then disposes the timer.
        /// </summary>
        private static Task Delay(int milliseconds)
        {
            var tcs = new TaskCompletionSource<object>();
            Timer timer = null;
            timer = new Timer(_ =>
            {
                tcs.SetResult(null);
                timer.Dispose();
            });
            timer.Change(milliseconds, -1);
            return tcs.Task;
        }
    }
}
