using System;
using System.Linq;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Rapid.Tests
{
	/// <summary>
	/// Finding data and types, and reading and writing current values.
	/// </summary>
	public class BrowseTests
	{
		public BrowseTests()
		{
			Controller.LoadDefault();
		}

		private static string[] Names(RapidDataInfoCollection found)
		{
			return found.Select(i => i.Name).ToArray();
		}

		[Fact]
		public void LooksUpModuleData()
		{
			RapidDataInfo info = RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/home");
			Assert.Equal("home", info.Name);
			Assert.Equal("pos", info.DataType);
			Assert.Equal("RAPID/pos", info.TypeUrl);
			Assert.Equal(SymbolType.Variable, info.SymbolType);
			Assert.False(info.IsArray);
			Assert.Empty(info.Dimensions);
			Assert.False(info.IsLocal);
			Assert.False(info.IsTaskLocal);
			Assert.False(info.IsStacked);
			Assert.True(info.IsValueType);
			Assert.False(info.IsLinked);
			Assert.False(info.IsBuiltIn);
			Assert.Equal("user", info.ModuleName);
			Assert.Equal("T_ROB1", info.TaskName);
			Assert.Equal(string.Empty, info.RoutineName);
			Assert.Equal("/Com1/RAPID/T_ROB1/user/home", info.CompleteUrl);
			Assert.Equal("RAPID/T_ROB1/user", info.ModuleUrl);
			Assert.Equal("RAPID/T_ROB1", info.TaskUrl);

			RapidDataInfo complete = RapidDataInfo.CreateFromUrl("/Com1/RAPID/T_ROB1/user/home");
			Assert.Equal("RAPID/T_ROB1/user/home", complete.Url);

			Assert.True(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/secret").IsLocal);
			Assert.True(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/shared").IsStacked == false);
			Assert.Equal(SymbolType.Persistent, RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/shared").SymbolType);
		}

		[Fact]
		public void LooksUpRoutineDataByName()
		{
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				RapidDataInfo info = browser.GetRapidData("i");
				Assert.Equal("RAPID/T_ROB1/user/main/i", info.Url);
				Assert.Equal("num", info.DataType);
				Assert.True(info.IsStacked);
				Assert.Equal("main", info.RoutineName);
				Assert.Equal("RAPID/T_ROB1/user/main", info.RoutineUrl);

				RapidDataInfo home = browser.GetRapidData("home");
				Assert.Equal("RAPID/T_ROB1/user/home", home.Url);
				Assert.Null(browser.GetRapidData("nothing").Url);
			}
		}

		[Fact]
		public void ReportsUnknownAndWrongUrls()
		{
			GeneralException unknown = Assert.ThrowsAny<GeneralException>(() => RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/nothing"));
			Assert.Equal((int)ReturnCodeRobAPI.ErrSymbolNotFound, unknown.HResult);
			Assert.Throws<InternalException>(() => RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/main"));
			Assert.Null(RapidDataInfo.CreateFromUrl("T_ROB1/user/home").Name);
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				GeneralException unread = Assert.ThrowsAny<GeneralException>(() => browser.ReadCurrentValue("RAPID/T_ROB1/user/nothing"));
				Assert.Equal((int)ReturnCodeRobAPI.ErrSymbolNotFound, unread.HResult);
				Assert.Equal("2", browser.ReadCurrentValue("RAPID/T_ROB1/user/home", new[] { 2 }));
				GeneralException outside = Assert.ThrowsAny<GeneralException>(() => browser.ReadCurrentValue("RAPID/T_ROB1/user/home", new[] { 4 }));
				Assert.Equal((int)ReturnCodeRobAPI.ErrIndexOutOfRange, outside.HResult);
			}
		}

		[Fact]
		public void ReadsParameters()
		{
			Controller.Load("T_ROB1/user.mod", "MODULE user\n\tRECORD rec\n\t\tnum a;\n\tENDRECORD\n\tPROC move(num speed, INOUT num list{*})\n\tENDPROC\nENDMODULE\n");
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				RapidDataInfo list = new RapidDataInfo(browser.GetRapidDataProperties("RAPID/T_ROB1/user/move/list"));
				Assert.Equal(SymbolType.Parameter, list.SymbolType);
				Assert.True(list.IsArray);
				Assert.Empty(list.Dimensions);
				Assert.True(list.IsStacked);
				Assert.False(new RapidDataInfo(browser.GetRapidDataProperties("RAPID/T_ROB1/user/move/speed")).IsArray);
				RapidDataInfo component = new RapidDataInfo(browser.GetRapidDataProperties("RAPID/T_ROB1/user/rec/a"));
				Assert.False(component.IsArray);
				Assert.Empty(component.Dimensions);
				System.IO.TextWriter error = Console.Error;
				System.IO.StringWriter written = new System.IO.StringWriter();
				Console.SetError(written);
				try
				{
					Assert.Equal("RAPID/num", browser.GetRapidData("T_ROB1", "num").Url);
					Assert.Equal("", written.ToString());
					browser.GetRapidData("T_ROB1", "nodef");
					Assert.Contains("'nodef' is not defined", written.ToString());
				}
				finally
				{
					Console.SetError(error);
				}
			}
		}

		[Fact]
		public void TaskDataIsTaskLocal()
		{
			Controller.Load("T_ROB1/user.mod", "MODULE user\n\tTASK VAR num tv := 1;\n\tVAR num plain;\nENDMODULE\n");
			Assert.True(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/tv").IsTaskLocal);
			Assert.False(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/plain").IsTaskLocal);
		}

		[Fact]
		public void RapidDataTakesItsAttributesFromTheInfo()
		{
			using (RapidData data = new RapidData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/secret")))
			{
				Assert.Equal("secret", data.Name);
				Assert.True(data.Local);
				Assert.False(data.Shared);
				Assert.Equal(SymbolType.VariableDeclaration, data.SymbolType);
				Assert.Equal("/Com1/RAPID/T_ROB1/user", data.ParentUrl);
				Assert.Equal("/Com1/RAPID/T_ROB1/user", data.ModuleUrl);
			}
			using (RapidData data = new RapidData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/main/i")))
			{
				Assert.Equal("/Com1/RAPID/T_ROB1/user/main", data.ParentUrl);
				Assert.Equal("/Com1/RAPID/T_ROB1/user", data.ModuleUrl);
			}
			using (RapidData data = new RapidData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/shared")))
			{
				Assert.True(data.Shared);
			}
		}

		[Fact]
		public void ReadsCurrentAndDeclarationValues()
		{
			using (RapidData home = new RapidData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/home")))
			using (RapidData flag = new RapidData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/flag")))
			using (RapidData greeting = new RapidData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/greeting")))
			using (RapidData empty = new RapidData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/empty")))
			{
				Assert.Equal("[1,2,3]", home.Read(RapidData.ValueType.CurrentValue));
				Assert.Equal("[1,2,3]", home.Read(RapidData.ValueType.DeclarationValue));
				Assert.Equal("TRUE", flag.Read(RapidData.ValueType.CurrentValue));
				Assert.Equal("TRUE", flag.Read(RapidData.ValueType.DeclarationValue));
				Assert.Equal("\"hi, there\"", greeting.Read(RapidData.ValueType.CurrentValue));
				Assert.Equal("\"hi, there\"", greeting.Read(RapidData.ValueType.DeclarationValue));
				Assert.Equal("0", empty.Read(RapidData.ValueType.CurrentValue));
				Assert.Equal("0", empty.Read(RapidData.ValueType.DeclarationValue));
			}
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				Assert.Equal("3", browser.ReadCurrentValue(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/counter")));
				Assert.Equal("[5,[1,2,3]]", browser.ReadCurrentValue("/Com1/RAPID/T_ROB1/user/rec"));
			}
		}

		[Fact]
		public void VarWithoutValueReadsTheTypeDefault()
		{
			Controller.Load("T_ROB1/user.mod", "MODULE user\n\tVAR pos nowhere;\n\tVAR tooldata tool;\nENDMODULE\n");
			using (RapidData nowhere = new RapidData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/nowhere")))
			using (RapidData tool = new RapidData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/tool")))
			{
				Assert.Equal("[0,0,0]", nowhere.Read(RapidData.ValueType.DeclarationValue));
				Assert.Equal("[0,0,0]", nowhere.Read(RapidData.ValueType.CurrentValue));
				Assert.Equal(tool.Read(RapidData.ValueType.CurrentValue), tool.Read(RapidData.ValueType.DeclarationValue));
			}
		}

		[Fact]
		public void WritesCurrentValues()
		{
			using (RapidData counter = new RapidData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/counter")))
			using (RapidData home = new RapidData(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/home")))
			{
				counter.Write("7", RapidData.ValueType.CurrentValue);
				Assert.Equal("7", counter.Read(RapidData.ValueType.CurrentValue));
				Assert.Equal("3", counter.Read(RapidData.ValueType.DeclarationValue));

				home.Write("[4, 5.50, 6]", RapidData.ValueType.CurrentValue);
				Assert.Equal("[4,5.5,6]", home.Read(RapidData.ValueType.CurrentValue));

				// Values of another type are refused and change nothing.
				GeneralException refused = Assert.ThrowsAny<GeneralException>(() => home.Write("[1,2]", RapidData.ValueType.CurrentValue));
				Assert.Equal((int)ReturnCodeRobAPI.ErrTypeMismatch, refused.HResult);
				Assert.ThrowsAny<GeneralException>(() => counter.Write("TRUE", RapidData.ValueType.CurrentValue));
				Assert.Equal("[4,5.5,6]", home.Read(RapidData.ValueType.CurrentValue));
				Assert.Equal("7", counter.Read(RapidData.ValueType.CurrentValue));
			}
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				browser.WriteCurrentValue(RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/user/rec"), "[6,[7,8,9]]");
				Assert.Equal("[6,[7,8,9]]", browser.ReadCurrentValue("RAPID/T_ROB1/user/rec"));
				browser.WriteCurrentValue("/Com1/RAPID/T_ROB1/user/flag", "false");
				Assert.Equal("FALSE", browser.ReadCurrentValue("RAPID/T_ROB1/user/flag"));
			}
		}

		[Fact]
		public void BrowsesByDataType()
		{
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				Assert.Equal(new[] { "counter", "empty", "secret", "shared", "i", "j" },
					Names(browser.GetRapidData(Controller.Url + "/user", "num", true, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD)));
				Assert.Equal(new[] { "counter", "empty", "secret", "shared" },
					Names(browser.GetRapidData(Controller.Url + "/user", "num", false, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD)));
				Assert.Equal(new[] { "i" },
					Names(browser.GetRapidData(Controller.Url + "/user/main", "num", true, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD)));
				Assert.Equal(new[] { "total", "hidden", "counter", "empty", "secret", "shared", "i", "j" },
					Names(browser.GetRapidData(Controller.Url, "num", true, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD)));
				RapidDataInfoCollection recs = browser.GetRapidData(Controller.Url, "myrec", true, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD);
				Assert.Equal(new[] { "rec" }, Names(recs));
				Assert.Equal("myrec", recs[0].DataType);
			}
		}

		[Fact]
		public void BrowsesBySymbolInfo()
		{
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				SymbolInfo pos = new SymbolInfo("pos", "RAPID/pos");
				Assert.Equal(new[] { "home" },
					Names(browser.GetRapidData(Controller.Url + "/user", pos, true, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD)));

				SymbolInfo num = new SymbolInfo("num", "RAPID/num");
				RapidDataInfoCollection found = browser.GetRapidData(Controller.Url + "/user", num, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD);
				Assert.Equal(new[] { "counter", "empty", "secret", "shared", "i", "j" }, Names(found));
				Assert.Equal(new[] { "counter", "empty", "secret", "shared" },
					Names(browser.GetRapidData(Controller.Url + "/user", num, false, SymbolSearchMethod.SYMBOL_WHOLE_WORD)));
				Assert.Equal(new[] { "counter", "secret" },
					Names(browser.GetRapidData(Controller.Url, num, true, SymbolSearchMethod.SYMBOL_REGULAR_EXPRESION, "C.*|s.*t")));
				Assert.Equal(new[] { "j" },
					Names(browser.GetRapidData("RAPID/T_ROB1/user/other", num, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD, "j")));
			}
		}

		[Fact]
		public void BrowsesByNameAndKind()
		{
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				Assert.Equal(new[] { "secret", "shared", "small" },
					Names(browser.GetRapidDataByRegularExpresion(Controller.Url, "s.*", true, true, SymbolSearchMethod.SYMBOL_REGULAR_EXPRESION)));
				Assert.Equal(new[] { "flag", "shared" },
					Names(browser.GetRapidDataBySymbolType(Controller.Url + "/user", SymbolType.PERS, true, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD)));
				Assert.Equal(new[] { "greeting" },
					Names(browser.GetRapidDataBySymbolType(Controller.Url, SymbolType.CONST, true, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD)));

				RapidDataInfoCollection sorted = browser.GetRapidDataBySymbolType(Controller.Url + "/user", SymbolType.VAR | SymbolType.PERS, false, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD);
				sorted.Add(new RapidDataInfo(new SymbolInfo("Alpha", string.Empty)));
				sorted.Sort();
				Assert.Equal(new[] { "Alpha", "counter", "empty", "flag", "home", "rec", "secret", "shared", "small" }, Names(sorted));
			}
		}

		[Fact]
		public void ListsTheDataAtTheProgramPointer()
		{
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				string[] names = Names(browser.GetRapidDataInCurrentContext(Controller.Url, string.Empty, string.Empty));
				Assert.Equal(new[] { "total", "counter", "flag", "greeting", "home", "empty", "secret", "shared", "rec", "small", "i" }, names);
				Assert.DoesNotContain("j", names);
				Assert.DoesNotContain("hidden", names);
				Assert.Equal(new[] { "total" }, Names(browser.GetRapidDataInCurrentContext("RAPID/T_ROB1", string.Empty, "t.*")));
			}
			Controller.Load("T_ROB1/user.mod", "MODULE user\n\tPROC other()\n\tENDPROC\nENDMODULE\n");
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				Assert.Empty(browser.GetRapidDataInCurrentContext(Controller.Url, string.Empty, string.Empty));
			}
		}

		[Fact]
		public void ListsDataTypes()
		{
			using (RapidDataBrowser browser = new RapidDataBrowser())
			{
				string[] used = browser.GetUsedDataTypes().Select(t => t.Name).OrderBy(n => n).ToArray();
				Assert.Equal(new[] { "bool", "mynum", "myrec", "num", "pos", "string" }, used);
				SymbolInfo myrec = browser.GetUsedDataTypes(Controller.Url + "/user/rec").Single();
				Assert.Equal("RAPID/T_ROB1/user/myrec", myrec.Url);
				Assert.Equal(new[] { "num" }, browser.GetUsedDataTypes("RAPID/T_ROB1/base").Select(t => t.Name).ToArray());

				string[] builtins = browser.GetDataTypes(Controller.Url).Select(t => t.Name).ToArray();
				Assert.Contains("tooldata", builtins);
				Assert.Contains("byte", builtins);
				Assert.DoesNotContain("myrec", builtins);
				string[] all = browser.GetDataTypes("/Com1/RAPID").Select(t => t.Name).ToArray();
				Assert.Contains("myrec", all);
				Assert.Contains("mynum", all);
				Assert.Contains("main", all);
				Assert.Equal(new[] { "num", "dnum", "bool", "string", "byte", "pos", "orient", "pose", "confdata", "extjoint", "robtarget", "loaddata", "tooldata", "wobjdata" },
					browser.DataTypes);
			}
		}
	}
}
