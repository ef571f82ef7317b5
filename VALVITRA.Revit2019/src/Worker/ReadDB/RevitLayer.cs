namespace VALVITRA.Revit2019.Worker.ReadDB
{
    /// <summary>
    /// One layer of an assembly as the product database stores it.
    /// </summary>
    public class RevitLayer
    {
        /// <summary>
        /// Inches, with inch marks and fractions, such as 5/8" or 3 1/2".
        /// </summary>
        public string Thickness { get; set; }

        /// <summary>
        /// Revit's layer function, such as Structure [1], Finish 2 [5] or Membrane Layer.
        /// </summary>
        public string Function { get; set; }
        public string Material { get; set; }
        public string WallLayerDescription { get; set; }

        /// <summary>
        /// "Core" for the layers of the core; the others lie outside it.
        /// </summary>
        public string WallBoundaryLayer { get; set; }
        public bool StructuralMaterial { get; set; }
        public bool Wraps { get; set; }
    }
}
