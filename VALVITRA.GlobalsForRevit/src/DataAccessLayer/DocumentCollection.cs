using System.Collections.Generic;

namespace VALVITRA.DataAccessLayer.DataTypes
{
    /// <summary>
    /// A list of product-database records.
    /// </summary>
    public class DocumentCollection : List<Document>
    {
    }
}
