/*
 * Runs an action against a document inside a named Revit transaction, committing only when the
 * action returns normally.
 */
using System;
using Autodesk.Revit.DB;

namespace SelveNia.Adapter.R2022.Helpers
{
    public class TransactionHelper
    {
        public static void InTransaction(Document document, string name, Action<Document> action)
        {
           using (var t = new Transaction(document, name))
           {
               t.Start();
               action(document);
               t.Commit();
           }
        }
    }
}
