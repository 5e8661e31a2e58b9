// Stand-in for the robot controller: one in-memory controller, loaded from a folder of RAPID
// modules (each subfolder a task, each *.mod or *.sys file a module). It answers what the
// controller link (Rapid, Task, Module, CmdServer) asks, computed from the loaded text. Nothing
// is written back to the files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// The in-memory controller that stands in for the robot controller.
	/// </summary>
	public static class VirtualController
	{
		#region Built-in types
		private static readonly string[] AtomicTypes = { "num", "dnum", "bool", "string" };

		private const string BuiltinText =
			"MODULE BASE_SYS(SYSMODULE)\n" +
			"ALIAS num byte;\n" +
			"RECORD pos num x; num y; num z; ENDRECORD\n" +
			"RECORD orient num q1; num q2; num q3; num q4; ENDRECORD\n" +
			"RECORD pose pos trans; orient rot; ENDRECORD\n" +
			"RECORD confdata num cf1; num cf4; num cf6; num cfx; ENDRECORD\n" +
			"RECORD extjoint num eax_a; num eax_b; num eax_c; num eax_d; num eax_e; num eax_f; ENDRECORD\n" +
			"RECORD robtarget pos trans; orient rot; confdata robconf; extjoint extax; ENDRECORD\n" +
			"RECORD loaddata num mass; pos cog; orient aom; num ix; num iy; num iz; ENDRECORD\n" +
			"RECORD tooldata bool robhold; pose tframe; loaddata tload; ENDRECORD\n" +
			"RECORD wobjdata bool robhold; bool ufprog; string ufmec; pose uframe; pose oframe; ENDRECORD\n" +
			"ENDMODULE\n";
		#endregion

		#region State
		private static readonly ControllerModule _builtins = CreateBuiltins();
		private static List<ControllerTask> _tasks = new List<ControllerTask>();
		private static Dictionary<string, Sym> _byUrl = new Dictionary<string, Sym>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The longest value text that one transfer carries; a longer one fails with
		/// ErrBufferOverflow.
		/// </summary>
		public static int MaxTransferLength = 1 << 20;

		private static ControllerModule CreateBuiltins()
		{
			ControllerModule mod = new ControllerModule { Url = "RAPID", ReadOnly = true };
			mod.SetText(BuiltinText);
			RapidReader.Read(mod, "RAPID");
			mod.Symbols.InsertRange(0, AtomicTypes.Select(t => new Sym { Kind = SymKind.Atomic, Name = t, ParentUrl = "RAPID", Url = "RAPID/" + t }));
			return mod;
		}

		/// <summary>
		/// Replaces the controller by the one in a folder: each subfolder is a task (sorted by
		/// name, the first is the default task), each *.mod or *.sys file in it a module.
		/// </summary>
		/// <param name="folder">The controller folder.</param>
		public static void Load(string folder)
		{
			List<ControllerTask> tasks = new List<ControllerTask>();
			foreach (string dir in Directory.GetDirectories(folder).OrderBy(d => Path.GetFileName(d), StringComparer.OrdinalIgnoreCase))
			{
				ControllerTask task = new ControllerTask { Name = Path.GetFileName(dir) };
				IEnumerable<string> files = Directory.GetFiles(dir).Where(f => f.EndsWith(".mod", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".sys", StringComparison.OrdinalIgnoreCase));
				foreach (string file in files.OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase))
				{
					ControllerModule mod = new ControllerModule { Task = task };
					mod.SetText(File.ReadAllText(file).Replace("\r\n", "\n"));
					task.Modules.Add(mod);
				}
				tasks.Add(task);
			}
			_tasks = tasks;
			foreach (ControllerModule mod in tasks.SelectMany(t => t.Modules))
				RapidReader.Read(mod, "RAPID/" + mod.Task.Name);
			Reindex();
			foreach (Sym data in AllSymbols().Where(s => s.IsData))
				data.Current = InitialValue(data);
		}
		#endregion

		#region Lookups
		internal static List<ControllerTask> Tasks
		{
			get { return _tasks; }
		}

		internal static GeneralException Error(ReturnCodeRobAPI code, string message)
		{
			return new GeneralException(message, (int)code);
		}

		private static void Reindex()
		{
			Dictionary<string, Sym> byUrl = new Dictionary<string, Sym>(StringComparer.OrdinalIgnoreCase);
			foreach (Sym sym in AllSymbols())
				byUrl.TryAdd(sym.Url, sym);
			_byUrl = byUrl;
		}

		/// <summary>Every symbol in declaration order, built-ins first.</summary>
		internal static IEnumerable<Sym> AllSymbols()
		{
			return _builtins.Symbols.Concat(_tasks.SelectMany(TaskSymbols));
		}

		private static IEnumerable<Sym> TaskSymbols(ControllerTask task)
		{
			return task.Modules.SelectMany(m => m.Symbols);
		}

		/// <summary>
		/// The part of a URL from "RAPID" on, without a trailing index; "" stands for "RAPID".
		/// </summary>
		internal static string Relative(string url, out int[] index)
		{
			index = new int[0];
			url = url ?? string.Empty;
			int mark = url.IndexOf("RAPID", StringComparison.Ordinal);
			url = mark == -1 ? (url.Trim('/').Length == 0 ? "RAPID" : url) : url.Substring(mark);
			url = url.TrimEnd('/');
			int brace = url.IndexOf('{');
			if (brace != -1 && url.EndsWith("}"))
			{
				index = url.Substring(brace + 1, url.Length - brace - 2).Split(',')
					.Select(n => int.Parse(n.Trim(), CultureInfo.InvariantCulture)).ToArray();
				url = url.Substring(0, brace);
			}
			return url;
		}

		internal static string Relative(string url)
		{
			int[] index;
			return Relative(url, out index);
		}

		/// <summary>The symbol at a URL (an index on it is ignored); unknown URLs fail.</summary>
		internal static Sym Find(string url)
		{
			Sym sym;
			if (!_byUrl.TryGetValue(Relative(url), out sym))
				throw Error(ReturnCodeRobAPI.ErrSymbolNotFound, "Unknown symbol: " + url);
			return sym;
		}

		internal static ControllerTask FindTask(string name)
		{
			return _tasks.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The module named in a URL ("RAPID/task/module/..."), or null.</summary>
		internal static ControllerModule FindModule(string url)
		{
			string[] parts = Relative(url).Split('/');
			ControllerTask task = parts.Length > 2 ? FindTask(parts[1]) : null;
			return task == null ? null : task.Modules.FirstOrDefault(m => string.Equals(m.Name, parts[2], StringComparison.OrdinalIgnoreCase));
		}

		internal static ControllerModule ModuleOf(ModuleInfo info)
		{
			ControllerModule mod = FindModule(info.Url);
			if (mod == null)
				throw Error(ReturnCodeRobAPI.ErrSymbolNotFound, "Unknown module: " + info.Url);
			return mod;
		}

		/// <summary>
		/// A type by name as seen from a module: the module's own types, the task's global types,
		/// then the built-ins.
		/// </summary>
		internal static Sym ResolveType(string name, ControllerModule scope)
		{
			Func<Sym, bool> named = s => s.IsType && s.Routine == null && string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase);
			Sym found = null;
			if (scope != null && scope.Task != null)
			{
				found = scope.Symbols.FirstOrDefault(named)
					?? scope.Task.Modules.Where(m => m != scope).SelectMany(m => m.Symbols).FirstOrDefault(s => !s.Local && named(s));
			}
			return found ?? _builtins.Symbols.FirstOrDefault(named);
		}

		/// <summary>The atomic or record type that a type stands for, following aliases.</summary>
		internal static Sym BaseType(Sym type)
		{
			for (int hops = 0; type != null && type.Kind == SymKind.Alias && hops < 16; hops++)
				type = ResolveType(type.TypeName, type.Module);
			return type != null && type.Kind != SymKind.Alias ? type : null;
		}

		private static Sym TypeOf(Sym sym)
		{
			return sym.TypeName.Length == 0 ? null : ResolveType(sym.TypeName, sym.Module);
		}
		#endregion

		#region Properties
		/// <summary>The kind that searches report, in the order of SymKind.</summary>
		private static readonly SymbolType[] ReportedTypes = { SymbolType.ALIAS, SymbolType.ALIAS, SymbolType.RECORD,
			SymbolType.RecordComponent, SymbolType.Variable, SymbolType.Persistent, SymbolType.Constant, SymbolType.ROUTINE, SymbolType.Parameter };

		internal static SymbolType ReportedType(Sym sym)
		{
			return ReportedTypes[(int)sym.Kind];
		}

		/// <summary>The symbol with its properties, as the controller reports them.</summary>
		internal static RobSymbolDynamic Dynamic(Sym sym)
		{
			RobSymbolDynamic d = new RobSymbolDynamic { Name = sym.Name, Url = sym.Url, Type = ReportedType(sym) };
			Sym type = TypeOf(sym);
			d.NameOfDataType = type != null ? type.Name : sym.TypeName;
			d.UrlOfDataType = type != null ? type.Url : string.Empty;
			switch (sym.Kind)
			{
				case SymKind.Atomic:
				case SymKind.Record:
					d.NameOfDataType = sym.Name;
					d.UrlOfDataType = string.Empty;
					d.Prop2 = 1;
					break;
				case SymKind.Alias:
					d.Prop2 = 1;
					break;
				case SymKind.Routine:
					if (sym.TypeName.Length == 0)
						d.NameOfDataType = "N/A";
					break;
				case SymKind.Param:
					d.Prop4 = sym.ParamRank;
					break;
				case SymKind.Component:
					break;
				default:
					d.Prop2 = sym.Local ? 1 : 0;
					d.Prop3 = sym.Dims.Length;
					d.Prop4 = (int[])sym.Dims.Clone();
					d.Prop9 = sym.TaskShared ? 1 : 0;
					if (sym.Kind == SymKind.Pers)
						d.Prop6 = 1;
					else
						d.Prop7 = sym.Routine == null ? 1 : 0;
					break;
			}
			return d;
		}

		/// <summary>The symbol's kind and type as a type definition reads them.</summary>
		internal static SymbolData Properties(Sym sym)
		{
			SymbolData s = new SymbolData { ParameterNumber = sym.Params.Count };
			switch (sym.Kind)
			{
				case SymKind.Atomic: s.SymbolType = SymbolType.RapidData; break;
				case SymKind.Record: s.SymbolType = SymbolType.DataDeclaration; break;
				case SymKind.Alias: s.SymbolType = SymbolType.AliasDataDeclaration; break;
				default: s.SymbolType = ReportedType(sym); break;
			}
			Sym type = sym.Kind == SymKind.Atomic || sym.Kind == SymKind.Record ? null : TypeOf(sym);
			s.DataTypeUrl = type != null ? type.Url : string.Empty;
			return s;
		}
		#endregion

		#region Search
		/// <summary>
		/// The search rule that every search shares: the scope of the start URL, then the kinds,
		/// name and data type filters. Results are in declaration order, built-ins first.
		/// </summary>
		/// <param name="startUrl">Where the search starts ("" is "RAPID").</param>
		/// <param name="types">The kinds (none: any).</param>
		/// <param name="name">The name or regular expression (empty: any).</param>
		/// <param name="method">How the name is matched and where.</param>
		/// <param name="dataType">The data type by URL or by name (empty: any).</param>
		/// <param name="recursive">Whether the blocks under the start are searched too.</param>
		/// <param name="line">A row of the start module: only the data visible there (0: any).</param>
		/// <param name="ownTask">The task that a search made through a Task belongs to.</param>
		internal static List<Sym> Search(string startUrl, SymbolType types, string name, SymbolSearchMethod method,
			string dataType, bool recursive, int line, ControllerTask ownTask)
		{
			string start = Relative(startUrl);
			string[] parts = start.Split('/');
			ControllerTask task = parts.Length > 1 ? FindTask(parts[1]) : null;
			IEnumerable<Sym> scope;
			if (method == SymbolSearchMethod.InCurrentTask)
			{
				task = task ?? ownTask ?? _tasks.FirstOrDefault();
				scope = _builtins.Symbols.Concat(task == null ? Enumerable.Empty<Sym>() : TaskSymbols(task));
			}
			else if (method == SymbolSearchMethod.InCurrentModule)
			{
				ControllerModule mod = FindModule(start);
				scope = mod == null ? Enumerable.Empty<Sym>() : mod.Symbols;
			}
			else if (line > 0)
				scope = VisibleAt(FindModule(start), line);
			else
				scope = Under(start, parts, task, recursive, ownTask);

			name = name ?? string.Empty;
			dataType = dataType ?? string.Empty;
			string typeUrl = dataType.Contains("/") ? Relative(dataType) : null;
			Regex regex = method == SymbolSearchMethod.SYMBOL_REGULAR_EXPRESION && name.Length > 0
				? new Regex("^(?:" + name + ")$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) : null;
			return scope.Where(s =>
				(types == SymbolType.NoSymbolType || (types & ReportedType(s)) != 0) &&
				(name.Length == 0 || (regex != null ? regex.IsMatch(s.Name) : string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))) &&
				(dataType.Length == 0 || ((s.IsData || s.Kind == SymKind.Param || s.Kind == SymKind.Component) &&
					(typeUrl != null ? string.Equals(TypeOf(s)?.Url, typeUrl, StringComparison.OrdinalIgnoreCase)
						: string.Equals(s.TypeName, dataType, StringComparison.OrdinalIgnoreCase))))).ToList();
		}

		private static IEnumerable<Sym> Under(string start, string[] parts, ControllerTask task, bool recursive, ControllerTask ownTask)
		{
			IEnumerable<Sym> builtins = _builtins.Symbols.Where(s => recursive || s.ParentUrl == "RAPID");
			if (parts[0] != "RAPID")
				return Enumerable.Empty<Sym>();
			if (parts.Length == 1)
			{
				IEnumerable<ControllerTask> tasks = !recursive ? Enumerable.Empty<ControllerTask>()
					: ownTask != null ? new[] { ownTask } : (IEnumerable<ControllerTask>)_tasks;
				return builtins.Concat(tasks.SelectMany(TaskSymbols));
			}
			if (task != null && (parts.Length == 2 || (parts.Length == 3 && parts[2] == "#SYS")))
				return parts.Length == 3 || !recursive ? builtins : builtins.Concat(TaskSymbols(task));
			return AllSymbols().Where(s => string.Equals(s.Url, start, StringComparison.OrdinalIgnoreCase)
				|| (recursive ? s.Url.StartsWith(start + "/", StringComparison.OrdinalIgnoreCase)
					: string.Equals(s.ParentUrl, start, StringComparison.OrdinalIgnoreCase)));
		}

		/// <summary>
		/// What a row of a module sees: the symbols of the routine whose text holds the row, the
		/// module's own symbols and the global symbols of the task's other modules.
		/// </summary>
		private static IEnumerable<Sym> VisibleAt(ControllerModule mod, int line)
		{
			if (mod == null)
				return Enumerable.Empty<Sym>();
			Sym routine = mod.Symbols.FirstOrDefault(s => s.Kind == SymKind.Routine && s.FirstRow <= line && line <= s.LastRow);
			return TaskSymbols(mod.Task).Where(s => s.Routine == null
				? s.Kind != SymKind.Component && (s.Module == mod || !s.Local)
				: s.Routine == routine);
		}
		#endregion

		#region Values
		private static RValue InitialValue(Sym data)
		{
			Sym type = TypeOf(data);
			if (type == null)
				return null;
			if (data.ValueStart >= 0)
			{
				RValue v = RapidValues.Parse(data.Module.Text.Substring(data.ValueStart, data.ValueEnd - data.ValueStart));
				if (v != null && RapidValues.Check(v, type, data.Dims, string.Empty) == null)
					return Strip(v);
			}
			return RapidValues.Default(type, data.Dims);
		}

		private static RValue Strip(RValue v)
		{
			return v.Items == null ? new RValue { Atom = v.Atom } : new RValue { Items = v.Items.Select(Strip).ToList() };
		}

		/// <summary>
		/// Walks a data's current value by an index: the first numbers pick array elements, any
		/// further ones record components. Gives the part, the place it stands in, its type and
		/// its array sizes.
		/// </summary>
		private static RValue Walk(Sym data, int[] index, out RValue parent, out int pos, out Sym type, out int[] dims)
		{
			if (!data.IsData || data.Current == null)
				throw Error(ReturnCodeRobAPI.ErrSymbolNotFound, "No value: " + data.Url);
			RValue node = data.Current;
			type = TypeOf(data);
			dims = data.Dims;
			parent = null;
			pos = -1;
			foreach (int i in index)
			{
				Sym record = dims.Length > 0 ? null : BaseType(type);
				if (node.Items == null || i < 1 || i > node.Items.Count || (dims.Length == 0 && (record == null || record.Kind != SymKind.Record)))
					throw Error(ReturnCodeRobAPI.ErrIndexOutOfRange, "Index outside the range: " + data.Url);
				parent = node;
				pos = i - 1;
				node = node.Items[pos];
				if (dims.Length > 0)
					dims = dims.Skip(1).ToArray();
				else
					type = ResolveType(record.Components[pos].TypeName, record.Module);
			}
			return node;
		}

		internal static void CheckTransfer(string text)
		{
			if (text.Length > MaxTransferLength)
				throw Error(ReturnCodeRobAPI.ErrBufferOverflow, "The value is too large for one transfer.");
		}

		/// <summary>The current value of a data, whole or at the index in the URL.</summary>
		internal static string GetValue(string url)
		{
			int[] index;
			Relative(url, out index);
			RValue parent;
			int pos;
			Sym type;
			int[] dims;
			string text = Walk(Find(url), index, out parent, out pos, out type, out dims).ToString();
			CheckTransfer(text);
			return text;
		}

		/// <summary>Sets the current value of a data, whole or at the index in the URL.</summary>
		internal static void SetValue(string url, string value)
		{
			CheckTransfer(value);
			int[] index;
			Relative(url, out index);
			Sym data = Find(url);
			RValue parent;
			int pos;
			Sym type;
			int[] dims;
			Walk(data, index, out parent, out pos, out type, out dims);
			RValue v = RapidValues.Parse(value);
			if (v == null || RapidValues.Check(v, type, dims, string.Empty) != null)
				throw Error(ReturnCodeRobAPI.ErrTypeMismatch, "The value is not of the type: " + value);
			if (parent == null)
				data.Current = Strip(v);
			else
				parent.Items[pos] = Strip(v);
		}
		#endregion

		#region Text changes
		/// <summary>
		/// Puts new text in a module and reads it again. A data whose declaration text is
		/// unchanged keeps its current value; a changed or new one starts again.
		/// </summary>
		internal static void ChangeText(ControllerModule mod, string text)
		{
			Dictionary<string, Sym> old = new Dictionary<string, Sym>(StringComparer.OrdinalIgnoreCase);
			foreach (Sym s in mod.Symbols.Where(s => s.IsData))
				old.TryAdd(s.Url, s);
			mod.SetText(text);
			RapidReader.Read(mod, "RAPID/" + mod.Task.Name);
			Reindex();
			foreach (Sym data in mod.Symbols.Where(s => s.IsData))
			{
				Sym before;
				data.Current = old.TryGetValue(data.Url, out before) && before.DeclText == data.DeclText ? before.Current : InitialValue(data);
			}
		}
		#endregion
	}
}
