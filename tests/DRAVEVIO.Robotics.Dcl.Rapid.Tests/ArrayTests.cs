using System;
using System.Linq;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Rapid.Tests
{
	/// <summary>
	/// Arrays, and values too large for one transfer.
	/// </summary>
	public class ArrayTests : IDisposable
	{
		private const string UserUrl = Controller.Url + "/user";

		private const string Arrays =
			"MODULE user\n" +
			"\tVAR num grid{2,3} := [[1,2,3],[4,5,6]];\n" +
			"\tPERS pos pts{2} := [[1,2,3],[4,5,6]];\n" +
			"\tVAR robtarget target := [[1,2,3],[1,0,0,0],[0,0,0,0],[9E0,9,9,9,9,9]];\n" +
			"\tVAR num plain := 3;\n" +
			"ENDMODULE\n";

		public ArrayTests()
		{
			Controller.Load("T_ROB1/user.mod", Arrays);
		}

		public void Dispose()
		{
			VirtualController.MaxTransferLength = 1 << 20;
		}

		private static RapidArrayData Array(string name)
		{
			return new RapidArrayData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/" + name));
		}

		[Fact]
		public void ReadsAndWritesElements()
		{
			using (RapidArrayData grid = Array("grid"))
			{
				Assert.Equal(new[] { "1,1", "1,2", "1,3", "2,1", "2,2", "2,3" },
					grid.ItemsIndex.Cast<int[]>().Select(k => string.Join(",", k)).ToArray());
				Assert.Equal("4", grid.Read(RapidData.ValueType.CurrentValue, new[] { 2, 1 }));
				grid.Write("9", RapidData.ValueType.CurrentValue, new[] { 1, 1 });
				Assert.Equal("9", grid.Read(RapidData.ValueType.CurrentValue, new[] { 1, 1 }));
				Assert.Equal("[4,5,6]", grid.Read(RapidData.ValueType.DeclarationValue, new[] { 2 }));

				grid.Write("7", RapidData.ValueType.DeclarationValue, new[] { 1, 2 });
				Assert.Contains("VAR num grid{2,3} := [[1,7,3],[4,5,6]];", Controller.Text("user"));
				grid.Local = true;
				grid.Write("[[0,0,0],[0,0,0]]", RapidData.ValueType.DeclarationValue);
				Assert.Contains("\tLOCAL VAR num grid{2,3}:=[[1,7,3],[4,5,6]];\n", Controller.Text("user"));

				grid.Write("[[0,1,2],[3,4,5]]", RapidData.ValueType.CurrentValue);
				Assert.Equal("[[0,1,2],[3,4,5]]", grid.Read(RapidData.ValueType.CurrentValue));

				Assert.Throws<ArgumentException>(() => grid.Read(RapidData.ValueType.CurrentValue, new[] { 3, 1 }));
				Assert.Throws<ArgumentException>(() => grid.Read(RapidData.ValueType.CurrentValue, new[] { 1, 1, 1 }));
				Assert.Throws<ArgumentException>(() => grid.Write("1", RapidData.ValueType.CurrentValue, new[] { 1, 4 }));
			}
			using (RapidArrayData pts = Array("pts"))
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				Assert.Equal("[4,5,6]", pts.Read(RapidData.ValueType.CurrentValue, new[] { 2 }));
				browser.WriteCurrentValue(pts.RapidDataInfo, "[7,8,9]", new[] { 1 });
				Assert.Equal("[7,8,9]", browser.ReadCurrentValue(pts.RapidDataInfo, new[] { 1 }));
				Assert.Equal("8", browser.ReadCurrentValue(pts.RapidDataInfo.CompleteUrl, new[] { 1, 2 }));
				pts.Write("[1,1,1]", RapidData.ValueType.DeclarationValue, new[] { 2 });
				Assert.Contains("PERS pos pts{2} := [[1,2,3],[1,1,1]];", Controller.Text("user"));
			}
			using (RapidArrayData plain = Array("plain"))
			{
				plain.Write("4", RapidData.ValueType.DeclarationValue);
				Assert.Contains("VAR num plain := 4;", Controller.Text("user"));
				Assert.Equal("4", plain.Read(RapidData.ValueType.CurrentValue));
				plain.Write("6", RapidData.ValueType.CurrentValue);
				Assert.Equal("6", plain.Read(RapidData.ValueType.CurrentValue));
			}
		}

		[Fact]
		public void DeclaresNewArrays()
		{
			using (RapidArrayData nums = new RapidArrayData("num", UserUrl, new[] { 3 }))
			{
				nums.Write("[1,2,3]", RapidData.ValueType.DeclarationValue);
				Assert.Contains("\tVAR num num1{3}:=[1,2,3];\n", Controller.Text("user"));
				Assert.Equal("[1,2,3]", nums.Read(RapidData.ValueType.CurrentValue));
			}
			using (RapidArrayData pair = new RapidArrayData("num", new[] { 2 }))
			{
				pair.ParentUrl = UserUrl;
				pair.Write("5", RapidData.ValueType.DeclarationValue, new[] { 2 });
				Assert.Contains("\tVAR num num2{2} := [0,5];\n", Controller.Text("user"));
				Assert.Equal("5", pair.Read(RapidData.ValueType.CurrentValue, new[] { 2 }));
			}
			Assert.Throws<ArgumentException>(() => new RapidArrayData("num", UserUrl, null));
			Assert.Throws<ArgumentException>(() => new RapidArrayData("num", UserUrl, new int[0]));
			Assert.Throws<ArgumentException>(() => new RapidArrayData("num", new[] { 2, 0 }));
		}

		[Fact]
		public void MovesValuesTooLargeForOneTransferPartByPart()
		{
			string whole;
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				whole = browser.ReadCurrentValue("RAPID/T_ROB1/user/target");
				VirtualController.MaxTransferLength = 20;
				Assert.True(whole.Length > VirtualController.MaxTransferLength);
				Assert.Equal(whole, browser.ReadCurrentValue("RAPID/T_ROB1/user/target"));

				string changed = "[[4,5,6],[0,1,0,0],[1,0,1,0],[1,2,3,4,5,6]]";
				browser.WriteCurrentValue(Controller.Url + "/user/target", changed);
				VirtualController.MaxTransferLength = 1 << 20;
				Assert.Equal(changed, browser.ReadCurrentValue("RAPID/T_ROB1/user/target"));
			}
			using (RapidArrayData pts = Array("pts"))
			{
				VirtualController.MaxTransferLength = 5;
				Assert.Equal("[4,5,6]", pts.Read(RapidData.ValueType.CurrentValue, new[] { 2 }));
				pts.Write("[7,8,9]", RapidData.ValueType.CurrentValue, new[] { 1 });
				VirtualController.MaxTransferLength = 1 << 20;
				Assert.Equal("[[7,8,9],[4,5,6]]", pts.Read(RapidData.ValueType.CurrentValue));
			}
		}
	}
}
