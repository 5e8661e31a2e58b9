using System;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl.Rapid.Example
{
	/// <summary>
	/// Uses the library as a caller would, on the controller stand-in loaded from a folder.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Complete module URL, including the controller part; data URLs below append "/name" to
		/// it.
		/// </summary>
		private const string Module = "/Com1/RAPID/T_ROB1/user";

		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: Example <controller folder>");
				return 2;
			}
			try
			{
				// Must run first, because the later calls read from the controller that this
				// loads.
				VirtualController.Load(args[0]);
				Console.WriteLine("Loaded the controller stand-in from " + args[0]);

				using (RapidDataBrowser browser = new RapidDataBrowser())
				{
					Console.WriteLine("num data of T_ROB1:");
					foreach (RapidDataInfo info in browser.GetRapidData("RAPID/T_ROB1", "num", true, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD))
						Console.WriteLine("  {0} = {1}", info.Name, browser.ReadCurrentValue(info));
				}

				using (RapidData speed = new RapidData(RapidDataInfo.CreateFromUrl(Module + "/speed")))
				{
					Console.WriteLine("speed: current value {0}", speed.Read(RapidData.ValueType.CurrentValue));
					speed.Write("250", RapidData.ValueType.CurrentValue);
					Console.WriteLine("speed: current value after writing 250: {0}", speed.Read(RapidData.ValueType.CurrentValue));
					Console.WriteLine("speed: declaration value {0}", speed.Read(RapidData.ValueType.DeclarationValue));
				}

				using (RapidData target = new RapidData("pos", Module))
				{
					Console.WriteLine("new data from the pos template: {0} = {1}", target.Name, target.Read(RapidData.ValueType.DeclarationValue));
					target.Write("[1,2,3]", RapidData.ValueType.DeclarationValue);
					Console.WriteLine("declared {0}: declaration value {1}", target.RapidDataInfo.Url, target.Read(RapidData.ValueType.DeclarationValue));
				}

				using (RapidArrayData heights = new RapidArrayData(RapidDataInfo.CreateFromUrl(Module + "/heights")))
				{
					// The doubled braces print literal braces, so the label reads "heights{2}".
					Console.WriteLine("heights{{2}} = {0}", heights.Read(RapidData.ValueType.CurrentValue, new[] { 2 }));
				}

				using (RapidData start = new RapidData(RapidDataInfo.CreateFromUrl(Module + "/start")))
				{
					Console.WriteLine("default value of robtarget: {0}", start.GetDataTypeDefinition().ToString());
				}
				return 0;
			}
			catch (Exception ex)
			{
				// Any failure along the way ends the run here, with exit code 1.
				Console.Error.WriteLine("error: " + ex.Message);
				return 1;
			}
		}
	}
}
