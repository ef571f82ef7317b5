using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using SelveNia.Adapter.R2022.Helpers;
using static VALVITRA.Revit2019.Worker.ReadDB.Program;
using static VALVITRA.Revit2019.Worker.ReadDB.Program.RevitElement.CompositeLayer;

namespace VALVITRA.Revit2019.Worker
{
    /// <summary>
    /// Finds, fills and builds the wall and floor types that Command creates from
    /// product-database elements.
    /// </summary>
    public static class RevitWorkerElements
    {
        #region variables
        private const string ParameterGroupName = "VALVITRA";
        private const string WallParameterGroupName = "VALVITRA Walls";
        private const string FamilyTypeNameParameter = "Family Type Name";
        /// <summary>
        /// Revit lengths are in feet, so a 6-inch layer becomes 0.5.
        /// </summary>
        private const double InchesPerFoot = 12.0;
        #endregion

        #region Finding types
        public static WallType GetWallByName(Document doc, string name)
        {
            return GetTypes<WallType>(doc).FirstOrDefault(t => t.Name == name);
        }

        public static FloorType GetFloorByName(Document doc, string name)
        {
            return GetTypes<FloorType>(doc).FirstOrDefault(t => t.Name == name);
        }

        public static IEnumerable<WallType> GetBasicWallTypeToDuplicate(Document doc)
        {
            return GetTypes<WallType>(doc).Where(t => t.Kind == WallKind.Basic);
        }

        /// <summary>
        /// Null when the project has no floor type other than foundation slabs.
        /// </summary>
        public static FloorType GetBasicFloorTypeToDuplicate(Document doc)
        {
            return GetTypes<FloorType>(doc).FirstOrDefault(t => !t.IsFoundationSlab);
        }

        private static IEnumerable<T> GetTypes<T>(Document doc) where T : ElementType
        {
            return new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>();
        }
        #endregion

        #region Parameters
        /// <summary>
        /// Blanks the text values that Duplicate copied from the source type.
        /// </summary>
        public static void BlankAllParameterValues(ElementType elementType)
        {
            foreach (var parameter in elementType.Parameters.Where(p => !p.IsReadOnly && p.StorageType == StorageType.String))
            {
                parameter.Set(string.Empty);
            }
        }

        public static void AddParameters(Document doc, ElementType elementType, RevitElement revitElement)
        {
            BindAndFill(doc, elementType, revitElement, ParameterGroupName);
        }

        public static void AddParametersWalls(Document doc, WallType wallType, RevitElement revitElement)
        {
            BindAndFill(doc, wallType, revitElement, WallParameterGroupName);
        }

        /// <summary>
        /// Binds the group's shared parameters as type parameters of the element's category and
        /// fills them from the element: "Family Type Name" from its family type name, the others
        /// from the record field of the same name.
        /// </summary>
        private static void BindAndFill(Document doc, ElementType elementType, RevitElement revitElement, string groupName)
        {
            var group = doc.Application.OpenSharedParameterFile()?.Groups.get_Item(groupName);
            if (group == null)
            {
                throw new FileNotFoundException($"The shared parameter file '{doc.Application.SharedParametersFilename}' is missing or has no group '{groupName}'.");
            }

            // This changes bindings and values, so the caller must have a transaction open.
            foreach (ExternalDefinition definition in group.Definitions)
            {
                var binding = doc.ParameterBindings.get_Item(definition) as ElementBinding;
                var categories = binding?.Categories ?? doc.Application.Create.NewCategorySet();
                // Insert gives false when the category is already in the set, and the binding is
                // then left alone. Otherwise any existing binding, instance or type, is replaced
                // by a type binding over its old categories plus this one.
                if (categories.Insert(elementType.Category))
                {
                    var typeBinding = doc.Application.Create.NewTypeBinding(categories);
                    if (binding == null)
                    {
                        doc.ParameterBindings.Insert(definition, typeBinding, BuiltInParameterGroup.PG_IDENTITY_DATA);
                    }
                    else
                    {
                        doc.ParameterBindings.ReInsert(definition, typeBinding, BuiltInParameterGroup.PG_IDENTITY_DATA);
                    }
                }

                string value = null;
                // Family Type Name always comes from the element, even if ParameterList has a key
                // of that name.
                if (definition.Name == FamilyTypeNameParameter)
                {
                    value = revitElement.RevitFamilyTypeName;
                }
                else
                {
                    revitElement.ParameterList?.TryGetValue(definition.Name, out value);
                }

                // A missing value leaves the parameter as it was, blank if BlankAllParameterValues
                // ran first; a type that lacks the parameter is skipped.
                if (value != null)
                {
                    elementType.get_Parameter(definition.GUID)?.Set(value);
                }
            }
        }
        #endregion

