// Stand-in for the robot controller: a module of the controller link, its text and the symbols
// read from it. It answers from the in-memory controller (VirtualController).
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// A module of a task. Only the calls that need the module's text require it to exist; the
	/// calls that take a URL accept any URL of the controller.
	/// </summary>
	public class Module : IDisposable
	{
		/// <summary>Opens a module.</summary>
		public Module(ModuleInfo info)
		{
			Info = info;
		}

		/// <summary>Gets the info of the module.</summary>
		public ModuleInfo Info { get; }

		private ControllerModule Own
		{
			get { return VirtualController.ModuleOf(Info); }
		}

		/// <summary>The text of a range; "" for no position.</summary>
		public string GetText(TextPos position)
		{
			if (position == TextPos.Empty)
				return string.Empty;
			int start, end;
			Own.Range(position, out start, out end);
			return Own.Text.Substring(start, end - start);
		}

		/// <summary>The rows from startRow to endRow, joined by "\n".</summary>
		public string GetText(int startRow, int endRow)
		{
			ControllerModule mod = Own;
			return string.Join("\n", Enumerable.Range(startRow, Math.Max(endRow - startRow + 1, 0)).Select(mod.Line));
		}

		/// <summary>
		/// Changes the text: Insert and Replace put the text in place of the range, BeforeAll right
		/// after its end. A READONLY or VIEWONLY module refuses unless the mode is NoCheck.
		/// </summary>
		public void SetText(TextPos position, string text, ReplaceMode mode, QueryMode queryMode)
		{
			ControllerModule mod = Own;
			if (mod.ReadOnly && queryMode != QueryMode.NoCheck)
				throw VirtualController.Error(ReturnCodeRobAPI.ErrReadOnly, "The module is read-only: " + Info.Url);
			int start, end;
			mod.Range(position, out start, out end);
			if (mode == ReplaceMode.BeforeAll)
				start = end;
			VirtualController.ChangeText(mod, mod.Text.Substring(0, start) + text + mod.Text.Substring(end));
		}

		/// <summary>
		/// Where a data is declared: from its first keyword to its ';', and its initial value (all
		/// zero when it has none).
		/// </summary>
		public void GetSymbolDeclaration(string url, out TextPos declaration, out TextPos value)
		{
			Sym data = VirtualController.Find(url);
			if (!data.IsData)
				throw VirtualController.Error(ReturnCodeRobAPI.ErrSymbolNotFound, "Not a data: " + url);
			declaration = data.Module.Pos(data.DeclStart, data.DeclEnd);
			value = data.ValueStart >= 0 ? data.Module.Pos(data.ValueStart, data.ValueEnd) : TextPos.Empty;
		}

		/// <summary>
		/// The range from the first to the last data declaration of a module or routine, or the
		/// empty insertion point at the end of its header row when it has none.
		/// </summary>
		public void GetObjectListExt(string blockUrl, RobObjectListType listType, out TextPos position)
		{
			ControllerModule mod = VirtualController.FindModule(blockUrl);
			string[] parts = VirtualController.Relative(blockUrl).Split('/');
			if (mod == null || parts.Length > 4)
				throw VirtualController.Error(ReturnCodeRobAPI.ErrSymbolNotFound, "Unknown block: " + blockUrl);
			Sym routine = parts.Length == 4 ? VirtualController.Find(blockUrl) : null;
			Sym[] data = mod.Symbols.Where(s => s.IsData && s.Routine == routine).ToArray();
			if (data.Length > 0)
			{
				position = mod.Pos(data[0].DeclStart, data[data.Length - 1].DeclEnd);
				return;
			}
			int row = routine == null ? mod.HeaderRow : routine.FirstRow;
			int length = mod.Line(row).Length;
			position = new TextPos(row, length + 1, row, length);
		}

		/// <summary>
		/// A declaration template "VAR type typeN := ;" with the smallest N whose name is free in
		/// the task.
		/// </summary>
		public string GenerateDataTypeTemplate(string typeName, TextPos position)
		{
			ControllerModule mod = Own;
			if (VirtualController.ResolveType(typeName, mod) == null)
				throw VirtualController.Error(ReturnCodeRobAPI.ErrSymbolNotFound, "Unknown type: " + typeName);
			int n = 1;
			while (mod.Task.Modules.SelectMany(m => m.Symbols).Any(s => string.Equals(s.Name, typeName + n, StringComparison.OrdinalIgnoreCase)))
				n++;
			return string.Format("VAR {0} {0}{1} := ;", typeName, n);
		}

		/// <summary>The components of a record, last first.</summary>
		public SymbolInfo[] GetRecordComponents(string recordUrl)
		{
			Sym record = VirtualController.Find(recordUrl);
			return record.Components.AsEnumerable().Reverse().Select(c => new SymbolInfo(c.Name, c.Url, SymbolType.RecordComponent)).ToArray();
		}

		/// <summary>The kind and type of the symbol at a URL.</summary>
		public SymbolData GetSymbolProperties(string url)
		{
			return VirtualController.Properties(VirtualController.Find(url));
		}

		/// <summary>
		/// Whether a value is a literal of a type (or an array of it); otherwise the path of the
		/// first part that is not, e.g. ".trans.x".
		/// </summary>
		public ValidationStatus ValidateData(string dataType, string value, out string component)
		{
			Sym type = VirtualController.ResolveType(dataType, Own);
			RValue v = RapidValues.Parse(value);
			component = string.Empty;
			if (type == null || v == null)
				return ValidationStatus.InvalidValue;
			string bad = RapidValues.Check(v, type, new int[0], string.Empty);
			if (bad != null && !IsArrayOf(v, type))
			{
				component = bad;
				return ValidationStatus.InvalidValue;
			}
			return ValidationStatus.Ok;
		}

		private static bool IsArrayOf(RValue v, Sym type)
		{
			return v.Items != null && v.Items.Count > 0 && v.Items.All(i => RapidValues.Check(i, type, new int[0], string.Empty) == null || IsArrayOf(i, type));
		}

		/// <summary>Releases the module.</summary>
		public void Dispose()
		{
		}
	}
}
