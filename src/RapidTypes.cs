using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// A range of text in a module. Rows and columns count from 1 and the end column is inclusive.
	/// A range on one row whose start column is past its end column is an empty insertion point
	/// before the start column; an end column of -1 means the end of that row; all zero means no
	/// position.
	/// </summary>
	public struct TextPos
	{
		/// <summary>First row.</summary>
		public int StartRow;
		/// <summary>First column.</summary>
		public int StartColumn;
		/// <summary>Last row.</summary>
		public int EndRow;
		/// <summary>Last column, inclusive.</summary>
		public int EndColumn;

		/// <summary>
		/// Creates a range.
		/// </summary>
		public TextPos(int startRow, int startColumn, int endRow, int endColumn)
		{
			StartRow = startRow;
			StartColumn = startColumn;
			EndRow = endRow;
			EndColumn = endColumn;
		}

		/// <summary>
		/// Gets the range that stands for no position.
		/// </summary>
		public static TextPos Empty
		{
			get { return new TextPos(0, 0, 0, 0); }
		}

		/// <summary>Equal when all four numbers are equal.</summary>
		public static bool operator ==(TextPos a, TextPos b)
		{
			return a.StartRow == b.StartRow && a.StartColumn == b.StartColumn && a.EndRow == b.EndRow && a.EndColumn == b.EndColumn;
		}

		/// <summary>Different when one of the four numbers differs.</summary>
		public static bool operator !=(TextPos a, TextPos b)
		{
			return !(a == b);
		}

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			return obj is TextPos && this == (TextPos)obj;
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			return HashCode.Combine(StartRow, StartColumn, EndRow, EndColumn);
		}
	}

	/// <summary>
	/// The kinds of RAPID symbols. Several names stand for the same kind.
	/// </summary>
	[Flags]
	public enum SymbolType
	{
		/// <summary>No kind.</summary>
		NoSymbolType = 0,
		/// <summary>CONST data.</summary>
		Constant = 0x1,
		/// <summary>CONST data.</summary>
		CONST = Constant,
		/// <summary>VAR data.</summary>
		Variable = 0x2,
		/// <summary>VAR data.</summary>
		VAR = Variable,
		/// <summary>VAR data.</summary>
		VariableDeclaration = Variable,
		/// <summary>PERS data.</summary>
		Persistent = 0x4,
		/// <summary>PERS data.</summary>
		PERS = Persistent,
		/// <summary>PERS data.</summary>
		PersistentDeclaration = Persistent,
		/// <summary>Routine parameter.</summary>
		Parameter = 0x8,
		/// <summary>Loop variable.</summary>
		LOOP_VAR = 0x10,
		/// <summary>Procedure, function or trap.</summary>
		ROUTINE = 0x20,
		/// <summary>Component of a record.</summary>
		RecordComponent = 0x40,
		/// <summary>Component of a record.</summary>
		Field = RecordComponent,
		/// <summary>Alias type (atomic types are listed as aliases too).</summary>
		ALIAS = 0x80,
		/// <summary>Alias type.</summary>
		AliasType = ALIAS,
		/// <summary>Alias type.</summary>
		AliasDataDeclaration = ALIAS,
		/// <summary>Record type.</summary>
		RECORD = 0x100,
		/// <summary>Record type.</summary>
		RecordType = RECORD,
		/// <summary>Record type.</summary>
		DataDeclaration = RECORD,
		/// <summary>Atomic type.</summary>
		RapidData = 0x200,
		/// <summary>Bit type.</summary>
		RapidBit = 0x400,
		/// <summary>Fully defined persistent object type.</summary>
		FullyDefPersObj = 0x800
	}

	/// <summary>How a search matches names and where it looks.</summary>
	public enum SymbolSearchMethod
	{
		/// <summary>The name is equal, ignoring case.</summary>
		SYMBOL_WHOLE_WORD,
		/// <summary>The whole name matches a regular expression, ignoring case.</summary>
		SYMBOL_REGULAR_EXPRESION,
		/// <summary>The name is equal anywhere in the task.</summary>
		InCurrentTask,
		/// <summary>The name is equal anywhere in the module.</summary>
		InCurrentModule
	}

	/// <summary>Which fields a search returns.</summary>
	[Flags]
	public enum SymbolSearchOutput
	{
		/// <summary>Name.</summary>
		SSO_NAME = 0x1,
		/// <summary>URL.</summary>
		SSO_URL = 0x2,
		/// <summary>First group of properties.</summary>
		SSO_PROP1 = 0x4,
		/// <summary>Second group of properties.</summary>
		SSO_PROP2 = 0x8
	}

	/// <summary>How new text is put into a module.</summary>
	public enum ReplaceMode
	{
		/// <summary>In place of the range; an empty range inserts.</summary>
		Insert,
		/// <summary>In place of the range.</summary>
		Replace,
		/// <summary>Right after the end of the range.</summary>
		BeforeAll
	}

	/// <summary>Whether a text change is checked against the module's attributes.</summary>
	public enum QueryMode
	{
		/// <summary>Default checks.</summary>
		Normal,
		/// <summary>Checked.</summary>
		Check,
		/// <summary>Not checked.</summary>
		NoCheck
	}

	/// <summary>Which objects a list of a block holds.</summary>
	public enum RobObjectListType
	{
		/// <summary>Data declarations.</summary>
		Data,
		/// <summary>Data declaration lists.</summary>
		Datalists
	}

	/// <summary>The result of validating a value.</summary>
	public enum ValidationStatus
	{
		/// <summary>The value fits its type.</summary>
		Ok,
		/// <summary>The value does not fit its type.</summary>
		InvalidValue
	}

	/// <summary>Error codes of the controller.</summary>
	public enum ReturnCodeRobAPI
	{
		/// <summary>No error.</summary>
		Ok = 0,
		/// <summary>The URL or symbol is not known.</summary>
		ErrSymbolNotFound = -1073445887,
		/// <summary>The value is not of the symbol's type.</summary>
		ErrTypeMismatch = -1073445882,
		/// <summary>The module refuses text changes.</summary>
		ErrReadOnly = -1073445876,
		/// <summary>A user has to confirm the change.</summary>
		ErrUserNeeded = -1073445875,
		/// <summary>Another user holds the resource.</summary>
		ErrUserLocked = -1073445874,
		/// <summary>An index is outside the range, or there is no initial value.</summary>
		ErrIndexOutOfRange = -1073445879,
		/// <summary>The value is too large for one transfer.</summary>
		ErrBufferOverflow = -1073445865
	}

	/// <summary>
	/// What a symbol search looks for.
	/// </summary>
	public struct SearchPropertiesLimited
	{
		/// <summary>How names are matched.</summary>
		public SymbolSearchMethod Method;
		/// <summary>A row of the program: only what is visible there (0: any).</summary>
		public uint Line;
		/// <summary>A column of the program.</summary>
		public uint Column;
		/// <summary>The stack frame.</summary>
		public int StackFrame;
		/// <summary>Whether nested blocks are searched.</summary>
		public bool Recursive;
		/// <summary>Only used symbols.</summary>
		public bool OnlyUsed;
		/// <summary>An alias counts as its base type.</summary>
		public bool AliasEqualToBase;
		/// <summary>Equality in the reference context.</summary>
		public bool EqualInReferenceContext;
		/// <summary>Read-only symbols.</summary>
		public bool ReadOnly;
		/// <summary>Writable symbols.</summary>
		public bool ReadWrite;
		/// <summary>Loop variables.</summary>
		public bool LoopVariable;
		/// <summary>Built-in symbols.</summary>
		public bool Builtin;
		/// <summary>Installed symbols.</summary>
		public bool Installed;
		/// <summary>Local symbols.</summary>
		public bool LocalVisibility;
		/// <summary>Global symbols.</summary>
		public bool GlobalVisibility;
		/// <summary>The fields returned.</summary>
		public SymbolSearchOutput Output;
		/// <summary>The kinds searched for (none: any).</summary>
		public SymbolType Types;
	}

	/// <summary>
	/// A symbol found by a search.
	/// </summary>
	public class SymbolInfo
	{
		/// <summary>Creates the info of a symbol.</summary>
		public SymbolInfo(string name, string url)
			: this(name, url, SymbolType.NoSymbolType)
		{
		}

		/// <summary>Creates the info of a symbol of a kind.</summary>
		public SymbolInfo(string name, string url, SymbolType type)
		{
			Name = name;
			Url = url;
			Type = type;
		}

		/// <summary>Gets the name.</summary>
		public string Name { get; }

		/// <summary>Gets the URL, relative ("RAPID/...").</summary>
		public string Url { get; }

		/// <summary>Gets the kind.</summary>
		public SymbolType Type { get; }

		/// <summary>Gets the URL of the symbol.</summary>
		public string SymbolUrl
		{
			get { return Url; }
		}
	}

	/// <summary>
	/// The properties of a symbol as a type definition reads them.
	/// </summary>
	public class SymbolData
	{
		/// <summary>Gets or sets the kind.</summary>
		public SymbolType SymbolType { get; set; }

		/// <summary>Gets or sets the URL of the symbol's type.</summary>
		public string DataTypeUrl { get; set; } = string.Empty;

		/// <summary>Gets or sets a routine's parameter count.</summary>
		public int ParameterNumber { get; set; }
	}

	/// <summary>
	/// A symbol with its properties. What Prop1 to Prop9 mean depends on the kind.
	/// </summary>
	public class RobSymbolDynamic
	{
		/// <summary>Gets or sets the name.</summary>
		public string Name { get; set; }
		/// <summary>Gets or sets the URL, relative.</summary>
		public string Url { get; set; }
		/// <summary>Gets or sets the kind.</summary>
		public SymbolType Type { get; set; }
		/// <summary>Gets or sets the name of the symbol's type.</summary>
		public string NameOfDataType { get; set; }
		/// <summary>Gets or sets the URL of the symbol's type.</summary>
		public string UrlOfDataType { get; set; }
		/// <summary>Property 1.</summary>
		public object Prop1 { get; set; } = 0;
		/// <summary>Property 2.</summary>
		public object Prop2 { get; set; } = 0;
		/// <summary>Property 3.</summary>
		public object Prop3 { get; set; } = 0;
		/// <summary>Property 4.</summary>
		public object Prop4 { get; set; } = 0;
		/// <summary>Property 5.</summary>
		public object Prop5 { get; set; } = 0;
		/// <summary>Property 6.</summary>
		public object Prop6 { get; set; } = 0;
		/// <summary>Property 7.</summary>
		public object Prop7 { get; set; } = 0;
		/// <summary>Property 8.</summary>
		public object Prop8 { get; set; } = 0;
		/// <summary>Property 9.</summary>
		public object Prop9 { get; set; } = 0;
	}

	/// <summary>
	/// Base class of the infos of controller objects.
	/// </summary>
	public abstract class RapidObjectInfoBase
	{
		/// <summary>
		/// The controller part of a complete URL.
		/// </summary>
		public static readonly string DefaultControllerID = "/Com1";

		/// <summary>Gets the name.</summary>
		public string Name { get; protected set; }

		/// <summary>Gets the complete URL.</summary>
		public string Url { get; protected set; }

		/// <summary>
		/// Splits a URL into the names that follow "RAPID".
		/// </summary>
		protected static string[] NamesAfterRapid(string url)
		{
			int mark = url.IndexOf("RAPID");
			if (mark == -1)
				throw new InvalidUrlException("The URL holds no RAPID part: " + url, "CreateFromUrl", "RapidTypes.cs", null);
			string[] parts = url.Substring(mark).Split('/');
			string[] names = new string[parts.Length - 1];
			Array.Copy(parts, 1, names, 0, names.Length);
			return names;
		}
	}

	/// <summary>
	/// A task of the controller.
	/// </summary>
	public class TaskInfo : RapidObjectInfoBase
	{
		/// <summary>Creates the info of a task.</summary>
		public TaskInfo(string name)
		{
			Name = name;
			Url = DclBase.ControllerUrl + "/RAPID/" + name;
		}

		/// <summary>Creates the info from a task URL.</summary>
		public static TaskInfo CreateFromUrl(string url)
		{
			string[] names = NamesAfterRapid(url);
			if (names.Length < 1)
				throw new InvalidUrlException("The URL names no task: " + url, "CreateFromUrl", "RapidTypes.cs", null);
			return new TaskInfo(names[0]);
		}
	}

	/// <summary>
	/// A module of a task.
	/// </summary>
	public class ModuleInfo : RapidObjectInfoBase
	{
		/// <summary>Creates the info of a module of a task.</summary>
		public ModuleInfo(string name, TaskInfo task)
		{
			Name = name;
			Task = task;
			Url = task.Url + "/" + name;
		}

		/// <summary>Gets the task of the module.</summary>
		public TaskInfo Task { get; }

		/// <summary>Creates the info from a module URL.</summary>
		public static ModuleInfo CreateFromUrl(string url)
		{
			string[] names = NamesAfterRapid(url);
			if (names.Length < 2)
				throw new InvalidUrlException("The URL names no module: " + url, "CreateFromUrl", "RapidTypes.cs", null);
			return new ModuleInfo(names[1], new TaskInfo(names[0]));
		}
	}

	/// <summary>
	/// Where a task's program stands.
	/// </summary>
	public class ProgramPointer
	{
		/// <summary>Creates a program pointer.</summary>
		public ProgramPointer(ModuleInfo module, TextPos position)
		{
			Module = module;
			Position = position;
		}

		/// <summary>Gets the module.</summary>
		public ModuleInfo Module { get; }

		/// <summary>Gets the position in the module.</summary>
		public TextPos Position { get; }
	}
}
