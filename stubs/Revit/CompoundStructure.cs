// Plain stand-in for the Revit API's compound structures of wall and floor types (Autodesk.Revit.DB):
// ordered layers from exterior to interior, with shell layers on each side of the core.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum MaterialFunctionAssignment
	{
		None = 0,
		Structure = 1,
		Substrate = 2,
		Insulation = 3,
		Finish1 = 4,
		Finish2 = 5,
		Membrane = 100,
		StructuralDeck = 200,
	}

	public enum ShellLayerType
	{
		Exterior = 0,
		Interior = 1,
	}

	public enum CompoundStructureError
	{
		NegativeWidth,
		MembraneWithWidth,
		ZeroWidthLayer,
		NoCoreLayer,
		TooManyShellLayers,
		StructuralMaterialOutOfRange,
	}

	public class CompoundStructureLayer
	{
		public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
		{
			Width = width;
			Function = function;
			MaterialId = materialId;
		}

		/// <summary>
		/// In feet, Revit's internal length unit.
		/// </summary>
		public double Width { get; set; }
		public MaterialFunctionAssignment Function { get; set; }
		public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;

		internal CompoundStructureLayer Copy() => new CompoundStructureLayer(Width, Function, MaterialId);
	}

	public class CompoundStructure
	{
		private List<CompoundStructureLayer> _layers;
		private readonly int[] _shells = new int[2];
		private readonly HashSet<int> _wrapping = new HashSet<int>();

		private CompoundStructure(IEnumerable<CompoundStructureLayer> layers) { _layers = layers.Select(l => l.Copy()).ToList(); }

		public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers) => new CompoundStructure(layers);

		/// <summary>
		/// Index of the layer whose material gives the structure's structural material; -1 for none.
		/// </summary>
		public int StructuralMaterialIndex { get; set; } = -1;

		public IList<CompoundStructureLayer> GetLayers() => _layers.Select(l => l.Copy()).ToList();

		public double GetWidth() => _layers.Sum(l => l.Width);

		public int GetNumberOfShellLayers(ShellLayerType shellLayerType) => _shells[(int)shellLayerType];

		public void SetNumberOfShellLayers(ShellLayerType shellLayerType, int numLayers) => _shells[(int)shellLayerType] = numLayers;

		public bool ParticipatesInWrapping(int layerIdx) => _wrapping.Contains(layerIdx);

		public void SetParticipatesInWrapping(int layerIdx, bool participates)
		{
			if (participates) _wrapping.Add(layerIdx);
			else _wrapping.Remove(layerIdx);
		}

		/// <summary>
		/// A valid structure has a core, no layer of negative width, membranes of zero width and
		/// every other layer wider than zero; errors are keyed by layer index (-1 for the whole).
		/// </summary>
		public bool IsValid(Document document, out IDictionary<int, CompoundStructureError> errMap, out IDictionary<int, int> twoLayerErrorsMap)
		{
			errMap = new Dictionary<int, CompoundStructureError>();
			twoLayerErrorsMap = new Dictionary<int, int>();
			for (var i = 0; i < _layers.Count; i++)
			{
				var layer = _layers[i];
				if (layer.Width < 0) errMap[i] = CompoundStructureError.NegativeWidth;
				else if (layer.Function == MaterialFunctionAssignment.Membrane && layer.Width > 0) errMap[i] = CompoundStructureError.MembraneWithWidth;
				else if (layer.Function != MaterialFunctionAssignment.Membrane && layer.Width == 0) errMap[i] = CompoundStructureError.ZeroWidthLayer;
			}

			if (_shells.Sum() > _layers.Count) errMap[-1] = CompoundStructureError.TooManyShellLayers;
			else if (_shells.Sum() == _layers.Count) errMap[-1] = CompoundStructureError.NoCoreLayer;
			if (StructuralMaterialIndex >= _layers.Count) errMap[StructuralMaterialIndex] = CompoundStructureError.StructuralMaterialOutOfRange;
			return errMap.Count == 0;
		}

		internal CompoundStructure Copy()
		{
			var copy = new CompoundStructure(_layers) { StructuralMaterialIndex = StructuralMaterialIndex };
			_shells.CopyTo(copy._shells, 0);
			copy._wrapping.UnionWith(_wrapping);
			return copy;
		}
	}
}
