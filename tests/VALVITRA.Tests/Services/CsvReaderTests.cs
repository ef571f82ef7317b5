using System.IO;
using System.Linq;
using System.Text;
using LINQtoCSV;
using SelveNia.Services.Data.Csv;
using Xunit;

namespace VALVITRA.Tests.Services
{
	public class CsvReaderTests
	{
		public class Panel
		{
			[CsvColumn(Name = "Panel name", FieldIndex = 1)]
			public string Name { get; set; }

			[CsvColumn(Name = "Width", FieldIndex = 2)]
			public double Width { get; set; }

			[CsvColumn(Name = "Count", FieldIndex = 3)]
			public int? Count { get; set; }
		}

		private static StreamReader Reader(string text) => new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));

		[Fact]
		public void ReadsAFileByHeaderNames()
		{
			var path = Path.GetTempFileName();
			// The header order differs from FieldIndex, so columns must be matched by header name.
			// The empty Count becomes null.
			File.WriteAllText(path, "Count,Panel name,Width\r\n4,Board A,1.5\r\n,Board B,2\r\n");

			var panels = CsvReader.ReadCsv<Panel>(path, ',', true).ToList();

			Assert.Equal(2, panels.Count);
			Assert.Equal("Board A", panels[0].Name);
			Assert.Equal(1.5, panels[0].Width);
			Assert.Equal(4, panels[0].Count);
			Assert.Null(panels[1].Count);
			File.Delete(path);
		}

		[Fact]
		public void ReadsAStreamByColumnAttributesWithSemicolonsAndQuotedSeparators()
		{
			// Without a header, columns follow FieldIndex. A quoted field keeps its separator and
			// turns doubled quotes into one, and the last line has no line break.
			var panels = CsvReader.ReadCsv<Panel>(Reader("\"Board; \"\"A\"\"\";0.5;3\nBoard B;2;1"), ';').ToList();

			Assert.Equal("Board; \"A\"", panels[0].Name);
			Assert.Equal(0.5, panels[0].Width);
			Assert.Equal(3, panels[0].Count);
			Assert.Equal("Board B", panels[1].Name);
		}
	}
}
