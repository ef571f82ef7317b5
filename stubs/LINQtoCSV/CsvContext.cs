// Stand-in for the LINQtoCSV library (not served): reads CSV text (quoted fields, separators and
// line breaks inside quotes, doubled quotes) into objects, by header names or by CsvColumn attributes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace LINQtoCSV
{
	/// <summary>
	/// How a CSV file is laid out.
	/// </summary>
	public class CsvFileDescription
	{
		public char SeparatorChar { get; set; } = ',';

		public bool FirstLineHasColumnNames { get; set; } = true;

		/// <summary>
		/// When set, only properties that carry a CsvColumn attribute take values.
		/// </summary>
		public bool EnforceCsvColumnAttribute { get; set; }
	}

	/// <summary>
	/// Maps a property to a column: by Name when the file has a header, else by FieldIndex order.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class CsvColumnAttribute : Attribute
	{
		public string Name { get; set; }

		public int FieldIndex { get; set; } = int.MaxValue;
	}

	/// <summary>
	/// Reads the rows of a CSV file into objects as they are enumerated.
	/// </summary>
	public class CsvContext
	{
		public IEnumerable<T> Read<T>(string fileName, CsvFileDescription fileDescription) where T : class, new()
		{
			using (var reader = new StreamReader(fileName))
			{
				foreach (var item in Read<T>(reader, fileDescription))
				{
					yield return item;
				}
			}
		}

		public IEnumerable<T> Read<T>(StreamReader stream, CsvFileDescription fileDescription) where T : class, new()
		{
			var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanWrite)
				.Select(p => new { Property = p, Column = p.GetCustomAttribute<CsvColumnAttribute>() })
				.Where(p => p.Column != null || !fileDescription.EnforceCsvColumnAttribute)
				.ToList();
			List<PropertyInfo> columns = null;

			foreach (var row in ReadRows(stream, fileDescription.SeparatorChar))
			{
				if (columns == null && fileDescription.FirstLineHasColumnNames)
				{
					columns = row.Select(name => properties.FirstOrDefault(p =>
						string.Equals(p.Column?.Name ?? p.Property.Name, name.Trim(), StringComparison.OrdinalIgnoreCase))?.Property).ToList();
					continue;
				}

				if (columns == null)
				{
					columns = properties.OrderBy(p => p.Column?.FieldIndex ?? int.MaxValue).Select(p => p.Property).ToList();
				}

				var item = new T();
				for (var i = 0; i < row.Count && i < columns.Count; i++)
				{
					if (columns[i] != null)
					{
						columns[i].SetValue(item, ConvertField(row[i], columns[i].PropertyType));
					}
				}

				yield return item;
			}
		}

		private static object ConvertField(string field, Type type)
		{
			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (target == typeof(string))
			{
				return field;
			}

			if (string.IsNullOrWhiteSpace(field))
			{
				return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
			}

			return TypeDescriptor.GetConverter(target).ConvertFromString(null, CultureInfo.InvariantCulture, field.Trim());
		}

		private static IEnumerable<List<string>> ReadRows(TextReader reader, char separator)
		{
			var row = new List<string>();
			var field = new StringBuilder();
			var quoted = false;
			int c;

			while ((c = reader.Read()) != -1)
			{
				var ch = (char)c;
				if (quoted)
				{
					if (ch != '"')
					{
						field.Append(ch);
					}
					else if (reader.Peek() == '"')
					{
						field.Append((char)reader.Read());
					}
					else
					{
						quoted = false;
					}
				}
				else if (ch == '"')
				{
					quoted = true;
				}
				else if (ch == separator)
				{
					row.Add(field.ToString());
					field.Clear();
				}
				else if (ch == '\n' || ch == '\r')
				{
					if (ch == '\r' && reader.Peek() == '\n')
					{
						reader.Read();
					}

					if (row.Count > 0 || field.Length > 0)
					{
						row.Add(field.ToString());
						yield return row;
					}

					row = new List<string>();
					field.Clear();
				}
				else
				{
					field.Append(ch);
				}
			}

			if (row.Count > 0 || field.Length > 0)
			{
				row.Add(field.ToString());
				yield return row;
			}
		}
	}
}
