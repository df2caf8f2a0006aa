// Stands in for Zeta.EnterpriseLibrary.Common (Zeta.EnterpriseLibrary is served by no package registry).
using System;
using System.Globalization;
using System.Text;

namespace Zeta.EnterpriseLibrary.Common
{
	/// <summary>
	/// Parses text with the invariant culture; null, empty or bad text gives the fallback.
	/// </summary>
	public static class ConvertHelper
	{
		public static int ToInt32(string value)
		{
			return ToInt32(value, 0);
		}

		public static int ToInt32(string value, int fallBackValue)
		{
			int result;
			return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : fallBackValue;
		}

		public static long ToInt64(string value)
		{
			long result;
			return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
		}
	}

	/// <summary>
	/// An object that describes itself as text for the log.
	/// </summary>
	public interface IDumpable
	{
		string Dump();
		string Dump(int indentLevel, bool deep);
	}

	/// <summary>
	/// Builds a dump: the type's name, then one indented "name: value" line each.
	/// </summary>
	public class DumpBuilder
	{
		private readonly StringBuilder _text = new StringBuilder();
		private readonly int _indentLevel;

		public DumpBuilder(int indentLevel, bool deep, Type type)
		{
			_indentLevel = indentLevel;
			_text.Append(new string('\t', indentLevel)).Append(type.Name);
		}

		public void AddLine(string name, object value)
		{
			_text.AppendLine().Append(new string('\t', _indentLevel + 1)).Append(name).Append(": ").Append(value);
		}

		public override string ToString()
		{
			return _text.ToString();
		}
	}
}
