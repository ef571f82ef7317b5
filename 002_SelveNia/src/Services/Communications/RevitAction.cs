namespace SelveNia.Services.Communications {
    /// <summary>
    /// Sent across the service by member name, so renaming one breaks older clients.
    /// </summary>
    public enum RevitAction {
        Save,
        Paint,
        GetSetProjectGUID,
        Cancel,
        GetVALVITRAMaterials,
        GetVALVITRAStringMaterials,
        SelectElementsInRevit,
        NotifyRevit,
        NotifyRevitToGetStringMaterials
    }
}
