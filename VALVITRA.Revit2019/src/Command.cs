/*
 * Builds VALVITRA wall and floor types in a Revit document and collects usage data about the ones
 * already there. Create methods first reuse a type whose name matches RevitFamilyTypeName.
 * Otherwise, one transaction duplicates a basic type, blanks its values and adds parameters while
 * the shared parameter file points at the VALVITRA file. A second transaction then applies the
 * compound structure, and on failure the new type is deleted. The GetAll methods read one shared
 * parameter from every wall or floor type, match its value against DocumentCollection records and
 * keep only types that instances use, with summed areas and per-layer materials. The static
 * variables class holds the last UI objects and the resource paths.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection; // for selection filter

using static VALVITRA.Revit2019.Worker.ReadDB.Program;
using static VALVITRA.Revit2019.Worker.ReadDB.Program.RevitElement;
using static VALVITRA.Revit2019.Worker.ReadDB.Program.RevitElement.CompositeLayer.FunctionType;
using VALVITRA.Revit2019.Worker;
using VALVITRA.DataAccessLayer.DataTypes;
using VALVITRA.GlobalsForRevit;
using Document = Autodesk.Revit.DB.Document;
using System.Linq;

#endregion

namespace VALVITRA.Revit2019
{
    /// <summary>
    /// Static state shared by every caller; Execute and both Create methods overwrite the UI fields
    /// with the latest active document.
    /// </summary>
    public static class variables
    {
        public static UIApplication uiapp = null;
        public static UIDocument uidoc = null;
        public static Application app = null;
        public static Document doc = null;

        /// <summary>
        /// Expression-bodied, so it is recomputed on each read, whereas the field initializers
        /// below are evaluated once when the class is initialized.
        /// </summary>
        public static string ResourcesPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Autodesk\ApplicationPlugins\USGREVIT.bundle\Contents\Resources");
        public static string ImagePath => Path.Combine(ResourcesPath, @"Gui\Media\Images");
        public static string RevitFamilyDataPath = Path.Combine(ResourcesPath, @"VALVITRA Material Data.R2019.dat");
        public static string ValvitraSharedParameterFilePath = Path.Combine(ResourcesPath, @"VALVITRA_SharedParameterFile.txt");
        /// <summary>
        /// Holds the user's shared parameter file path between the switch to the VALVITRA file and
        /// its restore.
        /// </summary>
        public static string existingSharedParameterFilePath = "";
        // for temp material-only 
        public static string AppName = "VALVITRA Revit Plugin";
        /// <summary>
        /// Built from AppName at type initialization, so assigning AppName later does not change
        /// this path.
        /// </summary>
        public static string TempFolderPath = Path.Combine(System.IO.Path.GetTempPath(), AppName);
        public static string TempRevitMaterialPath = Path.Combine(TempFolderPath, @"VALVITRAMaterialData.rfa");

    }

    /// <summary>
    /// Manual mode means the command does not get an automatic transaction; the helpers below open
    /// and commit their own.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Execute called from RevitWorker 
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns>Always returns Result.Succeeded.</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // Execute only caches the application objects, and it needs an open document because
            // ActiveUIDocument is null without one.
            variables.uiapp = commandData.Application;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            return Result.Succeeded;
        }

        public static void DrawFloorInProject(UIApplication uiapp, UIDocument uidoc, Document doc,
            Autodesk.Revit.DB.FloorType newFloorType)
        {
            //Show Add Floor Window
            if (newFloorType != null)
            {
                // Placement is posted as a request that Revit carries out after the current API
                // call returns; a null type does nothing.
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(newFloorType);
            }
        }

        public static void DrawWallInProject(UIApplication uiapp, UIDocument uidoc, Document doc, Autodesk.Revit.DB.WallType wt)
        {
            if (wt != null)
            {
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(wt);
            }
        }

        public static WallType CreateRevitWallType(UIApplication uiapp, UIDocument uidoc, Document doc, RevitElement revitElement)
        {
            // The static fields come from uiapp's active UI document, not from the doc argument.
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            //check for existing wall matching the family type name
            WallType newWallType = RevitWorkerElements.GetWallByName(doc, revitElement.RevitFamilyTypeName);

            //if wall found return wall
            if (newWallType != null)
            {
                // An existing type is returned as is, without checking its layers or parameters
                // against revitElement.
                return newWallType;
            }

            //Get a basic wall to duplicate for new wall type
            var wallTypeToDuplicate = RevitWorkerElements.GetBasicWallTypeToDuplicate(doc);
            //Create New Wall
            if (!NewRevitWallType(doc, revitElement, wallTypeToDuplicate.First(), out newWallType))
                return null; // Indicates an error in the wall creation, abort creation

            return newWallType;
        }

        public static FloorType CreateRevitFloorType(UIApplication uiapp, UIDocument uidoc, Document doc, RevitElement revitElement,
            IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            Autodesk.Revit.DB.FloorType newFloorType = RevitWorkerElements.GetFloorByName(doc, revitElement.RevitFamilyTypeName);

            //if floor found return existing floor
            if (newFloorType != null)
            {
                return newFloorType;
            }

            //Get a basic floor to duplicate for new floor type
           
            var floorTypeToDuplicate = RevitWorkerElements.GetBasicFloorTypeToDuplicate(doc);

            // When no basic floor type is found, newFloorType is still null from the lookup, and
            // null is returned.
            if(floorTypeToDuplicate != null)
            {

                // The shared parameter file is switched for the whole application. AddParameters
                // runs while it points at the VALVITRA file, and the user's path is kept to
                // restore later.
                using (Transaction t = new Transaction(doc, "Create Floor"))
                {
                    t.Start();

                    //Create reference to shared parameter file
                    variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                   
                    // The switch applies to the whole Revit application, so it stays in force
                    // until it is restored in the second transaction.
                    doc.Application.SharedParametersFilename = variables.ValvitraSharedParameterFilePath;

                    // Duplicate copies the source type's values, so they are blanked before the
                    // VALVITRA parameters are added.
                    newFloorType = floorTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as FloorType;

                    RevitWorkerElements.BlankAllParameterValues(newFloorType);

                    RevitWorkerElements.AddParameters(doc, newFloorType, revitElement);

                    t.Commit();
                }

                //Create the floor layers
                using (Transaction d = new Transaction(doc, "Adding Floor Layers"))
                {
                   
                    
                    // The layer materials and the compound structure are built before d.Start, so
                    // any model change they make needs its own transaction.
                    RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement);

                    CompoundStructure cs = RevitWorkerElements.CreateFloorLayers(doc, revitElement, newFloorType);

                    d.Start();

                    // If SetCompoundStructure throws, the error is written to the console and, as on
                    // the wall path, the half-built type is deleted and null is returned. The
                    // shared parameter path is still restored.
                    try
                    {
                        newFloorType.SetCompoundStructure(cs);
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine(e);
                        doc.Delete(newFloorType.Id);
                        newFloorType = null;
                    }

                    //Revert Monkeyed Shared Parameter Parameter File Path
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                    d.Commit();
                }


            }

            // Yields an existing type, the new type, or null if there was no source type or
            // SetCompoundStructure failed.
            return newFloorType;
        }

        /// <summary>
        /// Returns false on any layer failure after deleting the type. The out value is assigned
        /// even then, but it refers to the deleted type.
        /// </summary>
        private static bool NewRevitWallType(Document doc, RevitElement revitElement, WallType wallTypeToDuplicate,
            out Autodesk.Revit.DB.WallType newWallType)
        {
            //Start Wall Creation and set Shared Parameter File Path
            using (Transaction t = new Transaction(doc, "Creating Wall"))
            {
                t.Start();

                //Create reference to shared parameter file
                variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                // Unlike the floor path, the user's path is restored before this first transaction
                // commits.
                doc.Application.SharedParametersFilename = variables.ValvitraSharedParameterFilePath;

                //Duplicate wall type
                newWallType = wallTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as Autodesk.Revit.DB.WallType;

                RevitWorkerElements.BlankAllParameterValues(newWallType);

                //Add Shared Parameters
                RevitWorkerElements.AddParameters(doc, newWallType, revitElement);

                // Walls also get AddParametersWalls on top of the parameters that floors get.
                RevitWorkerElements.AddParametersWalls(doc, newWallType, revitElement);

                doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                t.Commit();
            }

            //Create the wall layers
            using (Transaction t = new Transaction(doc, "Adding Wall Layers"))
            {


                RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement);

                CompoundStructure cs = RevitWorkerElements.CreateWallLayers(doc, revitElement, newWallType);
                // The compound structure was built before Start, as on the floor path, and only
                // applying it happens inside this transaction.
                t.Start();

                try
                {
                    IDictionary<int, CompoundStructureError> compoundStructureErrors = new Dictionary<int, CompoundStructureError>();
                    IDictionary<int, int> extensionForHorizontalLayers = new Dictionary<int, int>();

                    // Only the boolean result is used. The error and extension dictionaries are
                    // filled but not read.
                    if (!cs.IsValid(doc, out compoundStructureErrors, out extensionForHorizontalLayers))
                    {
                        // Delete wall Type, so that we don't get a new invalid one in the project panel#
                        doc.Delete(newWallType.Id);

                        // The duplicate was already committed by the first transaction, so it has
                        // to be deleted explicitly, and that deletion is committed here.
                        t.Commit();

                        return false;
                    }

                    newWallType.SetCompoundStructure(cs);

                    t.Commit();
                }
                catch (Exception ex)
                {
                    // Disposing the started, uncommitted transaction rolls it back, and a new
                    // transaction then removes the type committed earlier.
                    t.Dispose();
                    using (Transaction r = new Transaction(doc, "Clean up Wall Type"))
                    {
                        r.Start();
                        doc.Delete(newWallType.Id);
                        r.Commit();
                    }
                    return false;
                }

            }

            return true;
        }

        #region From Primary API
        /// <summary>
        /// Merges parts from every element by material name and sums their areas. For example, a
        /// part of 100 and a part of 50 with the same name become one entry of 150, and groups
        /// follow the order in which each name first appears.
        /// </summary>
        public static List<ValvitraElePart> GetAllValvitraEleMaterialsToList(List<ValvitraEle> valvitraEleWallList)
        {
            List<ValvitraElePart> materialList = new List<ValvitraElePart>();
          

            var partsByMaterial = valvitraEleWallList.SelectMany(x => x.ListEleParts).GroupBy(x => x.LayerMaterialName);
            foreach (var materialParts in partsByMaterial)
            {
                materialList.Add(new ValvitraElePart
                {
                    LayerMaterialName = materialParts.Key,
                    AreaFoot = materialParts.Sum(x => x.AreaFoot)
                });
            }

            return materialList;
        }
        
        public static List<string> GetAllItemsInUseToStringList(Document doc, string revitParameterRef, string dbRef, DocumentCollection docColl, bool getWalls)
        {
            List<string> items = new List<string>();
            ElementCategoryFilter categoryFilter;
            if (getWalls)
            {
                categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Walls);// wall
            }
            else
            {
                categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Floors);// floor
            }
            // Collects element types, not placed instances, of the chosen category.
            var elements = new FilteredElementCollector(doc).WhereElementIsElementType().WherePasses(categoryFilter)?.ToElements() ?? new List<Element>();
            if (elements.Count == 0) return items; // build walls

            // The parameter is found by name on the first type only, and its GUID is then used for
            // every type. If the first type lacks it, the list is empty even when other types have
            // it.
            var parFound = elements.FirstOrDefault()?.GetParameters(revitParameterRef).FirstOrDefault();                //get GUID of parameter by looking at the top-most wall
            if (parFound == null) return items; // there are not parameter in the project

            var parGuid = parFound.GUID;

            foreach (var element in elements)
            {
                var par = element.get_Parameter(parGuid);
                var parValue = ""; if (par != null) parValue = par.AsString();

                // AsString can return null, so null, empty and whitespace values all skip the
                // type.
                if (string.IsNullOrWhiteSpace(parValue)) continue;

                // Types whose value has no matching database record are left out.
                var dbDoc = GetDbDocFromDbModelNumber(doc, docColl, dbRef, parValue);
                if (dbDoc == null) continue;

                var paramTypeIdValue = new ElementId(BuiltInParameter.ELEM_TYPE_PARAM); //do not use BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, as it fails for generic wall

                // Matches every element whose type id equals this type, so the value is added only
                // when at least one instance uses the type. Two types with the same value add it
                // twice.
                var rule = new FilterElementIdRule(new ParameterValueProvider(paramTypeIdValue)
                    , new FilterNumericEquals(), element.Id);

                ElementParameterFilter filter = new ElementParameterFilter(rule);
                var elementsFound = new FilteredElementCollector(doc).WherePasses(filter).ToElements();

                if (elementsFound.Count > 0)
                {
                    items.Add(parValue);
                }
            }
            return items;
        }

        /// <summary>
        /// Uses the same selection as GetAllItemsInUseToStringList, but returns one ValvitraEle per
        /// used type, with its instance area and layer materials.
        /// </summary>
        public static List<ValvitraEle> GetAllItemsToValvitraEleList(Document doc, string revitParameterRef, string dbRef,
            DocumentCollection docColl, bool getWalls)
        {
            List<ValvitraEle> valvitraEleWallList = new List<ValvitraEle>();
            ElementCategoryFilter categoryFilter;
            if (getWalls)
            {
                categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Walls); // wall
            }
            else
            {
                categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Floors); // floor
            }

            var elements = new FilteredElementCollector(doc).WhereElementIsElementType().WherePasses(categoryFilter)?.ToElements() ?? new List<Element>();
            if (elements.Count == 0) return valvitraEleWallList; // build walls

            var parFound = elements.FirstOrDefault()?.GetParameters(revitParameterRef).FirstOrDefault(); //get GUID of parameter by looking at the top-most wall
            if (parFound == null) return valvitraEleWallList; // there are not parameter in the project

            var parGuid = parFound.GUID;

            foreach (var element in elements)
            {
                var par = element.get_Parameter(parGuid);
                var parValue = "";
                if (par != null) parValue = par.AsString();

                if (string.IsNullOrWhiteSpace(parValue)) continue;

                var dbDoc = GetDbDocFromDbModelNumber(doc, docColl, dbRef, parValue);
                if (dbDoc == null) continue;

                //do not use BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, as it fails for generic wall
                var paramTypeIdValue = new ElementId(BuiltInParameter.ELEM_TYPE_PARAM);

                var rule = new FilterElementIdRule(new ParameterValueProvider(paramTypeIdValue)
                    , new FilterNumericEquals(), element.Id);

                ElementParameterFilter filter = new ElementParameterFilter(rule);
                var elementsFound = new FilteredElementCollector(doc).WherePasses(filter).ToElements();

                if (elementsFound.Count > 0)
                {


                    //Working Area Calc
                    double areaSum = 0;

                    foreach (var item in elementsFound)
                    {
                        // Instances without HOST_AREA_COMPUTED count as 0. For example, instances
                        // of 100, 80 and one without the parameter give areaSum 180.
                        var instanceArea = item.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED)?.AsDouble();
                        areaSum += instanceArea ?? 0;
                    }

                    ValvitraEle valvitra = new ValvitraEle
                    {
                        ListEleParts = new List<ValvitraElePart>(),
                        RevitID = element.Id.IntegerValue,
                        ValvitraModelRef = parValue ?? "",
                        IsWall = getWalls,   //assigning panelsystem value passed from plugin to IsWall boolean to be used by revit API
                        AreaFoot = areaSum,
                        DbDoc = dbDoc,
                    };
                    //Assembly Parts Fetcher
                    IList<CompoundStructureLayer> layers = new List<CompoundStructureLayer>();
                    // layers stays empty when the element is not a WallType or FloorType, so no
                    // parts are added.
                    if (getWalls)
                    {
                        if (element is WallType wallType)
                        {
                            layers = wallType.GetCompoundStructure().GetLayers();
                        }
                    }
                    else
                    {
                        if (element is FloorType floorType)
                        {
                            layers = floorType.GetCompoundStructure().GetLayers();
                        }

                    }
                    int i = 0;
                    foreach (var layer in layers)
                    {
                        // Layers without a material are skipped, and i counts only kept layers.
                        // For example, layers [material, none, material] get LayerNumber 0 and 1,
                        // and each part carries the type's whole areaSum.
                        if (layer.MaterialId != null &&
                            layer.MaterialId != ElementId.InvalidElementId)
                        {
                            ValvitraElePart p = new ValvitraElePart();
                            p.LayerMaterialName = doc.GetElement(layer.MaterialId)?.Name ?? "";
                            p.LayerNumber = i;
                            p.AreaFoot = areaSum;
                            valvitra.ListEleParts.Add(p);

                            i += 1;
                        }
                    }

                    valvitraEleWallList.Add(valvitra);
                }
            }

            return valvitraEleWallList;
        }


        private static DataAccessLayer.DataTypes.Document GetDbDocFromDbModelNumber(Document doc, DocumentCollection docColl,
            string dbRef, string parValue)
        {
            DataAccessLayer.DataTypes.Document dbDoc = null;
            if (!string.IsNullOrWhiteSpace(parValue))
            {
                // SingleOrDefault returns null when no record matches and throws when more than
                // one record matches. The comparison ignores case, and a null value in the record
                // compares as an empty string.
                dbDoc = docColl.SingleOrDefault(x =>
                    x.ContainsKey(dbRef) && string.Equals(x[dbRef]?.ToString() ?? "", parValue,
                        StringComparison.InvariantCultureIgnoreCase));
            }

            return dbDoc;
        }

        
        #endregion
        /// <summary>
        /// Static lists, so their contents are shared by every caller for the life of the process.
        /// </summary>
        public static List<Material> docMaterialsList = new List<Material>();
        public static List<string> noMaterialList = new List<string>();


    }
}
