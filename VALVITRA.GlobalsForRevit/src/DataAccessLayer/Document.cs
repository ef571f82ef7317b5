using System.Collections.Generic;

namespace VALVITRA.DataAccessLayer.DataTypes
{
    /// <summary>
    /// One product-database record: its field values keyed by field name.
    /// </summary>
    public class Document : Dictionary<string, object>
    {
    }
}
