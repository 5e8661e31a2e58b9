using System;
using System.IO;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;

// The controller stand-in is one static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Dcl.Rapid.Tests
{
	/// <summary>
	/// Loads the controller stand-in from RAPID text written to a temporary controller folder.
	/// </summary>
	internal static class Controller
	{
		public const string Url = "/Com1/RAPID/T_ROB1";

		public const string User =
			"MODULE user\n" +
			"\tRECORD myrec\n" +
			"\t\tnum a;\n" +
			"\t\tpos p;\n" +
			"\tENDRECORD\n" +
			"\tALIAS num mynum;\n" +
			"\tVAR num counter := 3;\n" +
			"\tPERS bool flag := TRUE;\n" +
			"\tCONST string greeting := \"hi, there\";\n" +
			"\tVAR pos home := [1,2,3];\n" +
			"\tVAR num empty;\n" +
			"\tLOCAL VAR num secret := 7;\n" +
			"\tTASK PERS num shared := 1;\n" +
			"\tVAR myrec rec := [5,[1,2,3]];\n" +
			"\tVAR mynum small := 2;\n" +
			"\tPROC main()\n" +
			"\t\tVAR num i := 1;\n" +
			"\t\tcounter := counter + 1;\n" +
			"\tENDPROC\n" +
			"\tPROC other()\n" +
			"\t\tVAR num j := 2;\n" +
			"\t\tj := 3;\n" +
			"\tENDPROC\n" +
			"ENDMODULE\n";

		public const string Other =
			"MODULE base\n" +
			"\tVAR num total := 10;\n" +
			"\tLOCAL VAR num hidden := 4;\n" +
			"ENDMODULE\n";

		/// <summary>Loads a controller from pairs of file path (task/file) and RAPID text.</summary>
		public static void Load(params string[] pathsAndTexts)
		{
			string folder = Path.Combine(Path.GetTempPath(), "rapid-" + Guid.NewGuid().ToString("N"));
			for (int i = 0; i < pathsAndTexts.Length; i += 2)
			{
				string file = Path.Combine(folder, pathsAndTexts[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, pathsAndTexts[i + 1]);
			}
			VirtualController.Load(folder);
			Directory.Delete(folder, true);
		}

		/// <summary>Loads task T_ROB1 with the modules user and base.</summary>
		public static void LoadDefault()
		{
			Load("T_ROB1/user.mod", User, "T_ROB1/base.mod", Other);
		}

		/// <summary>The text of a module of T_ROB1.</summary>
		public static string Text(string module)
		{
			using (Module mod = new Module(new ModuleInfo(module, new TaskInfo("T_ROB1"))))
			{
				return mod.GetText(new TextPos(1, 1, int.MaxValue, -1));
			}
		}
	}
}
