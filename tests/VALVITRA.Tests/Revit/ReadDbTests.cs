using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LiteDB;
using Newtonsoft.Json;
using VALVITRA.Revit2019.Worker.ReadDB;
using Xunit;
using static VALVITRA.Tests.Revit.RevitProject;
using Boundary = VALVITRA.Revit2019.Worker.ReadDB.Program.RevitData.WallBoundary;

namespace VALVITRA.Tests.Revit
{
	public class ReadDbTests
	{
		[Fact]
		public void ARecordBecomesAnElementWithFractionsMembranesBoundariesAndNoWovenLayers()
		{
			// A seventh layer is added after the woven mesh to check how a layer following a
			// dropped one is numbered and placed.
			var record = Record("VALVITRA Wall 100", true, WallLayers.Concat(new[] { Layer("1 1/2\"", "Structure [1]", "VALVITRA H-Stud", description: "Shaft h-studs") }).ToArray());
			var element = Program.ConvertDbObjectToRevitElement(record);

			Assert.Equal(Program.RevitData.RevitElementType.Wall, element.RevitElementType);
			// SystemName comes from Model, not from the family type name.
			Assert.Equal("M-VALVITRA Wall 100", element.SystemName);
			Assert.Equal("50", element.ParameterList["STC Rating"]);
			// The layer JSON is parsed into LayerList and is not kept as a parameter.
			Assert.False(element.ParameterList.ContainsKey("RevitLayers"));
			var layers = element.LayerList;
			// The 1/2" woven mesh layer is dropped, so seven inputs give six layers. Fractions
			// parse to decimals: "3 5/8" gives 3.625.
			Assert.Equal(new[] { 0.625, 0, 3.625, 3.625, 0.625, 1.5 }, layers.Select(l => l.Thickness).ToArray());
			// Layer numbers are dense after the drop, with no gap where the mesh was.
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, layers.Select(l => l.LayerNumber).ToArray());
			// Each running dimension is the sum of the thicknesses before it: 0.625 + 0 + 3.625 =
			// 4.25, and so on up to 8.5.
			Assert.Equal(new[] { 0, 0.625, 0.625, 4.25, 7.875, 8.5 }, layers.Select(l => l.WallThicknessRunningDimension).ToArray());
			Assert.Equal(new[] { false, true, false, false, false, true }, layers.Select(l => l.IsLayerMembraneLayer).ToArray());
			Assert.Equal("Membrane Layer", layers[5].Function);
			// Only core layers give a boundary. Layers before the core come out Exterior and
			// layers after it Interior.
			Assert.Equal(new[] { Boundary.Exterior, Boundary.Exterior, Boundary.Core, Boundary.Core, Boundary.Interior, Boundary.Interior }, layers.Select(l => l.WallBoundaryLayer).ToArray());

			record["IsWall"] = "False";
			record.Remove("Revit_FamilyTypeName");
			// "False" gives a floor even without a family type name.
			Assert.Equal(Program.RevitData.RevitElementType.Floor, Program.ConvertDbObjectToRevitElement(record).RevitElementType);
			record["IsWall"] = "yes";
			// IsWall must parse as a bool, so "yes" throws.
			Assert.Throws<System.FormatException>(() => Program.ConvertDbObjectToRevitElement(record));

			var culture = CultureInfo.CurrentCulture;
			// A comma-decimal culture must not change how "0.5" is read.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(0.5, Program.ConvertDbObjectToRevitElement(Record("Decimal", true, Layer("0.5\"", "Structure [1]", "VALVITRA Steel Stud", "Core"))).LayerList[0].Thickness);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ARawLiteDbRecordIsAlwaysAWallWithLayersUnderAnIntegerKey()
		{
			var layers = LiteDB.JsonSerializer.Deserialize(JsonConvert.SerializeObject(FloorLayers));
			// The layers sit under the key "0". Other keys, including "-1", stay as parameters.
			var element = Program.ConvertRawDbObjectToRevitElement(new BsonDocument { ["Revit_FamilyTypeName"] = "VALVITRA Floor 10", ["Model"] = "F-10", ["-1"] = "kept", ["0"] = layers });

			Assert.Equal(Program.RevitData.RevitElementType.Wall, element.RevitElementType);
			Assert.Equal("VALVITRA Floor 10", element.RevitFamilyTypeName);
			Assert.Equal("F-10", element.SystemName);
			Assert.Equal("kept", element.ParameterList["-1"]);
			Assert.False(element.ParameterList.ContainsKey("0"));
			Assert.Equal(new[] { 1.5, 0.625 }, element.LayerList.Select(l => l.Thickness).ToArray());
			// A layer without a boundary that follows the core comes out Interior.
			Assert.Equal(new[] { Boundary.Core, Boundary.Interior }, element.LayerList.Select(l => l.WallBoundaryLayer).ToArray());
		}
	}
}
