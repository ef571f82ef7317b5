/*
 * Turns stored records into RevitElement objects. Each public converter takes a record, either a
 * LiteDB BsonDocument or a plain dictionary, copies the model name into SystemName, copies every
 * entry except the layer entry into a string parameter dictionary, and deserializes the layer
 * entry's JSON into RevitLayer objects. ConvertRawJSONToRevitEleLayer then builds the ordered
 * RevitElementLayer list. It drops woven layers, parses thickness text through
 * fractionToDoubleConverter, flags membranes, tracks each layer's running offset, and labels the
 * layers outside the core as Exterior or Interior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using LiteDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Text.RegularExpressions;

using VALVITRA.DataAccessLayer.DataTypes;

namespace VALVITRA.Revit2019.Worker.ReadDB
{
    public class Program
    {

        #region ConvertRawDbObjectToRevitElement

        public static RevitElement ConvertRawDbObjectToRevitElement(BsonDocument bsonDoc)
        {
            RevitElement revitElement = new RevitElement();

            // Family Name: 
            revitElement.RevitFamilyTypeName = bsonDoc["Revit_FamilyTypeName"].AsString;
            revitElement.SystemName = bsonDoc["Model"].AsString;
            // Every record read this way is typed as Wall. Both name fields are also copied again
            // into the parameter dictionary by the loop below.
            revitElement.RevitElementType = RevitData.RevitElementType.Wall;
            Dictionary<string, string> bsonDict = new Dictionary<string, string>();
            List<RevitLayer> revitLayers = new List<RevitLayer>();
            foreach (var key in bsonDoc.Keys)
            {
                int keyValue = -1;
                // Any key that parses as an integer other than -1 is taken as the layer list, and
                // with several such keys the last one read wins. The key "-1" and every
                // non-numeric key go to the parameter dictionary.
                if (int.TryParse(key, out keyValue) && keyValue != -1)
                {
                    revitLayers = JsonConvert.DeserializeObject<List<RevitLayer>>(bsonDoc[key].ToString());
                }
                else
                {
                    // String values are stored as their text, and any other BsonValue as its
                    // ToString form.
                    bsonDict.Add(key, bsonDoc[key].IsString ? bsonDoc[key].AsString : bsonDoc[key].ToString());
                }
            }
            List<RevitElementLayer> revitElementLayer = new List<RevitElementLayer>();
            // With no layer entry, or an empty array, LayerList is an empty list rather than null.
            if (revitLayers.Any())
            {
                revitElementLayer = ConvertRawJSONToRevitEleLayer(revitLayers);
            }
            revitElement.LayerList = revitElementLayer;
            revitElement.ParameterList = bsonDict;
            return revitElement;
        }

        /// <summary>
        /// Builds the layer list in input order, numbering and offsetting only the layers it keeps.
        /// </summary>
        private static List<RevitElementLayer> ConvertRawJSONToRevitEleLayer(List<RevitLayer> revitLayers)
        {
            List<RevitElementLayer> revitElementLayers = new List<RevitElementLayer>();
            int layerCount = 0;
            // i is shared by the boundary loops below and is not reset between passes of the outer
            // loop.
            int i = 0;
            double runningThickness = 0.00;

            foreach (RevitLayer revitLayer in revitLayers)
            {
                // Layers whose description contains "woven" in any case are skipped entirely: they
                // get no number and add no thickness.
                if (revitLayer.WallLayerDescription == null || !revitLayer.WallLayerDescription.ToLower().Contains("woven"))
                {
                    RevitElementLayer Layer = new RevitElementLayer();
                    // Double quotes are stripped before parsing, so 3/4" becomes 0.75 and 1 1/2"
                    // becomes 1.5.
                    Layer.Thickness = fractionToDoubleConverter(Regex.Replace(revitLayer.Thickness, "\"", ""));
                    // The offset is the sum of the kept thicknesses before this layer; kept
                    // thicknesses 0.5, 0 and 3.5 give offsets 0, 0.5 and 0.5.
                    Layer.WallThicknessRunningDimension = runningThickness;
                    if (revitLayer.Function == "Membrane Layer")
                    {
                        Layer.Thickness = 0.0;
                    }
                    // A layer is a membrane if its thickness is zero after the override above, or
                    // if its description contains " h-studs" with the leading space. An h-stud
                    // layer keeps its parsed thickness, which still adds to the running offset.
                    if (Layer.Thickness == 0.0 || (revitLayer.WallLayerDescription != null && revitLayer.WallLayerDescription.ToLower().Contains(" h-studs")))
                    {
                        Layer.IsLayerMembraneLayer = true;
                        // This rewrites Function on the input layer itself, so the copied Function
                        // reads Membrane Layer.
                        revitLayer.Function = "Membrane Layer";
                    }
                    else
                    {
                        Layer.IsLayerMembraneLayer = false;
                    }
                    Layer.Function = revitLayer.Function;
                    Layer.Material = revitLayer.Material;
                    Layer.MaterialWallLayerDescription = revitLayer.WallLayerDescription;
                    Layer.LayerNumber = layerCount;
                    Layer.StructuralMaterial = revitLayer.StructuralMaterial;
                    Layer.Wraps = revitLayer.Wraps;

                    // Only the exact text "Core" marks a core layer; every other value starts as
                    // None and may be relabelled below.
                    if (revitLayer.WallBoundaryLayer == "Core")
                    {
                        Layer.WallBoundaryLayer = RevitData.WallBoundary.Core;
                    }
                    else
                    {
                        Layer.WallBoundaryLayer = RevitData.WallBoundary.None;
                    }

                    // A fresh object with the same values is added, so LayerName stays unset in
                    // the result.
                    revitElementLayers.Add(new RevitElementLayer()
                    {
                        Function = Layer.Function,
                        Material = Layer.Material,
                        MaterialWallLayerDescription = Layer.MaterialWallLayerDescription,
                        Thickness = Layer.Thickness,
                        WallThicknessRunningDimension = Layer.WallThicknessRunningDimension,
                        IsLayerMembraneLayer = Layer.IsLayerMembraneLayer,
                        LayerNumber = Layer.LayerNumber,
                        WallBoundaryLayer = Layer.WallBoundaryLayer,
                        StructuralMaterial = Layer.StructuralMaterial,
                        Wraps = Layer.Wraps
                    });
                    runningThickness += Layer.Thickness;
                    layerCount++;
                }
            }

            // Set WallBoundary values
            int startCoreIndex = revitElementLayers.FindIndex(x => x.WallBoundaryLayer == RevitData.WallBoundary.Core);
            int endCoreIndex = revitElementLayers.FindLastIndex(x => x.WallBoundaryLayer == RevitData.WallBoundary.Core);

            // On the first pass, indices before the first Core layer become Exterior and indices
            // after the last Core layer become Interior; later passes repeat the Interior step
            // with the same result. Non-core layers between the first and last core stay None. For
            // example, five layers with Core at 1 and 2 give Exterior, Core, Core, Interior,
            // Interior. With no Core layer both indices are -1, so every layer becomes Interior.
            foreach (RevitElementLayer revitElementLayer in revitElementLayers)
            {
                for (; i < startCoreIndex; i++)
                {
                    revitElementLayers.ElementAt(i).WallBoundaryLayer = RevitData.WallBoundary.Exterior;
                }
                i = revitElementLayers.Count() - 1;
                for (; i > endCoreIndex; i--)
                {
                    revitElementLayers.ElementAt(i).WallBoundaryLayer = RevitData.WallBoundary.Interior;
                }
            }

            return revitElementLayers;
        }
        #endregion ConvertRawDbObjectToRevitElement

        #region ConvertDbObjectToRevitElement

        /// <summary>
        /// Here Revit_FamilyTypeName is optional. Model and IsWall must be present, since the
        /// dictionary indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        public static RevitElement ConvertDbObjectToRevitElement(Dictionary<string, object> bsonDoc)
        {
            RevitElement revitElement = new RevitElement();

            // Family Name: 
            object familyTypeName; bsonDoc.TryGetValue("Revit_FamilyTypeName", out familyTypeName);
            if (familyTypeName != null) { revitElement.RevitFamilyTypeName = familyTypeName.ToString(); }
            revitElement.SystemName = bsonDoc["Model"].ToString();
            revitElement.RevitElementType = GetBsonEleType(bsonDoc["IsWall"].ToString());
            Dictionary<string, string> bsonDict = new Dictionary<string, string>();
            List<RevitLayer> revitLayers = new List<RevitLayer>();
            foreach (var key in bsonDoc.Keys)
            {
                // Only the key RevitLayers, matched without regard to case, holds the layer JSON,
                // and Json.NET parses its ToString text. All other keys, Model and IsWall
                // included, are stored as ToString text.
                if (key.Equals("RevitLayers", StringComparison.InvariantCultureIgnoreCase))
                {
                    revitLayers = JsonConvert.DeserializeObject<List<RevitLayer>>(bsonDoc[key].ToString());
                }
                else
                {
                    bsonDict.Add(key, bsonDoc[key].ToString());
                }
            }
            List<RevitElementLayer> revitElementLayer = new List<RevitElementLayer>();
            if (revitLayers.Any())
            {
                revitElementLayer = ConvertRawJSONToRevitEleLayer(revitLayers);
            }
            revitElement.LayerList = revitElementLayer;
            revitElement.ParameterList = bsonDict;
            return revitElement;
        }

        private static RevitData.RevitElementType GetBsonEleType(string isWall)
        {
            // Convert.ToBoolean accepts "True" or "False" in any case; True gives Wall, False
            // gives Floor, and any other text throws FormatException.
            if (Convert.ToBoolean(isWall))
            {
                return RevitData.RevitElementType.Wall;
            }
            else
            {
                return RevitData.RevitElementType.Floor;
            }
        }
        #endregion ConvertDbObjectToRevitElement

        #region FractionDoubleConverters

        /// <summary>
        /// Returns a number from plain decimal text or from a fraction written as n/d or whole n/d.
        /// Anything else throws FormatException, which propagates out of the converters above.
        /// </summary>
        private static Double fractionToDoubleConverter(String fraction)
        {
            double ret;
            // Thicknesses are written with a decimal point, whatever the system's culture.
            if (double.TryParse(fraction, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ret))
                return ret;

            // Get rid of extraneous whitespace: basically we want to
            // treat contiguous whitespace as a single space.
            Regex r = new Regex(@"\s\s+");
            var s = r.Replace(fraction, @" ");
            // Splitting on both space and slash turns "1 1/2" into 1, 1, 2 and "3/4" into 3, 4, so
            // "1 2" also reads as 1/2. A leading or trailing space leaves an empty piece that
            // fails to parse and ends in the FormatException.
            string[] pieces = s.Split(new char[] { ' ', '/' });

            if (pieces.Length == 2 || pieces.Length == 3)
            {
                int i, n, d;

                if (int.TryParse(pieces[0], out i) && int.TryParse(pieces[1], out n))
                {
                    // Two pieces are numerator and denominator: 3 and 4 give 0.75. The division is
                    // done in double, so a zero denominator gives infinity rather than an
                    // exception.
                    if (pieces.Length == 2)
                        return ((double)i) / n;

                    // Three pieces are whole, numerator and denominator: 1, 1, 2 give 1 + 0.5 =
                    // 1.5.
                    if (int.TryParse(pieces[2], out d))
                        return i + (((double)n) / d);
                }
            }

            throw new FormatException("Not a valid fraction.");
        }
        #endregion FractionDoubleConverters

        #region Class
        public class RevitData
        {
            public enum RevitElementType
            {
                Wall,
                Floor
            }
            /// <summary>
            /// None is what a layer gets when its boundary text is not Core; the layer conversion
            /// then relabels layers outside the core span.
            /// </summary>
            public enum WallBoundary
            {
                None,
                Exterior,
                Core,
                Interior
            }
        }

        /// <summary>
        /// Result of a conversion: the model name, the optional family type name, the element type,
        /// the ordered layers and the stored fields as text.
        /// </summary>
        public class RevitElement
        {
            /// <summary>
            /// WallType in revit
            /// </summary>
            public string SystemName { get; set; }

            /// <summary>
            /// Revit family type name
            /// </summary>
            public string RevitFamilyTypeName { get; set; }

            /// <summary>
            /// Revit element type, wall or floor
            /// </summary>
            public RevitData.RevitElementType RevitElementType { get; set; }

            /// <summary>
            /// Layers in source order, numbered from 0; empty when the record had no layers.
            /// </summary>
            public List<RevitElementLayer> LayerList { get; set; }
            /// <summary>
            /// Keyed by the record's field names, with the text form of each stored value.
            /// </summary>
            public Dictionary<string, string> ParameterList { get; set; }

            public class CompositeLayer
            {
                /// <summary>
                /// The layer functions a layer's Function text names.
                /// </summary>
                public enum FunctionType
                {
                    Structure,
                    Substrate,
                    ThermalAirLayer,
                    Finish1,
                    Finish2,
                    MembraneLayer,
                    StructuralDeck
                }
            }
        }

        public class RevitElementLayer
        {
            private RevitElementLayer revitLayer;

            public RevitElementLayer()
            {

            }

            /// <summary>
            /// Copies every property, LayerName included, into a new layer held in the private
            /// revitLayer field.
            /// </summary>
            public RevitElementLayer(RevitElementLayer revitLayer)
            {
                RevitElementLayer element = new RevitElementLayer()
                {
                    Function = revitLayer.Function,
                    Material = revitLayer.Material,
                    MaterialWallLayerDescription = revitLayer.MaterialWallLayerDescription,
                    Thickness = revitLayer.Thickness,
                    WallThicknessRunningDimension = revitLayer.WallThicknessRunningDimension,
                    IsLayerMembraneLayer = revitLayer.IsLayerMembraneLayer,
                    LayerNumber = revitLayer.LayerNumber,
                    LayerName = revitLayer.LayerName,
                    WallBoundaryLayer = revitLayer.WallBoundaryLayer,
                    StructuralMaterial = revitLayer.StructuralMaterial,
                    Wraps = revitLayer.Wraps
                };
                this.revitLayer = element;
            }

            public string Function { get; set; }
            public string Material { get; set; }
            public string MaterialWallLayerDescription { get; set; }
            public double Thickness { get; set; }
            /// <summary>
            /// Offset of this layer's start: the sum of the thicknesses of the kept layers before
            /// it.
            /// </summary>
            public double WallThicknessRunningDimension { get; set; }
            public bool IsLayerMembraneLayer { get; set; }
            public bool StructuralMaterial { get; set; }
            /// <summary>
            /// Position among kept layers, starting at 0; skipped woven layers leave no gap in the
            /// numbering.
            /// </summary>
            public int LayerNumber { get; set; }
            public string LayerName { get; set; }
            public RevitData.WallBoundary WallBoundaryLayer { get; set; }
            public bool Wraps { get; set; }
        }
        #endregion class
    }
}
