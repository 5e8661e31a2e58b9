// Stand-in for the robot controller: a task of the controller link. It answers from the
// in-memory controller (VirtualController).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// A task of the controller: its modules, program pointer and searches.
	/// </summary>
	public class Task : IDisposable
	{
		private readonly TaskInfo _info;

		/// <summary>Opens a task.</summary>
		public Task(TaskInfo info)
		{
			_info = info;
		}

		private ControllerTask Own
		{
			get
			{
				ControllerTask task = VirtualController.FindTask(_info.Name);
				if (task == null)
					throw VirtualController.Error(ReturnCodeRobAPI.ErrSymbolNotFound, "Unknown task: " + _info.Url);
				return task;
			}
		}

		/// <summary>Gets the modules of the task.</summary>
		public ModuleInfo[] Modules
		{
			get { return Own.Modules.Select(m => new ModuleInfo(m.Name, _info)).ToArray(); }
		}

		/// <summary>Gets the first statement of PROC main; null when the task has no main.</summary>
		public ProgramPointer ProgramPointer
		{
			get
			{
				Sym main = Own.Modules.SelectMany(m => m.Symbols).FirstOrDefault(s => s.Kind == SymKind.Routine
					&& s.TypeName.Length == 0 && string.Equals(s.Name, "main", StringComparison.OrdinalIgnoreCase));
				if (main == null)
					return null;
				int start = main.StatementStart >= 0 ? main.StatementStart : main.Module.LineStarts[main.FirstRow - 1];
				return new ProgramPointer(new ModuleInfo(main.Module.Name, _info), main.Module.Pos(start, Math.Max(main.StatementEnd, start)));
			}
		}

		/// <summary>The symbols of a data type.</summary>
		public SymbolInfo[] SearchSymbolByDataType(TextPos position, string dataType, SymbolSearchMethod method, string startUrl, bool searchInternalBlocks)
		{
			return ToInfos(VirtualController.Search(startUrl, SymbolType.NoSymbolType, string.Empty, method, dataType, searchInternalBlocks, 0, Own));
		}

		/// <summary>The symbols whose name matches.</summary>
		public SymbolInfo[] SearchSymbolsByRegularExpression(TextPos position, string regExp, SymbolSearchMethod method, string startUrl, bool searchInternalBlocks)
		{
			return ToInfos(VirtualController.Search(startUrl, SymbolType.NoSymbolType, regExp, method, string.Empty, searchInternalBlocks, 0, Own));
		}

		/// <summary>The symbols of some kinds.</summary>
		public SymbolInfo[] SearchSymbolBySymbolTypes(TextPos position, SymbolType types, SymbolSearchMethod method, string startUrl, bool searchInternalBlocks)
		{
			return ToInfos(VirtualController.Search(startUrl, types, string.Empty, method, string.Empty, searchInternalBlocks, 0, Own));
		}

		internal static SymbolInfo[] ToInfos(IEnumerable<Sym> symbols)
		{
			return symbols.Select(s => new SymbolInfo(s.Name, s.Url, VirtualController.ReportedType(s))).ToArray();
		}

		/// <summary>Releases the task.</summary>
		public void Dispose()
		{
		}
	}
}
