namespace SelveNia.Services.Communications
{
    /// <summary>
    /// Defines all the action we intend to run in Revit.
    ///
    /// !!! THESE VALUES CANNOT BE CHANGED !!!
    /// The order of elements is important.
    /// Users can use the unittest project to validate
    /// that their modified code didn't changed the index
    /// of existing members.
    /// </summary>
    public enum RevitAction
    {
        /// <summary>
        /// The values are sent over the pipe as numbers. Reordering or inserting members changes
        /// what the design application receives.
        /// </summary>
        Save,
        Paint,
        GetSetProjectGUID,
        Cancel,
        GetVALVITRAMaterials,
        GetVALVITRAStringMaterials,
        SelectElementsInRevit,
        NotifyRevit,
        /// <summary>
        /// New actions may only be appended after this member.
        /// </summary>
        NotifyRevitToGetStringMaterials,
        Insert,
        Nothing
    }
}