        #region Layers
        /// <summary>
        /// Creates the layer materials the project lacks, in a transaction of its own.
        /// </summary>
        public static void CreateWallLayerMaterials(Document doc, RevitElement revitElement)
        {
            // Blank names are skipped, and Distinct keeps a name used by several layers from being
            // created twice.
            var missing = revitElement.LayerList.Select(l => l.Material)
                .Where(m => !string.IsNullOrWhiteSpace(m) && doc.FetchMaterial(x => x.Name == m) == null)
                .Distinct().ToList();
            if (missing.Any())
            {
                // This opens its own transaction, so it has to run while none is open, and before
                // CreateWallLayers, which looks these materials up by name.
                TransactionHelper.InTransaction(doc, "Creating Layer Materials", d => missing.ForEach(m => Material.Create(d, m)));
            }
        }

        public static CompoundStructure CreateWallLayers(Document doc, RevitElement revitElement, WallType wallType)
        {
            var layers = revitElement.LayerList.OrderBy(l => l.LayerNumber).ToList();
            var structure = CreateLayers(doc, layers);
            for (var i = 0; i < layers.Count; i++)
            {
                // Index i is the position in LayerNumber order, the same order the structure was
                // built in.
                structure.SetParticipatesInWrapping(i, layers[i].Wraps);
            }

            return structure;
        }

        public static CompoundStructure CreateFloorLayers(Document doc, RevitElement revitElement, FloorType floorType)
        {
            return CreateLayers(doc, revitElement.LayerList.OrderBy(l => l.LayerNumber).ToList());
        }

        /// <summary>
        /// Thickness in inches becomes feet, membranes have no width, and the exterior and
        /// interior layers become the shells on either side of the core.
        /// </summary>
        private static CompoundStructure CreateLayers(Document doc, List<RevitElementLayer> layers)
        {
            // A membrane gets width 0 whatever its Thickness; a material name with no match gives
            // InvalidElementId, so that layer has no material.
            var structure = CompoundStructure.CreateSimpleCompoundStructure(layers.Select(l => new CompoundStructureLayer(
                l.IsLayerMembraneLayer ? 0 : l.Thickness / InchesPerFoot,
                GetMaterialFunction(l.Function),
                doc.FetchMaterial(m => m.Name == l.Material)?.Id ?? ElementId.InvalidElementId)).ToList());
            // These are counts, so exterior layers must lead and interior layers must end the
            // LayerNumber order: of five layers with one exterior and two interior, layer 0 and
            // layers 3 and 4 form the shells.
            structure.SetNumberOfShellLayers(ShellLayerType.Exterior, layers.Count(l => l.WallBoundaryLayer == RevitData.WallBoundary.Exterior));
            structure.SetNumberOfShellLayers(ShellLayerType.Interior, layers.Count(l => l.WallBoundaryLayer == RevitData.WallBoundary.Interior));
            // This is -1 when no layer is flagged; with several flagged, the first one wins.
            structure.StructuralMaterialIndex = layers.FindIndex(l => l.StructuralMaterial);
            return structure;
        }

        /// <summary>
        /// Maps Function texts such as "Structure [1]", "Thermal/Air Layer [3]" or "Membrane Layer".
        /// </summary>
        private static MaterialFunctionAssignment GetMaterialFunction(string function)
        {
            // "Thermal/Air Layer [3]" loses "[3]" and then every non-alphanumeric character,
            // giving "ThermalAirLayer". Null or empty text ends up empty and throws below.
            var name = Regex.Replace(Regex.Replace(function ?? "", @"\[\d+\]", ""), "[^A-Za-z0-9]", "");
            // The letter test keeps out digit-only text, which Enum.TryParse would accept as any
            // numeric value.
            if (name.Length == 0 || !char.IsLetter(name[0]) || !Enum.TryParse(name, true, out FunctionType functionType))
            {
                throw new ArgumentException($"Unknown layer function '{function}'.", nameof(function));
            }

            switch (functionType)
            {
                case FunctionType.Substrate: return MaterialFunctionAssignment.Substrate;
                case FunctionType.ThermalAirLayer: return MaterialFunctionAssignment.Insulation;
                case FunctionType.Finish1: return MaterialFunctionAssignment.Finish1;
                case FunctionType.Finish2: return MaterialFunctionAssignment.Finish2;
                case FunctionType.MembraneLayer: return MaterialFunctionAssignment.Membrane;
                case FunctionType.StructuralDeck: return MaterialFunctionAssignment.StructuralDeck;
                default: return MaterialFunctionAssignment.Structure;
            }
        }
        #endregion
    }
}
