// Stand-in for the robot controller: the command server of the controller link. It reads and
// writes current values and elements of initial values in the in-memory controller
// (VirtualController).
using System;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
	/// <summary>
	/// Reads and writes values on the controller by command: "Value" is the current value of a
	/// data (whole or at an index), "InitialValue" an element of its declaration's initial value.
	/// </summary>
	public class CmdServer : IDisposable
	{
		private const string SymbolArgument = "-symbol ";

		/// <summary>Opens a command server.</summary>
		public static CmdServer CreateCmdServer()
		{
			return new CmdServer();
		}

		/// <summary>Reads a property.</summary>
		public void Get(string url, string property, string arguments, out string value)
		{
			if (property == "Value")
			{
				value = VirtualController.GetValue(url);
				return;
			}
			int start, end;
			ControllerModule mod = InitialElement(Argument(property, arguments), out start, out end);
			value = mod.Text.Substring(start, end - start);
			VirtualController.CheckTransfer(value);
		}

		/// <summary>Writes a property.</summary>
		public void Set(string url, string property, string value)
		{
			if (property == "Value")
			{
				VirtualController.SetValue(url, value);
				return;
			}
			string symbol = Argument(property, value);
			int space = symbol.IndexOf(' ');
			string newValue = space == -1 ? string.Empty : symbol.Substring(space + 1).Trim();
			VirtualController.CheckTransfer(newValue);
			int start, end;
			ControllerModule mod = InitialElement(space == -1 ? symbol : symbol.Substring(0, space), out start, out end);
			VirtualController.ChangeText(mod, mod.Text.Substring(0, start) + newValue + mod.Text.Substring(end));
		}

		private static string Argument(string property, string arguments)
		{
			if (property != "InitialValue" || !arguments.StartsWith(SymbolArgument))
				throw VirtualController.Error(ReturnCodeRobAPI.ErrSymbolNotFound, "Unknown command: " + property + " " + arguments);
			return arguments.Substring(SymbolArgument.Length).Trim();
		}

		/// <summary>
		/// Where the element of a declaration's initial value that the index picks stands in the
		/// module text.
		/// </summary>
		private static ControllerModule InitialElement(string symbolUrl, out int start, out int end)
		{
			int[] index;
			VirtualController.Relative(symbolUrl, out index);
			Sym data = VirtualController.Find(symbolUrl);
			RValue node = data.ValueStart < 0 ? null : RapidValues.Parse(data.Module.Text.Substring(data.ValueStart, data.ValueEnd - data.ValueStart));
			foreach (int i in index)
				node = node == null || node.Items == null || i < 1 || i > node.Items.Count ? null : node.Items[i - 1];
			if (node == null)
				throw VirtualController.Error(ReturnCodeRobAPI.ErrIndexOutOfRange, "No initial value at the index: " + symbolUrl);
			start = data.ValueStart + node.Start;
			end = data.ValueStart + node.End;
			return data.Module;
		}

		/// <summary>Releases the command server.</summary>
		public void Dispose()
		{
		}
	}
}
