// Stand-in for the robot controller: the RAPID domain of the controller link. It answers from
// the in-memory controller (VirtualController).
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// The RAPID domain of the controller: its tasks, symbols and searches.
	/// </summary>
	public class Rapid : IDisposable
	{
		/// <summary>Gets the tasks of the controller.</summary>
		public TaskInfo[] Tasks
		{
			get { return VirtualController.Tasks.Select(t => new TaskInfo(t.Name)).ToArray(); }
		}

		/// <summary>The symbol at a URL with its properties.</summary>
		public RobSymbolDynamic GetRobSymbolDynamic(string url)
		{
			return VirtualController.Dynamic(VirtualController.Find(url));
		}

		/// <summary>The symbols that a search finds, with their properties.</summary>
		public RobSymbolDynamic[] SearchSymbolsAndGetProperties(SearchPropertiesLimited properties, string dataTypeUrl, string regExp, string blockUrl)
		{
			return VirtualController.Search(blockUrl, properties.Types, regExp, properties.Method, dataTypeUrl,
				properties.Recursive, (int)properties.Line, null).Select(VirtualController.Dynamic).ToArray();
		}

		/// <summary>The symbols that a search finds.</summary>
		public SymbolInfo[] SearchSymbols(SymbolSearchMethod method, TextPos position, string blockUrl, string dataTypeUrl,
			string regExp, SymbolType types, bool recursive)
		{
			return Task.ToInfos(VirtualController.Search(blockUrl, types, regExp, method, dataTypeUrl, recursive, 0, null));
		}

		/// <summary>The kind and type of the symbol at a URL.</summary>
		public SymbolData GetSymbolProperties(string url)
		{
			return VirtualController.Properties(VirtualController.Find(url));
		}

		/// <summary>The type at a URL with its properties; null for an empty or unknown URL.</summary>
		public static RobSymbolDynamic GetDatatypeInfo(string typeUrl)
		{
			if (string.IsNullOrEmpty(typeUrl))
				return null;
			try
			{
				return VirtualController.Dynamic(VirtualController.Find(typeUrl));
			}
			catch (GeneralException)
			{
				return null;
			}
		}

		/// <summary>Releases the link.</summary>
		public void Dispose()
		{
		}
	}
}
