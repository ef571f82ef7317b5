/*
 * Two plain data holders. An element record owns a list of part records, and each part carries a
 * layer material name, a layer number and an area.
 */
using System.Collections.Generic;
using VALVITRA.DataAccessLayer.DataTypes;


namespace VALVITRA.GlobalsForRevit
{
    public class ValvitraEle
    {
        #region Properties
            public int RevitID { get; set; }
            public string ValvitraModelRef { get; set; }
            public string Name { get; set; }
            public bool IsWall { get; set; }
            public double AreaFoot { get; set; }
            public Document DbDoc { get; set; }
            /// <summary>
            /// Stays null until assigned, because nothing here creates the list.
            /// </summary>
            public List<ValvitraElePart> ListEleParts { get; set; }
        #endregion
    }

    public class ValvitraElePart
    {
        #region Properties
            public string LayerMaterialName { get; set; }
            public int LayerNumber { get; set; }
            public double AreaFoot { get; set; }   
        #endregion
    }
}
