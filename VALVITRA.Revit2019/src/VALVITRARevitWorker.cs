/*
 * Carries out worker requests against the active Revit document: inserting or saving wall and
 * floor types built from a database record, listing wall and ceiling types as objects or strings,
 * and selecting walls by name. Each entry point first runs its base call, then takes the active
 * document from RevitUIApp and stops with a message if none is open. Element data arrives through
 * getDataFunc as a dynamic dictionary and Program turns it into a Revit element, while type
 * creation, drawing and lookups go to Command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using SelveNia.Adapter.R2022;
using SelveNia.Adapter.R2022.Helpers;
using SelveNia.Adapter.R2022.Worker;
using SelveNia.Services.Communications;
using VALVITRA.Revit2019.Worker.ReadDB;
using Autodesk.Revit.DB;
using VALVITRA.GlobalsForRevit;
using VALVITRA.DataAccessLayer;
using VALVITRA.DataAccessLayer.DataTypes;
using Newtonsoft.Json;
using Document = Autodesk.Revit.DB.Document;

namespace VALVITRA.Revit2019
{
    public class VALVITRARevitWorker : RevitWorker
    {
        public override void DoWork(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, Dictionary<string, string> additionalData)
        {
            base.DoWork(uiApp, action, getDataFunc, additionalData);
            // RevitUIApp is read here, after the base call, instead of the uiApp parameter; when
            // no UI document is active, ActiveDocument keeps whatever value it already had.
            if (RevitUIApp.ActiveUIDocument != null)
            {
                ActiveDocument = RevitUIApp.ActiveUIDocument.Document;
            }
            if (ActiveDocument == null)
            {
                DisplayErrorMessage("You must have a project open to add an element.");
                return;
            }
            UIApplication uiapp = RevitUIApp;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;

            // The Dictionary member is bound dynamically, so if it is missing the failure comes
            // only at run time.
            dynamic revitData = getDataFunc();
            var revitElement = Program.ConvertDbObjectToRevitElement(revitData.Dictionary);

            if (RevitAction.Insert.Equals(action))
            {
                // The replacement map stays empty when no additional data is sent; when
                // additionalData is present it must hold the materialReplacements key with a JSON
                // object of string pairs, or the indexer throws KeyNotFoundException.
                Dictionary<string, string> dicOfMaterials = new Dictionary<string, string>();
                if (additionalData != null)
                {
                    dicOfMaterials = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
                }

                // Insert builds the type and then places an element of it; a null type from
                // Command skips drawing. Only the floor path receives the material replacements.
                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Wall)
                {
                    var newWallType = Command.CreateRevitWallType(uiapp, uidoc, doc, revitElement);
                    if (newWallType != null)
                        Command.DrawWallInProject(uiapp, uidoc, doc, newWallType);
                }

                // The two checks are separate ifs, so an element of any other type falls through
                // with nothing done.
                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Floor)
                {
                    FloorType newFloorType = Command.CreateRevitFloorType(uiapp, uidoc, doc, revitElement, dicOfMaterials);
                    if (newFloorType != null)
                        Command.DrawFloorInProject(uiapp, uidoc, doc, newFloorType);
                }

            }
            else if (RevitAction.Save.Equals(action))
            {
                // Save uses the same material rules as Insert but only calls the type-creation
                // methods and places nothing in the model.
                Dictionary<string, string> dicOfMaterials = new Dictionary<string, string>();
                if (additionalData != null)
                {
                    dicOfMaterials = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
                }
                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Wall)
                {
                    Command.CreateRevitWallType(uiapp, uidoc, doc, revitElement);
                }

                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Floor)
                {
                    Command.CreateRevitFloorType(uiapp, uidoc, doc, revitElement, dicOfMaterials);
                }
            }

        }
        /// <summary>
        /// Returns null, after a message, when no project is open; otherwise the database types
        /// read through ConnectionString go to Command with the field pair Revit_FamilyTypeName and
        /// Family Type Name.
        /// </summary>
        public override List<ValvitraEle> DoGetMaterials(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, string additionalData)
        {
            base.DoGetMaterials(uiApp, action, getDataFunc, additionalData);
            if (RevitUIApp.ActiveUIDocument != null)
            {
                ActiveDocument = RevitUIApp.ActiveUIDocument.Document;
            }
            if (ActiveDocument == null)
            {
                DisplayErrorMessage("You must have a project open to add an element.");
                return null;
            }
            Document doc = RevitUIApp.ActiveUIDocument.Document;
            var repo = new Repository();
            repo._connectionString = ConnectionString;
            var docCollCeiling = repo.GetCeilingTypes();
            var docCollWall = repo.GetWallTypes();
            // Wall types go in before ceiling types, and both Command calls get the same combined
            // collection, differing only in the boolean flag.
            DocumentCollection docCollAll = new DocumentCollection();
            docCollAll.AddRange(docCollWall);
            docCollAll.AddRange(docCollCeiling);
            var nameDb = "Revit_FamilyTypeName";
            var nameRevit = "Family Type Name";
            var listOfMaterialsInUseWall = Command.GetAllItemsToValvitraEleList(doc, nameRevit, nameDb, docCollAll, true); //go grab them types
            var listOfMaterialsInUseFloor = Command.GetAllItemsToValvitraEleList(doc, nameRevit, nameDb, docCollAll, false); //go grab them types
            // The second list is appended onto the first, so results of the true call come first
            // and the false call's results follow.
            listOfMaterialsInUseWall.AddRange(listOfMaterialsInUseFloor); //put them together and return
            return listOfMaterialsInUseWall;
        }

        /// <summary>
        /// Same lookup and ordering as DoGetMaterials, but Command returns strings.
        /// </summary>
        public override List<String> DoGetStringMaterials(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, string additionalData)
        {
            base.DoGetStringMaterials(uiApp, action, getDataFunc, additionalData);
            if (RevitUIApp.ActiveUIDocument != null)
            {
                ActiveDocument = RevitUIApp.ActiveUIDocument.Document;
            }
            if (ActiveDocument == null)
            {
                DisplayErrorMessage("You must have a project open to add an element.");
                return null;
            }

            Document doc = RevitUIApp.ActiveUIDocument.Document;
            var repo = new Repository();
            repo._connectionString = ConnectionString;
            var docCollCeiling = repo.GetCeilingTypes();
            var docCollWall = repo.GetWallTypes();
            DocumentCollection docCollAll = new DocumentCollection();
            docCollAll.AddRange(docCollWall);
            docCollAll.AddRange(docCollCeiling);
            var nameDb = "Revit_FamilyTypeName";
            var nameRevit = "Family Type Name";
            var listOfMaterialsInUseWall = Command.GetAllItemsInUseToStringList(doc, nameRevit, nameDb, docCollAll, true); //go grab them types
            var listOfMaterialsInUseFloor = Command.GetAllItemsInUseToStringList(doc, nameRevit, nameDb, docCollAll, false); //go grab them types
            listOfMaterialsInUseWall.AddRange(listOfMaterialsInUseFloor); //put them together and return
            return listOfMaterialsInUseWall;
        }

        public override void SelectElementsInRevit(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, Dictionary<string,string> additionalData)
        {
            base.DoWork(uiApp, action, getDataFunc, additionalData);
            if (RevitUIApp.ActiveUIDocument != null)
            {
                ActiveDocument = RevitUIApp.ActiveUIDocument.Document;
            }
            if (ActiveDocument == null)
            {
                DisplayErrorMessage("You must have a project open to add an element.");
                return;
            }
            UIApplication uiapp = RevitUIApp;
            UIDocument uidoc = uiapp.ActiveUIDocument;

            // Only Wall instances are collected, so other elements with a matching name are never
            // selected.
            FilteredElementCollector collector = new FilteredElementCollector(uidoc.Document).OfClass(typeof(Wall));
            object obj;
            // The value under ElementToSelect must be an ElementFromRevit: any other type makes
            // the cast throw, and a missing key leaves obj null, so the name filter throws when it
            // runs.
            getDataFunc().Dictionary.TryGetValue("ElementToSelect", out obj);
            ElementFromRevit elementToSelect = (ElementFromRevit)obj;
            // Names must match exactly, with case, and the lazy query is evaluated by ToList
            // below.
            IEnumerable<Element> matchingWalls = collector.Where(x => x.Name == elementToSelect.WallName);
            if (matchingWalls != null)
            {
                var listIds = matchingWalls.Select(x => x.Id).ToList();
                // The matching ids replace whatever was selected before.
                uidoc.Selection.SetElementIds(listIds);

            }
        }

        public override string DoGet(UIApplication uiApp, RevitAction action)
        {
            base.DoGet(uiApp, action);
            return null;
        }



        private void AddElement()
        {
        }

        /// <summary>
        /// All three entry points show this under the fixed title Unable to add element when no
        /// project is open.
        /// </summary>
        private void DisplayErrorMessage(string message)
        {
            AppBase.ShowTaskMessage("Unable to add element", message, "");
        }



    }
}
