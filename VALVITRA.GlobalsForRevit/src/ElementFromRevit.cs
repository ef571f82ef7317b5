/*
 * Plain data holder with four settable values and no logic, so nothing here checks or links them.
 */
using VALVITRA.DataAccessLayer.DataTypes;

namespace VALVITRA.GlobalsForRevit
{
    public class ElementFromRevit
    {   
        #region Properties     
            public string WallName { get; set; }              
            public double MaterialArea { get; set; }        
            public string TypeMark { get; set; }
            public string TypeDescription { get; set; }
        #endregion
    }
}
