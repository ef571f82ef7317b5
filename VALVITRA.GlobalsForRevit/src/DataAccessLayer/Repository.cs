using System.Linq;
using LiteDB;
using VALVITRA.DataAccessLayer.DataTypes;

namespace VALVITRA.DataAccessLayer
{
    /// <summary>
    /// Reads the wall and ceiling records of the product database, a LiteDB file opened with
    /// the connection string the companion program sends.
    /// </summary>
    public class Repository
    {
        public string _connectionString;

        public DocumentCollection GetWallTypes()
        {
            return Read("WallTypes");
        }

        public DocumentCollection GetCeilingTypes()
        {
            return Read("CeilingTypes");
        }

        /// <summary>
        /// Each record becomes a Document: texts, flags and numbers as themselves, lists and
        /// nested records as their JSON text.
        /// </summary>
        private DocumentCollection Read(string collectionName)
        {
            var documents = new DocumentCollection();
            using (var database = new LiteDatabase(_connectionString))
            {
                foreach (var record in database.GetCollection(collectionName).FindAll())
                {
                    var document = new Document();
                    foreach (var field in record.Where(f => f.Key != "_id"))
                    {
                        var value = field.Value;
                        document[field.Key] = value.IsString || value.IsBoolean || value.IsNumber || value.IsDateTime ? value.RawValue : value.ToString();
                    }

                    documents.Add(document);
                }
            }

            return documents;
        }
    }
}
