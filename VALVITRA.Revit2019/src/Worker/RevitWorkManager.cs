using Autodesk.Revit.DB;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VALVITRA.Revit2019.Worker
{
    public static class RevitWorkManager
    {
        public static void InTransaction(Document document, string name, Action<Document> action)
        {
            using Transaction transaction = new Transaction(document, name);
            // Commit runs only if the action returns without throwing; otherwise disposing the
            // transaction rolls it back.
            transaction.Start();
            action(document);
            transaction.Commit();
        }
        /// <summary>
        /// Runs the action up to numRetries + 1 times; with numRetries 2, the third failure is
        /// rethrown. Each failure blocks the calling thread for waitTime milliseconds.
        /// </summary>
        public static void Execute(int numRetries, int waitTime, Action action)
        {
            bool loopAgain = true;
            int numTries = 0;

            do
            {
                try
                {
                    action();
                    loopAgain = false;
                }
                catch (Exception)
                {
                    numTries++;
                    if (numTries > numRetries) { throw; }
                    Delay(waitTime).Wait(); //when the item has failed (probably due to a lock) wait a few seconds to retry the execution
                }
            } while (loopAgain == true && numTries <= numRetries);
        }
        private static Task Delay(int milliseconds)
        {
            var tcs = new TaskCompletionSource<object>();
            Timer timer = null;
            // The timer is captured by its own callback, which keeps it referenced until it fires
            // once and disposes itself. A period of -1 makes the timer fire once, so SetResult is
            // called a single time.
            timer = new Timer(_ => { tcs.SetResult(null); timer.Dispose(); });
            timer.Change(milliseconds, -1);
            return tcs.Task;
        }
    }
}
