// Stand-in for the robot controller: reads RAPID module text into symbols and handles RAPID
// value texts (parse, check against a type, defaults, compact form). Part of the in-memory
// controller that VirtualController.Load fills from a folder of modules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// The kinds of symbols the stand-in reads.
	/// </summary>
	internal enum SymKind { Atomic, Alias, Record, Component, Var, Pers, Const, Routine, Param }

	/// <summary>
	/// One symbol of the stand-in: a type, a record component, a data, a routine or a parameter.
	/// </summary>
	internal sealed class Sym
	{
		public string Name;
		public string Url;
		public string ParentUrl;
		public SymKind Kind;
		/// <summary>The type as written: of a data, parameter or component, the aliased type, a FUNC's return type.</summary>
		public string TypeName = string.Empty;
		public bool Local;
		public bool TaskShared;
		public int[] Dims = new int[0];
		public int ParamRank;
		public ControllerModule Module;
		public Sym Routine;
		public List<Sym> Components = new List<Sym>();
		public List<Sym> Params = new List<Sym>();
		/// <summary>Offsets in the module text; the ends are exclusive.</summary>
		public int DeclStart, DeclEnd, ValueStart = -1, ValueEnd;
		public int FirstRow, LastRow;
		public int StatementStart = -1, StatementEnd;
		public string DeclText = string.Empty;
		public RValue Current;

		public bool IsData
		{
			get { return Kind == SymKind.Var || Kind == SymKind.Pers || Kind == SymKind.Const; }
		}

		public bool IsType
		{
			get { return Kind == SymKind.Atomic || Kind == SymKind.Alias || Kind == SymKind.Record; }
		}
	}

	/// <summary>
	/// A module of the stand-in: its text and the symbols read from it.
	/// </summary>
	internal sealed class ControllerModule
	{
		public ControllerTask Task;
		public string Name = string.Empty;
		public string Url;
		public bool ReadOnly;
		public int HeaderRow = 1;
		public string Text = string.Empty;
		public int[] LineStarts = new int[] { 0 };
		public List<Sym> Symbols = new List<Sym>();

		public void SetText(string text)
		{
			Text = text;
			List<int> starts = new List<int> { 0 };
			for (int i = 0; i < text.Length; i++)
				if (text[i] == '\n')
					starts.Add(i + 1);
			LineStarts = starts.ToArray();
		}

		public int Row(int offset)
		{
			int row = Array.BinarySearch(LineStarts, offset);
			return (row >= 0 ? row : ~row - 1) + 1;
		}

		public int Column(int offset)
		{
			return offset - LineStarts[Row(offset) - 1] + 1;
		}

		public string Line(int row)
		{
			if (row < 1 || row > LineStarts.Length)
				return string.Empty;
			return Text.Substring(LineStarts[row - 1], LineEnd(row) - LineStarts[row - 1]);
		}

		public int LineEnd(int row)
		{
			return row < LineStarts.Length ? LineStarts[row] - 1 : Text.Length;
		}

		/// <summary>Offset of a 1-based row and column, kept inside the row.</summary>
		public int Offset(int row, int column)
		{
			if (row > LineStarts.Length)
				return Text.Length;
			row = Math.Max(row, 1);
			return LineStarts[row - 1] + Math.Min(Math.Max(column - 1, 0), LineEnd(row) - LineStarts[row - 1]);
		}

		/// <summary>The start and exclusive end offsets of a range.</summary>
		public void Range(TextPos pos, out int start, out int end)
		{
			start = Offset(pos.StartRow, pos.StartColumn);
			end = pos.EndColumn == -1 ? Offset(pos.EndRow, int.MaxValue) : Offset(pos.EndRow, pos.EndColumn + 1);
			if (end < start)
				end = start;
		}

		/// <summary>The range of offsets, an empty range as an insertion point.</summary>
		public TextPos Pos(int start, int end)
		{
			if (end <= start)
				return new TextPos(Row(start), Column(start), Row(start), Column(start) - 1);
			return new TextPos(Row(start), Column(start), Row(end - 1), Column(end - 1));
		}
	}

	/// <summary>
	/// A task of the stand-in.
	/// </summary>
	internal sealed class ControllerTask
	{
		public string Name;
		public List<ControllerModule> Modules = new List<ControllerModule>();
	}

	/// <summary>
	/// A RAPID value: an atom (number, bool, string or other text) or an aggregate, with its span
	/// in the text it was read from.
	/// </summary>
	internal sealed class RValue
	{
		public string Atom;
		public List<RValue> Items;
		public int Start, End;

		public override string ToString()
		{
			return Items == null ? Atom : "[" + string.Join(",", Items.Select(i => i.ToString())) + "]";
		}
	}

	/// <summary>
	/// Reads RAPID module text. Lenient: what it does not know it skips to the next ';'.
	/// </summary>
	internal sealed class RapidReader
	{
		private struct Tok
		{
			public string Text;
			public int Start, End;
			public bool IsWord(string w) { return string.Equals(Text, w, StringComparison.OrdinalIgnoreCase); }
		}

		private readonly ControllerModule _mod;
		private readonly List<Tok> _toks = new List<Tok>();
		private int _i;

		private RapidReader(ControllerModule mod)
		{
			_mod = mod;
			Tokenize(mod.Text);
		}

		/// <summary>
		/// Reads the module's text into its name, attributes and symbols; prefix is the URL that
		/// the symbols stand under.
		/// </summary>
		public static void Read(ControllerModule mod, string prefix)
		{
			mod.Symbols = new List<Sym>();
			new RapidReader(mod).ReadModule(prefix);
		}

		private void Tokenize(string t)
		{
			int i = 0;
			while (i < t.Length)
			{
				char c = t[i];
				int s = i;
				if (char.IsWhiteSpace(c)) { i++; continue; }
				if (c == '!')
				{
					while (i < t.Length && t[i] != '\n') i++;
					continue;
				}
				if (c == '"')
				{
					i++;
					while (i < t.Length && t[i] != '\n' && !(t[i] == '"' && (i + 1 >= t.Length || t[i + 1] != '"')))
						i += t[i] == '"' ? 2 : 1;
					i = Math.Min(i + 1, t.Length);
				}
				else if (char.IsLetterOrDigit(c) || c == '_' || c == '#' || (c == '.' && i + 1 < t.Length && char.IsDigit(t[i + 1])))
				{
					while (i < t.Length && (char.IsLetterOrDigit(t[i]) || t[i] == '_' || t[i] == '#' || t[i] == '.'))
						i++;
				}
				else if (c == ':' && i + 1 < t.Length && t[i + 1] == '=')
					i += 2;
				else
					i++;
				_toks.Add(new Tok { Text = t.Substring(s, i - s), Start = s, End = i });
			}
		}

		private bool More { get { return _i < _toks.Count; } }
		private Tok Cur { get { return _toks[_i]; } }
		private bool At(string w) { return More && Cur.IsWord(w); }

		private string Word()
		{
			return More ? _toks[_i++].Text : string.Empty;
		}

		private void SkipStatement()
		{
			while (More && !At(";")) _i++;
			if (More) _i++;
		}

		private Sym Add(Sym sym, string parentUrl)
		{
			sym.ParentUrl = parentUrl;
			sym.Url = parentUrl + "/" + sym.Name;
			sym.Module = _mod;
			_mod.Symbols.Add(sym);
			return sym;
		}

		private void ReadModule(string prefix)
		{
			while (More && !At("MODULE")) _i++;
			if (!More)
				return;
			_mod.HeaderRow = _mod.Row(Cur.Start);
			_i++;
			string name = Word();
			if (_mod.Task != null)
			{
				_mod.Name = name;
				_mod.Url = prefix + "/" + name;
				prefix = _mod.Url;
			}
			if (At("("))
			{
				while (More && !At(")"))
				{
					if (At("READONLY") || At("VIEWONLY"))
						_mod.ReadOnly = true;
					_i++;
				}
				_i++;
			}
			while (More && !At("ENDMODULE"))
			{
				int start = _i;
				bool local, task;
				ReadPrefix(out local, out task);
				if (At("RECORD"))
					ReadRecord(prefix, local);
				else if (At("ALIAS"))
				{
					_i++;
					string type = Word();
					Add(new Sym { Kind = SymKind.Alias, TypeName = type, Name = Word(), Local = local }, prefix);
					SkipStatement();
				}
				else if (At("VAR") || At("PERS") || At("CONST"))
					ReadData(start, prefix, null, local, task);
				else if (At("PROC") || At("FUNC") || At("TRAP"))
					ReadRoutine(start, prefix, local);
				else
					SkipStatement();
			}
		}

		private void ReadPrefix(out bool local, out bool task)
		{
			local = task = false;
			while (At("LOCAL") || At("TASK"))
			{
				local |= At("LOCAL");
				task |= At("TASK");
				_i++;
			}
		}

		private void ReadRecord(string prefix, bool local)
		{
			_i++;
			Sym rec = Add(new Sym { Kind = SymKind.Record, Name = Word(), Local = local }, prefix);
			while (More && !At("ENDRECORD"))
			{
				string type = Word();
				if (type == ";")
					continue;
				rec.Components.Add(Add(new Sym { Kind = SymKind.Component, TypeName = type, Name = Word() }, rec.Url));
				if (At(";")) _i++;
			}
			_i++;
		}

		private void ReadData(int start, string parentUrl, Sym routine, bool local, bool task)
		{
			Sym data = new Sym { Local = local, TaskShared = task, Routine = routine, DeclStart = _toks[start].Start };
			data.Kind = At("VAR") ? SymKind.Var : At("PERS") ? SymKind.Pers : SymKind.Const;
			_i++;
			data.TypeName = Word();
			data.Name = Word();
			if (At("{"))
			{
				List<int> dims = new List<int>();
				while (More && !At("}") && !At(";"))
				{
					int n;
					if (int.TryParse(Cur.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
						dims.Add(n);
					_i++;
				}
				if (At("}")) _i++;
				data.Dims = dims.ToArray();
			}
			if (At(":="))
			{
				_i++;
				int depth = 0, first = _i;
				while (More && !(depth == 0 && At(";")))
				{
					if (At("[")) depth++;
					else if (At("]")) depth--;
					_i++;
				}
				if (_i > first)
				{
					data.ValueStart = _toks[first].Start;
					data.ValueEnd = _toks[_i - 1].End;
				}
			}
			data.DeclEnd = More ? Cur.End : _mod.Text.Length;
			data.DeclText = _mod.Text.Substring(data.DeclStart, data.DeclEnd - data.DeclStart);
			if (More) _i++;
			Add(data, parentUrl);
		}

		private void ReadRoutine(int start, string prefix, bool local)
		{
			Sym r = new Sym { Kind = SymKind.Routine, Local = local, FirstRow = _mod.Row(_toks[start].Start) };
			bool func = At("FUNC");
			_i++;
			if (func)
				r.TypeName = Word();
			r.Name = Word();
			Add(r, prefix);
			if (At("("))
			{
				_i++;
				while (More && !At(")"))
				{
					while (At("\\") || At("INOUT") || At("VAR") || At("PERS") || At("REF") || At(",") || At("|"))
						_i++;
					if (At(")"))
						break;
					Sym p = new Sym { Kind = SymKind.Param, TypeName = Word(), Routine = r };
					p.Name = Word();
					while (More && !At(",") && !At("|") && !At(")"))
					{
						if (At("*")) p.ParamRank++;
						_i++;
					}
					r.Params.Add(Add(p, r.Url));
				}
				_i++;
			}
			while (At("LOCAL") || At("TASK") || At("VAR") || At("PERS") || At("CONST"))
			{
				int declStart = _i;
				bool dataLocal, dataTask;
				ReadPrefix(out dataLocal, out dataTask);
				ReadData(declStart, r.Url, r, dataLocal, dataTask);
			}
			if (More && !IsRoutineEnd())
			{
				r.StatementStart = Cur.Start;
				while (More && !At(";") && !IsRoutineEnd()) _i++;
				r.StatementEnd = More ? Cur.End : _mod.Text.Length;
			}
			while (More && !IsRoutineEnd()) _i++;
			r.LastRow = More ? _mod.Row(Cur.Start) : _mod.LineStarts.Length;
			if (More) _i++;
		}

		private bool IsRoutineEnd()
		{
			return At("ENDPROC") || At("ENDFUNC") || At("ENDTRAP") || At("ENDMODULE");
		}
	}

	/// <summary>
	/// RAPID value texts: reading, checking against a type, defaults and the compact form.
	/// </summary>
	internal static class RapidValues
	{
		/// <summary>Reads a value text; null when it is not a value.</summary>
		public static RValue Parse(string text)
		{
			int i = 0;
			RValue v = ParseNode(text, ref i);
			SkipSpace(text, ref i);
			return v != null && i == text.Length ? v : null;
		}

		private static void SkipSpace(string t, ref int i)
		{
			while (i < t.Length && char.IsWhiteSpace(t[i])) i++;
		}

		private static RValue ParseNode(string t, ref int i)
		{
			SkipSpace(t, ref i);
			if (i >= t.Length)
				return null;
			int start = i;
			if (t[i] == '[')
			{
				i++;
				List<RValue> items = new List<RValue>();
				SkipSpace(t, ref i);
				if (i < t.Length && t[i] == ']')
				{
					i++;
					return new RValue { Items = items, Start = start, End = i };
				}
				while (true)
				{
					RValue item = ParseNode(t, ref i);
					if (item == null)
						return null;
					items.Add(item);
					SkipSpace(t, ref i);
					if (i >= t.Length)
						return null;
					if (t[i++] == ']')
						return new RValue { Items = items, Start = start, End = i };
					if (t[i - 1] != ',')
						return null;
				}
			}
			if (t[i] == '"')
			{
				for (i++; i < t.Length; i++)
				{
					if (t[i] != '"')
						continue;
					if (i + 1 < t.Length && t[i + 1] == '"')
					{
						i++;
						continue;
					}
					i++;
					return new RValue { Atom = t.Substring(start, i - start), Start = start, End = i };
				}
				return null;
			}
			while (i < t.Length && ",[]\"".IndexOf(t[i]) < 0) i++;
			int end = i;
			while (end > start && char.IsWhiteSpace(t[end - 1])) end--;
			return end > start ? new RValue { Atom = t.Substring(start, end - start), Start = start, End = end } : null;
		}

		/// <summary>
		/// Checks a value against a type and array sizes and puts its atoms in compact form.
		/// Returns null when it fits, else the path of the first part that does not, e.g. ".trans.x".
		/// </summary>
		public static string Check(RValue v, Sym type, int[] dims, string path)
		{
			if (dims.Length > 0)
			{
				if (v.Items == null || v.Items.Count != dims[0])
					return path;
				int[] rest = dims.Skip(1).ToArray();
				for (int k = 0; k < v.Items.Count; k++)
				{
					string bad = Check(v.Items[k], type, rest, path + "{" + (k + 1) + "}");
					if (bad != null)
						return bad;
				}
				return null;
			}
			type = VirtualController.BaseType(type);
			if (type == null)
				return path;
			if (type.Kind == SymKind.Record)
			{
				if (v.Items == null || v.Items.Count != type.Components.Count)
					return path;
				for (int k = 0; k < v.Items.Count; k++)
				{
					Sym comp = type.Components[k];
					string bad = Check(v.Items[k], VirtualController.ResolveType(comp.TypeName, comp.Module), dims, path + "." + comp.Name);
					if (bad != null)
						return bad;
				}
				return null;
			}
			string atom = v.Items == null ? CompactAtom(type.Name, v.Atom) : null;
			if (atom == null)
				return path;
			v.Atom = atom;
			return null;
		}

		private static string CompactAtom(string type, string atom)
		{
			switch (type.ToLowerInvariant())
			{
				case "num":
				case "dnum":
					double d;
					return double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d.ToString(CultureInfo.InvariantCulture) : null;
				case "bool":
					string b = atom.ToUpperInvariant();
					return b == "TRUE" || b == "FALSE" ? b : null;
				case "string":
					return atom.Length >= 2 && atom[0] == '"' && atom[atom.Length - 1] == '"' ? atom : null;
			}
			return null;
		}

		/// <summary>The default value of a type with array sizes.</summary>
		public static RValue Default(Sym type, int[] dims)
		{
			if (dims.Length > 0)
			{
				int[] rest = dims.Skip(1).ToArray();
				return new RValue { Items = Enumerable.Range(0, dims[0]).Select(k => Default(type, rest)).ToList() };
			}
			type = VirtualController.BaseType(type);
			if (type != null && type.Kind == SymKind.Record)
				return new RValue { Items = type.Components.Select(c => Default(VirtualController.ResolveType(c.TypeName, c.Module), dims)).ToList() };
			string name = type == null ? string.Empty : type.Name.ToLowerInvariant();
			return new RValue { Atom = name == "bool" ? "FALSE" : name == "string" ? "\"\"" : "0" };
		}
	}
}
