using System;
using System.Text.RegularExpressions;
using System.Text;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// DRAVEVIO.Robotics.Dcl.Rapid.RapidData is the base class for DClRapid objects that is  used in the DRAVEVIO.Robotics.Dcl.Rapid namespace to represent a Rapid data object.
	/// This class provides all of the functionality needed to interface with a Rapid data object.
	/// Note that Dispose() should always be called when a DclRapid object has been used.
	/// </summary>
	public class RapidData : DclBase, IDisposable
	{
		/// <summary>
		/// Choices of value type for the data item.
		/// </summary>
		public enum ValueType
		{
			CurrentValue	= 0,
			DeclarationValue	= 1
		};

		#region static fields
		/// <summary>
		/// Compiled regex for indending new values.
		/// </summary>
		private static Regex _rgxIndent;
		/// <summary>
		/// Counts the number of instances of RapidData.
		/// </summary>
		private static int _refCount;
		/// <summary>
		/// Locking object to keep count number of corrupted by concurrent access.
		/// </summary>
		private static System.Object _refCountObj;
		/// <summary>
		/// If there are no more instances of Rapid Data this class makes sure that the RapidDataBrowser is cleaned up so we don't leak controller COM references.
		/// If you have a user tool running as a service you want to make sure there are no memory leaks.
		/// </summary>
		internal static RapidDataBrowser _rdBrowser = null ;
		#endregion

		#region fields
		/// <summary>
		/// Safe Name which is the name of the rapid object.
		/// </summary>
		private string _name;
		/// <summary>
		/// Declaration inside a module.
		/// </summary>
		private bool _local;
		/// <summary>
		/// Declaration inside a module before changing a declaration.
		/// </summary>
		private bool _originalLocal;
		/// <summary>
		/// Declaration inside a module. When set to true, the rapid object will be shared.
		/// </summary>
		private bool _shared;
		/// <summary>
		/// Declaration inside a module  before changing a declaration.
		/// </summary>
		private bool _originalShared;

		/// <summary>
		/// SafeSymbolType which indicates whether the data is a variable, a persistent or a constant.
		/// </summary>
		private SymbolType _symbolType;
		/// <summary>
		/// Url of the parent of the rapid object.
		/// </summary>
		private string _parentUrl;
		/// <summary>
		/// Url of the module that contains the symbol.
		/// </summary>
		private string _moduleUrl;
		/// <summary>
		/// True if the new attributes of symbol differ from the declaration of the symbol.
		/// </summary>
		private bool _declarationDirty;
		/// <summary>
		/// Information of the rapid data object.
		/// </summary>
		protected RapidDataInfo _rapidDataInfo;
		/// <summary>
		/// True if the object is declared.
		/// </summary>
		private bool _isDeclared;
		#endregion

		#region safeproperties
		/// <summary>
		/// Obtains the RapidDataInfo.
		/// </summary>
		public RapidDataInfo RapidDataInfo
		{
			get { return _rapidDataInfo; }
		}
		/// <summary>
		/// Safe Name which is the name of the rapid object.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set
			{
				try
				{
					// Name has changed.
					if (_name != value)
						_declarationDirty = true;

					// Check if the name is valid name and assign if it is.
					if (this.CheckValidName(value))
						_name = value;
				}
				catch(GeneralException gex)
				{
					ExceptionHelp.ReThrowException(this, "set Name", gex);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set Name", ex);
				}
			}
		}
		/// <summary>
		/// Declaration inside a module.
		/// AccessMode.Read/AccessMode.Write.
		/// </summary>
		public bool Local
		{
			get { return _local; }
			set
			{
				// Local has changed.
				if (_local != value)
					_declarationDirty = true;

				// Set Local.
				_local = value;
			}
		}
		/// <summary>
		/// Declaration inside a module. When set to true, the rapid object will be shared.
		/// AccessMode.Read/AccessMode.Write.
		/// </summary>
		public bool Shared
		{
			get { return _shared; }
			set
			{
				// Shared has changed.
				if (_shared != value)
					_declarationDirty = true;

				// Set Shared.
				_shared = value;
			}
		}
		/// <summary>
		/// Url of the parent of the rapid object.
		/// AccessMode.Read/AccessMode.Write.
		/// </summary>
		public string ParentUrl
		{
			get
			{
				try
				{
					// A data without a parent has no parent URL.
					if (String.IsNullOrEmpty(_parentUrl))
						return string.Empty;
					return String.Format("{0}/{1}",  DclBase.ControllerUrl, _parentUrl);
				}
				catch (Exception x)
				{
					ExceptionHelp.GenerateException(this, "get ParentUrl", x);
				}
				return string.Empty;
			}
			set
			{
				try
				{
					// If symbol is a declared and an array, you are not allowed to change the URL.
					if (_isDeclared && this._rapidDataInfo.IsArray)
						return;

					// remove controller url for  safe url.
					if (!value.StartsWith("RAPID") && value.StartsWith(DclBase.ControllerUrl))
						value = value.Substring(DclBase.ControllerUrl.Length + 1);

					// The dirty flag is set before the URL is assigned. The controller prefix and
					// its separator are removed first, so the comparison and the stored value are
					// both relative.
					if (_parentUrl != value)
						_declarationDirty = true;

					// Set the url.
					_parentUrl = value;
				}
				catch (Exception x)
				{
					ExceptionHelp.GenerateException(this, "set ParentUrl", x);
				}
			}
		}
		/// <summary>
		/// The Module Url that contains the data.
		/// </summary>
		public string ModuleUrl
		{
			get { return _moduleUrl; }
		}
		/// <summary>
		/// SafeSymbolType which indicates whether the data is a variable, a persistent or a constant.
		/// AccessMode.Read/AccessMode.Write.
		/// </summary>
		public SymbolType SymbolType
		{
			get { return _symbolType; }
			set
			{
				if (_symbolType != value)
					_declarationDirty = true;
				_symbolType = value;
			}
		}
		/// <summary>
		/// True if the object is declared.
		/// </summary>
		protected bool IsDeclared
		{
			get { return _isDeclared; }
		}
		#endregion

		#region constructors
		/// <summary>
		/// Creates a new RapidData that is neither declared nor linked to any url.
		/// </summary>
		public RapidData()
		{
			try
			{
				// AddRef runs before anything else, including in every chained constructor, so
				// each instance counts exactly once and _rdBrowser is non-null before Init uses
				// it.
				AddRef();
				_rapidDataInfo = new RapidDataInfo();
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "RapidData", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "RapidData", ex);
			}
		}

		/// <summary>
		/// Creates a RapidData from the given data information.
		/// </summary>
		/// <param name="dataInfo">RapidDataInfo</param>
		public RapidData(RapidDataInfo dataInfo) : this()
		{
			try
			{
				Init(dataInfo);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "RapidData", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "RapidData", ex);
			}
		}
		/// <summary>
		/// Creates a RapidData that isn't declared and isn't linked to any url. This constructor is used to create a RapidData which isn't declared but has a declaration template.
		/// </summary>
		/// <param name="dataType">Data type for the new instance.</param>
		public RapidData(string dataType) : this()
		{
			try
			{
				string defValue;
				SymbolType tmpSymbolType;
				string tmpName;

				// Get data template.
				GetDataTypeTemplate(dataType, string.Empty, out tmpName, out tmpSymbolType, out defValue);

				// Init data
				Init(tmpName, dataType, tmpSymbolType);
				_declarationDirty = true;
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "RapidData", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "RapidData", ex);
			}
		}
		/// <summary>
		///Creates a RapidData that isn't declared but has a parentUrl. This constructor is used to create a RapidData which isn't declared but has a declaration template.
		/// </summary>
		/// <param name="dataType">Data type for the new instance.</param>
		/// <param name="parentUrl">The url of the parent/owner of owner.</param>
		public RapidData(string dataType, string parentUrl) : this(dataType, parentUrl, string.Empty)
		{
		}
		/// <summary>
		/// Creates a RapidData that isn't declared but has a parentUrl and datatype url. This constructor is used to create a RapidData which isn't declared but has a declaration template.
		/// And the url for the datatype is also know.
		/// </summary>
		/// <param name="dataType">Data type for the new instance.</param>
		/// <param name="parentUrl">The url of the parent/owner of owner.</param>
		/// <param name="datatypeUrl">The url of the datatype.</param>
		public RapidData(string dataType, string parentUrl, string datatypeUrl)
			: this(dataType, parentUrl, datatypeUrl, TextPos.Empty)
		{
		}
		/// <summary>
		/// Creates a RapidData that isn't declared but has a parentUrl and datatype url. This constructor is used to create a RapidData which isn't declared but has a declaration template.
		/// And the url for the datatype is also know.
		/// </summary>
		/// <param name="dataType">Data type for the new instance.</param>
		/// <param name="parentUrl">The url of the parent/owner of owner.</param>
		/// <param name="datatypeUrl">The url of the datatype.</param>
		/// <param name="posDeclOrgData">Position of declaration, when the declaration is changed, to compare the old and new behind.</param>
		public RapidData(string dataType, string parentUrl, string datatypeUrl, TextPos posDeclOrgData):this()
		{
			try
			{
				string defValue;
				SymbolType tmpSymbolType;
				string tmpName;

				// Get data template.
				this.GetDataTypeTemplate(dataType, parentUrl, posDeclOrgData, out tmpName, out tmpSymbolType, out defValue);

				// Init data
				Init(new RapidDataInfo(tmpName, String.Empty,dataType, tmpSymbolType, null, datatypeUrl));
				// Init takes the parent from the still-empty data URL; the new data belongs to parentUrl.
				ParentUrl = parentUrl;
				_declarationDirty = true;
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "RapidData", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "RapidData", ex);
			}
		}
		#endregion

		#region static constructor

		static RapidData()
		{
			try
			{
				_refCount = 0;
				// The lock object is the boxed value of _refCount at startup. It is a separate
				// object from the field, so changing _refCount never changes which object the lock
				// uses.
				_refCountObj = _refCount;
				_rgxIndent = new Regex(@"\S", RegexOptions.Compiled);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException("RapidData", "RapidData", ex);
			}
		}
		#endregion

		#region static methods
		/// <summary>
		/// Acces SetText via module.
		/// </summary>
		/// <param name="mod">Module to use.</param>
		/// <param name="textRange">TextPos with range of value.</param>
		/// <param name="text">new value.</param>
		/// <param name="mode">ReplaceMode.</param>
		/// <param name="queryMode">QueryMode.</param>
		internal void SetText(Module mod, TextPos textRange, string text, ReplaceMode mode, QueryMode queryMode)
		{
			try
			{
				mod.SetText(textRange, text, mode, queryMode);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "SetText", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "SetText", ex);
			}
		}

		/// <summary>
		/// Add reference to RapidDataBrowser.
		/// </summary>
		private void AddRef()
		{
			try
			{
				// Incrementing the counter and creating the browser lazily happen together under
				// the lock. Otherwise two instances created at the same time could each build
				// their own RapidDataBrowser.
				lock (_refCountObj)
				{
					_refCount++;
					if (_rdBrowser == null)
						_rdBrowser = new RapidDataBrowser();
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "AddRef", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "AddRef", ex);
			}
		}
		/// <summary>
		/// Takes out the internal data in the sent url.what I-th task,module and routine
		/// the sent url have.
		/// </summary>
		/// <param name="url">Url from witch the internal data should be taken out.</param>
		/// <param name="taskName">Name of task.</param>
		/// <param name="moduleName">Name of module.</param>
		/// <param name="routineName">Name of routine.</param>
		internal static void GetInternalData(string url, out string taskName, out string moduleName, out string routineName)
		{
			taskName = string.Empty;
			moduleName = string.Empty;
			routineName = string.Empty;

			try
			{
				// ControllerUrl RAPID does not include the keyword.
				int i = 0;
				// A full controller URL has two more leading segments than a "RAPID/..." URL. The
				// offset skips them so that the task, module and routine indexes line up for both
				// forms.
				if (url.StartsWith(DclBase.ControllerUrl))
					i = 2;

				// Split url into array.
				string[] allNames = url.Split('/');

				// Get data.
				if (allNames.Length > i + 1)
					taskName = allNames[i + 1];

				if (allNames.Length > i + 2)
					moduleName = allNames[i + 2];

				if (allNames.Length > i + 3)
					routineName = allNames[i + 3];
			}
			catch (Exception e)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("RapidData", "GetInternalData", e);
			}
		}
		/// <summary>
		/// Parses RapidDataType to type.
		/// </summary>
		/// <param name="dataType">Name of type to search for.</param>
		/// <returns>RapidDataType.</returns>
		private static RapidDataType ParseRapidDataTypeType(string dataType)
		{
			RapidDataType type = RapidDataType.UserDefined;
			try
			{
				// Loop to search for RapidDataType.
				RapidDataType tmpType = RapidDataType.None;
				// The loop walks the enum values in order, from None up to NoOfTypes, comparing
				// names without regard to case. If none matches, the result is UserDefined.
				while (tmpType < RapidDataType.NoOfTypes)
				{
					// Check if found.
					if (string.Compare(tmpType.ToString(), dataType, true) == 0)
					{
						type = tmpType;
						break;
					}

					tmpType++;
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(@"DclData/RapidData.cs", "ParseRapidDataTypeType", ex);
			}
			return type;
		}
		#endregion

		#region methods
		/// <summary>
		/// Writes the current value of the RapidDataInfo item to ControllerUrl specified.
		/// </summary>
		/// <param name="newValue">The value to be written.</param>
		private void WriteCurrentValue(string newValue)
		{
			try
			{
				_rdBrowser.WriteCurrentValue(this._rapidDataInfo, newValue);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "WriteCurrentValue", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "WriteCurrentValue", ex);
			}
		}
		/// <summary>
		/// Check if the declaration has more than one declaration on row.
		/// </summary>
		/// <param name="mod">The wanted module.</param>
		/// <param name="declPos">The current declaration position.</param>
		/// <returns>True if the declaration is the only one on its text rows.</returns>
		private bool singleDeclarationOnRow(Module mod, TextPos declPos)
		{
			bool single = true;
			try
			{
				// Get declaration text.
				string textDecl = mod.GetText(declPos.StartRow, declPos.EndRow);

				// Split by ';'.
				string[] arrayDecl = textDecl.Split(';');

				// If lenght is 2, row contains only current declation.
				single = (arrayDecl.Length == 2);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "singleDeclarationOnRow", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "singleDeclarationOnRow", ex);
			}
			return single;
		}

		/// <summary>
		/// Writes/deletes declaration value to parenturl. The sent data is written as declaration value when the value type is
		/// RapidDataValueType.DeclarationValue. Otherwice the data is sent in without any declaration and is then just an static assignment.
		/// </summary>
		/// <param name="newValue">The new value. Same requirements as in the declaration value requirements.</param>
		/// <param name="writeDeclaration">Write the declaration. If the declaration isn't declared this paramater doesn't have any
		/// meaning. In this case declaration will written anyway. If the declaration has changed and this value is set to false the declaration
		/// will be changed POSITION in the module. If this value is set to true the declaration will be copied to the wanted POSITION in the module. The declaration will then bt duplicated in the code.</param>
		/// <param name="delete">Removes the declaration from Rapid give parentUrl.</param>
		/// <param name="queryMode">Queries the user whether write operations are to be done automatically or not.</param>
		private void WriteDeclarationValue(string newValue, bool writeDeclaration, bool delete, QueryMode queryMode)
		{
			try
			{
				// Constants and persistents must always have an initial value. Only VAR may be
				// written with an empty value, and a delete ignores the value altogether.
				if ((!delete) && this.SymbolType != SymbolType.VariableDeclaration && (newValue.Length == 0))
				{
					throw new System.ArgumentException("newValue must not be empty for this symbol type.","newValue");
				}

				TextPos declPos = new TextPos();
				TextPos posDeclOrgData = new TextPos();

				string searchUrl = this._rapidDataInfo.Url;
				// An undeclared symbol has no URL of its own, so the module is found through the
				// parent URL where the declaration will be inserted.
				if (!_isDeclared)
					searchUrl = _parentUrl;

				using (Module mod = new Module(CreateModuleInfo(searchUrl)))
				{
					TextPos valueRange;

					// Get the position of the declaration values.
					if (_isDeclared)
					{
						// Get old Declaration.
						mod.GetSymbolDeclaration(this._rapidDataInfo.Url, out declPos, out posDeclOrgData);

						// Delete data.
						if (delete)
						{
							// Check if row has more than one declaration.
							if (singleDeclarationOnRow(mod, declPos))
								SetText(mod, new TextPos(declPos.StartRow, 1, declPos.EndRow, -1), string.Empty, DRAVEVIO.Robotics.Dcl.Rapid.ReplaceMode.Insert, queryMode);
							else
								SetText(mod, declPos, string.Empty, DRAVEVIO.Robotics.Dcl.Rapid.ReplaceMode.Insert, queryMode);

							// Set declaration value empty.
							_rapidDataInfo = new RapidDataInfo(_rapidDataInfo.DataType);

							// Return from sub.
							return;
						}
						else
						{
							// If the declarastion only is changed the old declaration will be deleted and the new will be declared.
							if (writeDeclaration)
							{
								valueRange = declPos;

								newValue = BuildDeclarationValue(newValue);
							}
								// Only write/change the new value.
							else
							{
								// Check if new value and datatype not sent in.
								if (
									(_rapidDataInfo.SymbolType == SymbolType.VariableDeclaration) && (posDeclOrgData.EndRow == 0) && (posDeclOrgData.EndColumn == 0) &&
									(posDeclOrgData.StartRow == 0) && (posDeclOrgData.StartColumn == 0)
								)
								{
									// Change startpos and endpos to declaration values.
									posDeclOrgData.StartColumn = declPos.EndColumn;
									// A VAR declared without an initial value has an all-zero
									// value range. The range is collapsed to an empty span at the
									// end of the declaration, so the text is inserted rather than
									// replacing anything. With a declaration that ends at row 5,
									// column 20, the new range is start (5,20) and end (5,19).
									posDeclOrgData.StartRow = declPos.EndRow;
									posDeclOrgData.EndColumn = posDeclOrgData.StartColumn - 1;
									posDeclOrgData.EndRow = posDeclOrgData.StartRow;
									// The assignment operator is put in front because the
									// declaration has no value part yet. The inserted text then
									// reads as "VAR num x := 3;" and not as "VAR num x3;".
									newValue = " := " + newValue;
								}

								valueRange = posDeclOrgData;
							}
						}
					}
						// Simpel new assignment that wasn't declared.
					else
					{
						newValue = BuildDeclarationValue(newValue);
						valueRange = new TextPos();
					}

					// MAJOR update. Parent url changed.
					bool parentUrlChanged = _parentUrl != GetParentUrl(_rapidDataInfo.Url);
					// The parent URL moving away from the declared one means the declaration has
					// to be removed where it is and inserted under the new parent. Only a change
					// of value is a plain text replacement.
					if (parentUrlChanged)
					{
						string moduleNameOld = string.Empty;
						string moduleNameNew = string.Empty;

						RapidDataInfo rapidDataInfoOld = _rapidDataInfo;
						string oldValue = string.Empty;

						if (_isDeclared)
						{
							// Get module names from declared url and new url.
							string tmpStr;
							GetInternalData(_rapidDataInfo.Url, out tmpStr, out moduleNameOld, out tmpStr);
							GetInternalData(this._parentUrl, out tmpStr, out moduleNameNew, out tmpStr);
							// The old value text is captured before the declaration is deleted,
							// because it is needed to rebuild the old declaration if inserting
							// under the new parent fails.
							oldValue = mod.GetText(posDeclOrgData);
							rapidDataInfoOld = _rapidDataInfo;

							// Remove old declaration.
							if (singleDeclarationOnRow(mod, valueRange))
							{
								SetText(mod, new TextPos(valueRange.StartRow, 1, valueRange.EndRow, -1), string.Empty, DRAVEVIO.Robotics.Dcl.Rapid.ReplaceMode.Insert, queryMode);
							}
							else
							{
								SetText(mod, valueRange, string.Empty, DRAVEVIO.Robotics.Dcl.Rapid.ReplaceMode.Insert, queryMode);
							}

							// Set declaration value empty.
							_rapidDataInfo = new RapidDataInfo(_rapidDataInfo.DataType);
						}

						// Insert in new url.
						mod.GetObjectListExt(this._parentUrl, RobObjectListType.Datalists, out valueRange);
						try
						{
							StringBuilder stb;
							// New value in the same module?
							if (moduleNameOld == moduleNameNew)
							{
								IndentNewValue(mod, valueRange, newValue, out stb);
								SetText(mod, valueRange, stb.ToString(), ReplaceMode.BeforeAll, queryMode);
							}
							else
							{
								using (Module modNewUrl = new Module(CreateModuleInfo(_parentUrl)))
								{
									// Add new declaration.
									IndentNewValue(modNewUrl, valueRange, newValue, out stb);
									SetText(modNewUrl, valueRange, stb.ToString(), ReplaceMode.BeforeAll, queryMode);
								}
							}
						}
						catch (Exception ex)
						{
							// Restore the declaration if something went wrong.
							if (_isDeclared)
							{
								// _isDeclared is cleared for the recursive call so that it takes
								// the not-declared path and builds a complete declaration under
								// the old parent. The old name, type and local or shared flags are
								// restored first, because BuildDeclarationValue reads them.
								_isDeclared = false;

								this._name = rapidDataInfoOld.Name;
								this._parentUrl = GetParentUrl(rapidDataInfoOld.Url);
								this._symbolType = rapidDataInfoOld.SymbolType;
								this._local = this._originalLocal;
								this._shared = this._originalShared;
								this.WriteDeclarationValue(oldValue, true, false, queryMode);
								this._isDeclared = true;
							}
							// Rethrowing with "throw ex" resets the stack trace to this line. The
							// outer catch still wraps or rethrows the exception.
							throw ex;
						}
					}
						// MINOR update. SetText to url.
					else
					{
						SetText(mod, valueRange, newValue, ReplaceMode.Insert, queryMode);
					}

					// Update internal data if a declaration has been written.
					if (writeDeclaration)
						UpdateInternalData(RapidDataInfo.CreateFromUrl(String.Format("{0}/{1}", this._parentUrl, this.Name)));
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "WriteDeclarationValue", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "WriteDeclarationValue", ex);
			}
		}
		/// <summary>
		/// Indent new value.
		/// </summary>
		/// <param name="mod">The module.</param>
		/// <param name="tpChangePos">Position to new value.</param>
		/// <param name="stNewValue">Value to group.</param>
		/// <param name="sb">The stringbuilder.</param>
		private void IndentNewValue(Module mod, TextPos tpChangePos, string stNewValue, out StringBuilder sb)
		{
			sb = new StringBuilder();
			try
			{
				string rowBefore = mod.GetText(tpChangePos.StartRow, tpChangePos.StartRow);
				Match indentMatch = _rgxIndent.Match(rowBefore);
				// The indent is the leading whitespace up to the first non-whitespace character.
				// If the row is blank, the match index is 0 and no indent is copied.
				string indent = rowBefore.Substring(0, indentMatch.Index);
				// A single-row range whose start is after its end is an empty insertion point. The
				// new declaration is then placed one tab deeper than the existing row.
				if (tpChangePos.StartRow == tpChangePos.EndRow && tpChangePos.StartColumn > tpChangePos.EndColumn)
				{
					indent += "\t";
				}
				// The leading newline puts the new declaration on its own row after the insertion
				// point.
				sb.Append("\n");
				sb.Append(indent);
				sb.Append(stNewValue);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "IndentNewValue", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "IndentNewValue", ex);
			}
		}
		/// <summary>
		/// Get the parent url.
		/// </summary>
		/// <param name="dataUrl">The data url.</param>
		/// <returns>The parent url.</returns>
		private string GetParentUrl(string dataUrl)
		{
			try
			{
				// Get last (last name is this object name).
				int lastPos = dataUrl.LastIndexOf('/');
				if (lastPos != -1)
					return dataUrl.Substring(0, lastPos);
				else
					return string.Empty;
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetParentUrl", ex);
				throw;
			}
		}

		/// <summary>
		/// Initializes the instance with sent name, dataType and symboltype (new declaration).
		/// </summary>
		/// <param name="name">Name of the data item, e.g. toolData%"myTool"%.</param>
		/// <param name="dataType">Type of data, e.g. tooldata.</param>
		/// <param name="symbolType">Symbol type of item. Use the enumeration DataSymbolType for possible values.</param>
		private void Init(string name, RapidDataType dataType, SymbolType symbolType)
		{
			try
			{
				Init(name, dataType.ToString(), symbolType);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "Init", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Init", ex);
			}
		}

		/// <summary>
		/// Initializes the instance with sent name, dataType and symboltype.
		/// </summary>
		/// <param name="name">Name of the data item, e.g. toolData%"myTool"%.</param>
		/// <param name="dataType">SafeName of type of data, e.g. tooldata.</param>
		/// <param name="symbolType">Symbol type of item. Use the enumeration DataSymbolType for possible values.</param>
		private void Init(string name, string dataType, SymbolType symbolType)
		{
			try
			{
				Init(new RapidDataInfo(name, string.Empty, dataType, symbolType, null));
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "Init", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Init", ex);
			}
		}

		/// <summary>
		/// Initializes the instance with the SafeRapidData as given in the sent RapidDataInfo.
		/// </summary>
		/// <param name="dataInfo">Data information.</param>
		private void Init(RapidDataInfo dataInfo)
		{
			try
			{
				UpdateInternalData(dataInfo);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "Init", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Init", ex);
			}
		}

		/// <summary>
		/// Get the definition of given data type.
		/// </summary>
		/// <param name="dataType">RapidDataType as string to get definitions of. E.g. "cnvtrckpar".</param>
		/// <returns>Returns the RapidDataDefinition of typeName.</returns>
		private RapidDataDefinition GetDataTypeDefinition(string dataType)
		{
			try
			{
				RapidDataInfo dataTypeInfo = _rdBrowser.GetRapidData(dataType);
				return new RapidDataDefinition(dataTypeInfo.Url);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "GetDataTypeDefinition", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetDataTypeDefinition", ex);
			}
			return null;
		}

		/// <summary>
		/// Updates various information inside internal data when RapidDataInfo is changed,
		/// like Url, Name, Local etc.
		/// </summary>
		/// <param name="dataInfo">Data information.</param>
		protected void UpdateInternalData(RapidDataInfo dataInfo)
		{
			try
			{
				_rapidDataInfo = dataInfo;

				// RapidData
				this.Url = _rapidDataInfo.CompleteUrl;
				_name = _rapidDataInfo.Name;
				_symbolType = _rapidDataInfo.SymbolType;

				// We read local prop and (share) prop only if the Url isn't empty.
				RobSymbolDynamic symbolDynamic;
				// Local and shared are read from the controller only for a symbol that has a URL.
				// For a new symbol the values already set, such as _shared from the template, are
				// kept.
				if (_rapidDataInfo.Url != string.Empty)
				{
					try
					{
						// Get object properties from controller.
						symbolDynamic = _rdBrowser.GetRapidDataProperties(_rapidDataInfo.Url);

						// Assign "local" and "shared"
						_local = ((int)symbolDynamic.Prop2 == 1);

						// Bug in robapi. Check right symbol type.
						if (_symbolType == SymbolType.Persistent || _symbolType == SymbolType.VariableDeclaration)
							_shared = ((int)symbolDynamic.Prop9 == 1);
						else if (_symbolType == SymbolType.Constant)
							_shared = ((int)symbolDynamic.Prop5 == 1);
						else
							_shared = ((int)symbolDynamic.Prop6 == 1);
					}
					catch(Exception ex)
					{
						// Ignore if property couldn't be read. This can occur when recordset is changed but not in controller...
						ExceptionHelp.TraceUnhandledSystemExceptions(this, "UpdateInternalData", ex);
					}
				}

				// Save local and shared as original.
				_originalLocal = _local;
				_originalShared = _shared;

				// Module url.
				_parentUrl = GetParentUrl(_rapidDataInfo.Url);
				string dummy;
				string moduleName;
				string routineName;
				GetInternalData(this.ParentUrl, out dummy, out moduleName, out routineName);
				// Without a routine segment the parent is the module itself. Otherwise the module
				// is one level above the routine.
				if (routineName == string.Empty)
					_moduleUrl = this.ParentUrl;
				else
					_moduleUrl = GetParentUrl(this.ParentUrl);

				_declarationDirty = false;

				// Set declared true if an url is sent.
				_isDeclared = (Url.Length != 0);

				//support for re-write declaration after an exception.
				_lastDeclarationValue = string.Empty;
				_hResWriting = 0;
				_forceWriting = false;
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "UpdateInternalData", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "UpdateInternalData", ex);
			}
		}

		/// <summary>
		/// Check If Persistent Symbol is global persistent. Persistents can be declared
		/// on module level and routine level, this method checks module level.
		/// </summary>
		/// <returns>True if it's a global peristent in RAPID.</returns>
		private bool IsGlobalPers()
		{
			bool isGlobalPers = false;

			try
			{
				using (Module mod = new Module(CreateModuleInfo(_rapidDataInfo.Url)))
				{
					// Get declaration as string.
					TextPos declPos, posDeclOrgData;
					mod.GetSymbolDeclaration(this._rapidDataInfo.Url, out declPos, out posDeclOrgData);
					string decl = mod.GetText(declPos);

					// Check if it's a global persistent.
					isGlobalPers = decl.ToLower().Trim().StartsWith("pers");
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "IsGlobalPers", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "IsGlobalPers", ex);
			}
			return isGlobalPers;
		}

		#region security
		/// <summary>
		/// Create module info from url.
		/// </summary>
		/// <param name="url">Url to create module info from.</param>
		/// <returns>Module info.</returns>
		protected ModuleInfo CreateModuleInfo(string url)
		{
			try
			{
				string taskName;
				string moduleName;
				string routineName;

				GetInternalData(url, out taskName, out moduleName, out routineName);
				TaskInfo taskInfo = new TaskInfo(taskName);
				return new ModuleInfo(moduleName, taskInfo);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "CreateModuleInfo", gex);
				throw;
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CreateModuleInfo", ex);
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Builds a declaration value. The value is based on describing all the locals.
		/// </summary>
		/// <param name="newValue">New value to be taken into the declaration value.</param>
		/// <returns>Return a declaration based on type, local and sent in newValue.</returns>
		protected string BuildDeclarationValue(string newValue)
		{
			try
			{
				StringBuilder declarationValue = new StringBuilder();

				// Local?
				string dummy;
				string moduleName;
				string routineName;
				GetInternalData(ParentUrl, out dummy, out moduleName, out routineName);
				// LOCAL is only valid at module level, so it is left out for data declared inside
				// a routine, even when _local is set.
				if (_local && (routineName == string.Empty))
				{ 
					declarationValue.Append("LOCAL ");
				}

				// Task?
				if (_shared)
					declarationValue.Append("TASK ");

				// Symboltype? If Field, there are no prefix - just add name.
				switch(_symbolType)
				{
					case SymbolType.VariableDeclaration:		declarationValue.Append("VAR ");		break;
					case SymbolType.Persistent:		declarationValue.Append("PERS ");		break;
					case SymbolType.Constant:		declarationValue.Append("CONST ");		break;
				}

				// Add type name and object name.
				int lastSlash = _rapidDataInfo.DataType.LastIndexOf("/");
				if (lastSlash == -1)
				{ 
					declarationValue.Append(_rapidDataInfo.DataType);
				}
				else
				{
					declarationValue.Append(_rapidDataInfo.DataType.Substring(lastSlash+1));
				}
				declarationValue.Append(" ");
				declarationValue.Append(_name);

				// Add dimensions.
				if (_rapidDataInfo.IsArray)
				{
					declarationValue.Append("{");
					for (int i=0; i<_rapidDataInfo.Dimensions.Length; i++)
					{
						declarationValue.Append(_rapidDataInfo.Dimensions[i].ToString());
						declarationValue.Append(",");
					}
					// The trailing comma is removed, so dimensions 2 and 3 produce "{2,3}". This
					// relies on IsArray meaning there is at least one dimension.
					declarationValue.Remove(declarationValue.Length-1, 1);
					declarationValue.Append("}");
				}

				// Assign new value if it it a value type.
				if (_rapidDataInfo.IsValueType)
				{
					// If the value is empty, the declaration is written without ":=", for example
					// "VAR num x;".
					if (newValue.Length != 0)
						declarationValue.Append(":=");
					declarationValue.Append(newValue);
				}

				// Add statement terminator.
				declarationValue.Append(";");

				// return
				return declarationValue.ToString();
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "BuildDeclarationValue", ex);
				throw;
			}
		}

		/// <summary>
		/// Get declaration and data, when this class is given by type.
		/// </summary>
		/// <param name="dataType">Rapid data type, e.g tooldata.</param>
		/// <param name="moduleURL">The url of from where the dataType should be found.</param>
		/// <param name="name">Rapid object initial name.</param>
		/// <param name="symbolType">Rapid SafeSymbolType, e.g. VariableDeclaration or Persistent.</param>
		/// <param name="defValue">Value inside declaration.</param>
		protected virtual void GetDataTypeTemplate(string dataType, string moduleURL, out string name, out SymbolType symbolType, out string defValue)
		{
			name = string.Empty;
			symbolType = SymbolType.VariableDeclaration;
			defValue = string.Empty;

			try
			{
				// Get declaration and data.
				GetDataTypeTemplate(dataType, moduleURL, TextPos.Empty, out name, out symbolType, out defValue);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "GetDataTypeTemplate", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetDataTypeTemplate", ex);
			}
		}

		/// <summary>
		/// Get declaration and data, when this class is given by type.
		/// This method gets declaration even if the object is declared.
		/// If no individual declaration can be found, the common declaration for the type will be returned.
		/// </summary>
		/// <param name="dataType">Rapid data type, e.g tooldata.</param>
		/// <param name="moduleURL">The url of from where the dataType should be found.</param>
		/// <param name="posDeclOrgData">Position of original data.</param>
		/// <param name="name">Rapid object initial name.</param>
		/// <param name="symbolType">Rapid SafeSymbolType, e.g. VariableDeclaration or Persistent.</param>
		/// <param name="defValue">Value inside declaration.</param>
		private void GetDataTypeTemplate(string dataType, string moduleURL, TextPos posDeclOrgData, out string name, out SymbolType symbolType, out string defValue)
		{
			// initialize.
			name = string.Empty;
			symbolType = SymbolType.VariableDeclaration;

			try
			{
				defValue = SymbolDefinition.GetDataTypeTemplate(dataType, moduleURL, posDeclOrgData);

				// Split name, datatype and value.
				int pos = defValue.IndexOf(":=");
				if (pos != -1)
				{
					// Get name from front.
					name = defValue.Substring(0, pos);

					// Get RapidDataType  and KeyWord
					string[] nameArray = name.Trim().Split(' ');

					// Verify name.
					name = nameArray[nameArray.Length-1];
					// A name of one character or less is replaced by the type name followed by
					// "1", for example "tooldata1".
					if (name.Length <= 1)
						name = dataType + "1";

					// Verify SymbolType.
					switch (nameArray[0])
					{
						case "CONST":
							symbolType = SymbolType.Constant;
							break;
						case "TASK":
							{
								// After TASK, the second keyword decides the symbol type. Anything
								// other than VAR is taken as PERS.
								if (nameArray[1].ToUpper() == "VAR")
								{
									symbolType = SymbolType.VariableDeclaration;
									this._shared = true;
								}
								else
								{
									symbolType = SymbolType.Persistent;
									this._shared = true;
								}
								break;
							}
						case "PERS":
							symbolType = SymbolType.Persistent;
							this._shared = false;
							break;
						default:
							symbolType = SymbolType.VariableDeclaration;
							break;
					}

					// Get value.
					defValue = defValue.Substring(pos+2).Trim();
					// The trailing ';' is removed from the value part. This assumes the template
					// ends with ';'.
					defValue = defValue.Remove(defValue.Length-1, 1);

					// If value is empty, get value from typename.
					if (defValue == string.Empty)
					{
						// Get type's declaration and definitin.
						string definitionDataType;
						// For a declared symbol, its own URL is used to get the definition.
						// Otherwise the type is resolved as a URL or looked up by name.
						if ((_isDeclared) && (_rapidDataInfo.Url != null))
						{
							// Get type's declaration and definitin.
							definitionDataType = _rapidDataInfo.Url;
						}
						else
						{
							// First check if type is given as url.
							char[] slashDelim = new char[] {'/'};
							pos = dataType.IndexOfAny(slashDelim);
							if (pos != -1)
							{
								if (dataType.StartsWith(DclBase.ControllerUrl))
								{
									definitionDataType = dataType.Remove(0,DclBase.ControllerUrl.Length);
								}
								else
								{
									definitionDataType = dataType;
								}
							}
							else
							{
								// Get type's declaration and definitin.
								RapidDataInfo rapidDataType;
								if (moduleURL != null && moduleURL != String.Empty)
								{
									// Get module name from url.
									string moduleName = moduleURL.Trim(slashDelim).Split(slashDelim)[2];

									// Get data type by name in module.
									rapidDataType = _rdBrowser.GetRapidData(moduleName, dataType);
								}
								else
									rapidDataType = _rdBrowser.GetRapidData(dataType);

								definitionDataType = rapidDataType.Url;
							}
						}

						// Fill in the declaration from the type definition.
						RapidDataDefinition dataDef = new RapidDataDefinition(definitionDataType);
						defValue = dataDef.ToString();
					}
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "GetDataTypeTemplate", gex);
				throw;
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetDataTypeTemplate", ex);
				throw;
			}
		}

		#region Dispose
		/// <summary>
		/// Releases the unmanaged resources used by the Dcl.Rapid.RapidData and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources, false to
		/// release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!IsDisposed)
				{
					try
					{
						RapidDataBrowser rd = null;
						int refCount = 0;
						// The counter is decremented, and the browser is detached, inside the same
						// lock that AddRef takes. An AddRef that races with the last Dispose
						// therefore either keeps the shared browser or builds a new one; it never
						// gets a browser that is being released.
						lock (_refCountObj)
						{
							_refCount--;
							refCount = _refCount;

							// Now if this the last instance we release reference to RapidDataBrowser.
							// This is done inside this lock to make sure we don't miss that there are no new instances of RapidData that want to AddRef while we are releasing.
							if (_refCount <= 0)
							{
								// The count is clamped to zero so that an extra Dispose cannot
								// leave it negative. A negative count would stop the next AddRef
								// from being seen as the first one.
								_refCount = 0;
								rd = _rdBrowser;
								_rdBrowser = null;
							}
						}

						// The detached browser is disposed outside the lock, so no other instance
						// blocks while it is torn down. Only the instance that brought the count
						// to zero or below holds a non-null reference here.
						if (rd != null)
						{
							rd.Dispose();
							rd = null;	// To solve FxCop warning.
						}
						// The value taken under the lock is negative only when Dispose ran more
						// often than AddRef. It is traced and not thrown, so that disposal keeps
						// going.
						if (refCount < 0)
							NetTrace.Write("[Dcl.Data/RapidData] Too many Dispose()\n");
					}
					finally
					{
						// The base disposal runs in finally, so the object is marked disposed even
						// if releasing the browser throws. Because IsDisposed is checked first, a
						// second Dispose does not decrement the counter again.
						base.Dispose(disposing);
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "Dispose", ex);
			}
		}

		void IDisposable.Dispose()
		{
			base.Dispose();
		}
		#endregion

		/// <summary>
		/// Check if the new name is a valid name.
		/// </summary>
		/// <param name="name">Name to check.</param>
		/// <returns>True if name is valid otherwise false.</returns>
		public bool CheckValidName(string name)
		{
			try
			{
				if (name == String.Empty)
					return false;

				// Only first character of the name must be a letter. The rest can be letters, digits or underscore. E.g. a3b_C, accept case insensitive write format.
				Match match = System.Text.RegularExpressions.Regex.Match(name, @"[a-zA-Z]+\w*");
				// The whole name has to match: a letter first, then word characters. "3ab" and
				// "a-b" fail, and "a3b_C" passes.
				if (match.Value != name)
					return false;

				// Local variables are searched for in this module.
				// (Routines with same name can exist in several different modules).
				string taskName;
				string moduleName;
				string routineName;
				// Check new name.
				GetInternalData(this._parentUrl, out taskName, out moduleName, out routineName);

				// Get total number of symbols with the same name (in task and )
				SymbolInfo[] tmpInfo;
				SymbolInfo[] tmpInfoLocal = new SymbolInfo[0];
				tmpInfo = _rdBrowser.SearchSymbolByRegularExpresion(
					this._parentUrl,
					name,
					false,
					false, DRAVEVIO.Robotics.Dcl.Rapid.SymbolSearchMethod.InCurrentTask
					);

				// Get locals from module if not inside a routine.
				if (routineName.Length == 0 && (this._local == false))
					tmpInfoLocal = _rdBrowser.SearchSymbolByRegularExpresion(
						this._parentUrl,
						name,
						false,
						false,
						DRAVEVIO.Robotics.Dcl.Rapid.SymbolSearchMethod.InCurrentModule
						);

				// If no symbols with same name, new name is ok.
				if ((tmpInfo.Length + tmpInfoLocal.Length) == 0)
					return true;

				// Check if the found symboll with same name is this one trying to be filled in.
				if ((tmpInfo.Length == 1) && (_isDeclared) && (this._parentUrl == this.GetParentUrl(this._rapidDataInfo.Url)) && (this._parentUrl == GetParentUrl(tmpInfo[0].Url)) && (this._rapidDataInfo.Url == tmpInfo[0].Url))
					return true;

				if ((tmpInfoLocal.Length == 1) && (_isDeclared))
				{
					// If the found local symbol is this object, new name is ok.
					if (this._rapidDataInfo.Url == tmpInfoLocal[0].Url)
						return true;

					// if the new name is a local with declaration and it is the same as the found symbol, new name is ok.
					else if ((this._parentUrl == this.GetParentUrl(this._rapidDataInfo.Url)) && (this._parentUrl == GetParentUrl(tmpInfoLocal[0].Url)) && (this._rapidDataInfo.Url == tmpInfoLocal[0].Url))
						return true;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "CheckValidName", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckValidName", ex);
			}
			return false;
		}

		/// <summary>
		/// Gets an instance of the data type definition of this data.
		/// </summary>
		/// <returns>Returns an instance of the RapidDataDefinition class corresponding RapidDataType kind of recordset defined.</returns>
		public RapidDataDefinition GetDataTypeDefinition()
		{
			try
			{
			string rdUrl = this._rapidDataInfo.Url;
			if (!_isDeclared)
			{
				RapidDataInfo rdInfoStd = _rdBrowser.GetRapidData(this._rapidDataInfo.DataType);
				rdUrl = rdInfoStd.Url;
			}

				return new RapidDataDefinition(rdUrl);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "GetDataTypeDefinition", gex);
				throw;
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetDataTypeDefinition", ex);
				throw;
			}
		}

		/// <summary>
		/// Read values from controller.
		/// </summary>
		/// <param name="valueType">ValueType of data to read.</param>
		/// <returns>Current or Declaration value as string.</returns>
		public virtual string Read(ValueType valueType)
		{
			string retStr = string.Empty;

			try
			{
				// Search for declaration in controller if not already done.
				if (!this._isDeclared)
				{
					// Not declared, use the template from the parent url.
					SymbolType tmpSymbolType;
					string tmpName;
					this.GetDataTypeTemplate(this._rapidDataInfo.DataType, ParentUrl, out tmpName, out tmpSymbolType, out retStr);

					return retStr;
				}

				switch (valueType)
				{
					case ValueType.CurrentValue:
						retStr = _rdBrowser.ReadCurrentValue(this._rapidDataInfo);
						break;
					case ValueType.DeclarationValue:
						TextPos posDecl;
						TextPos posDeclOrgData;
						using (Module mod = new Module(CreateModuleInfo(this._rapidDataInfo.Url)))
						{
							//Show assignment even if the object doesn't exist in controller.
							mod.GetSymbolDeclaration(this._rapidDataInfo.Url, out posDecl, out posDeclOrgData);
							// A VAR with no initial value returns the type's default template, so
							// the declaration value shows an assignment anyway.
							if (
								(this._rapidDataInfo.SymbolType == SymbolType.VariableDeclaration) && (posDeclOrgData.EndRow == 0) && (posDeclOrgData.EndColumn == 0) &&
								(posDeclOrgData.StartRow == 0) && (posDeclOrgData.StartColumn == 0)
								)
							{
								string unusedName;
								SymbolType unusedType;
								this.GetDataTypeTemplate(this._rapidDataInfo.DataType, mod.Info.Url, out unusedName, out unusedType, out retStr);
							}
							else
								retStr = mod.GetText(posDeclOrgData);
							// An empty numeric value is reported as "0".
							if (retStr.Length == 0 && IsNumericRapidData(_rapidDataInfo.DataType))
								retStr = "0";
						}
						break;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "Read", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Read", ex);
			}
			return retStr;
		}

		/// <summary>
		/// Writes the value to the RAPID module. The declaration is updated or created as well it the new value is a value data type.
		/// </summary>
		/// <param name="newValue">The new value. The new values is NOT the declaration value, this parameter is valid in
		/// both ValueType.CurrentValue and ValueType.DeclarationValue. If ValueType.DeclarationValue is selected the
		/// value will be created into declaration mode as e.g. ":=3". Notice that the value must be valid in the method selected.
		/// </param>
		/// <param name="valueType">ValueType of data to write.</param>
		public virtual void Write(string newValue, ValueType valueType)
		{
			try
			{
				QueryMode queryMode = QueryMode.Check;

				if (_forceWriting)
					queryMode = QueryMode.NoCheck;

				// If not declared, parentUrl is required for empty declared symbols.
				if (!_isDeclared)
				{
					try
					{
						WriteDeclarationValue(newValue, _declarationDirty, false, queryMode);
					}
					catch (GeneralException ex)
					{
						// The error code and the value are stored so that Write(bool) can retry
						// the same declaration write.
						_hResWriting = (ReturnCodeRobAPI)ex.HResult;
						_lastDeclarationValue = newValue;
						throw;
					}
					return;
				}
				
				switch (_symbolType)
				{
					case SymbolType.Constant:
						try
						{
							WriteDeclarationValue(newValue, _declarationDirty, false, queryMode);
						}
						catch (GeneralException ex)
						{
							_hResWriting = (ReturnCodeRobAPI)ex.HResult;
							_lastDeclarationValue = newValue;
							throw;
						}
						break;
					case SymbolType.VariableDeclaration:
					case SymbolType.Persistent:
						if (valueType == RapidData.ValueType.DeclarationValue)
						{
							try
							{
								// If it isn't a value type there is only case when the declaration should be written: If the data name is changed.
								if (_rapidDataInfo.IsValueType)
								{
									WriteDeclarationValue(newValue, _declarationDirty, false, queryMode);
								}
								else if (_declarationDirty)
								{
									WriteDeclarationValue(newValue, _declarationDirty, false, queryMode);
								}
							}
							catch (GeneralException ex)
							{
								_hResWriting = (ReturnCodeRobAPI)ex.HResult;
								_lastDeclarationValue = newValue;
								throw;
							}
						}
						else
						{
							WriteCurrentValue(newValue);
						}
						break;
					// Fields have no declaration of their own, so only the current value is
					// written.
					case SymbolType.Field:
						WriteCurrentValue(newValue);
						break;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "Write", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Write", ex);
			}
		}

		private string _lastDeclarationValue;

		/// <summary>
		/// The code passed as a parameter in a WriteException.
		/// </summary>
		internal ReturnCodeRobAPI _hResWriting;

		private bool _forceWriting;

		/// <summary>
		/// To write in paramater previously passed for a try to write.
		/// </summary>
		/// <param name="force">To force write operation o not.</param>
		public void Write(bool force)
		{
			try
			{
				// Only if the exceptions was because of read only recordset or user needed confirmation.
				if ((force && (_hResWriting == ReturnCodeRobAPI.ErrReadOnly)) || 
					((_hResWriting == ReturnCodeRobAPI.ErrUserNeeded) || 
					(_hResWriting == ReturnCodeRobAPI.ErrUserLocked))
					)
				{
					_forceWriting = force;
				}
				Write(_lastDeclarationValue, ValueType.DeclarationValue);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "Write", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Write", ex);
			}
			finally
			{
				// The force flag holds for this retry only, whether it succeeds or fails.
				_forceWriting = false;
			}
		}

		/// <summary>
		/// Remove declaration statement.
		/// </summary>
		/// <param name="force">Force delete.</param>
		public void Delete(bool force)
		{
			try
			{
				// When force is set, the delete runs without asking the user.
				if (force)
					WriteDeclarationValue(string.Empty, false, true, QueryMode.NoCheck);
				else
					WriteDeclarationValue(string.Empty, false, true, QueryMode.Check);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "Delete", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Delete", ex);
			}
		}

		/// <summary>
		/// Validate the current value or declartion value.
		/// </summary>
		/// <param name="type">DeclarationValue or CurrentValue.</param>
		/// <param name="component">An out parameter to get the data component in which an error can occur, e.g. .trans.x</param>
		/// <returns>Returns a bool if the value is valid or not.</returns>
		public bool IsValidValue(RapidData.ValueType type, ref string component)
		{ 
			bool value = false;
			Module mod=null;
			try
			{
					string dataValue = this.Read(type);
					mod = GetModule(this.RapidDataInfo);
					ValidationStatus status = mod.ValidateData(this.RapidDataInfo.DataType, dataValue, out component);
					// The value is valid only when the status is Ok and no failing component was
					// reported.
					value = ((status == ValidationStatus.Ok) && (component == string.Empty));
			}
			finally
			{
				if (mod != null)
				{
					mod.Dispose();
				}
			}
			return value;
		}

		/// <summary>
		/// Gets an instance of the module using rapidDataInfo provided.
		/// </summary>
		/// <param name="info">rapidDataInfo of the module.</param>
		/// <returns> An instance of module.</returns>
		private Module GetModule(RapidDataInfo info)
		{
			TaskInfo taskInfo = new TaskInfo(info.TaskName);
			ModuleInfo modInfo = new ModuleInfo(info.ModuleName, taskInfo);
			return new Module(modInfo);
		}

		/// <summary>
		/// This method is only used in class RapidDataField an internal class in this library and should not be used elsewhere. 
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static bool IsNumericRapidData(string dataType)
		{
			bool value = false;
            try
            {
                string typeLower = dataType.ToLower();
                if (typeLower == "num" || typeLower == "dnum")
                {
                    value = true;
                }
                else
                {
                    // Search and find absolute url if sent in url is relative.
                    RapidDataInfo rapidDataType;
                    // This creates a separate browser, not the shared counted one, so the method
                    // can be called without any RapidData instance. It is released on return.
                    using (RapidDataBrowser browser = new RapidDataBrowser())
                    {
                        rapidDataType = browser.GetRapidData(dataType);

                        //	Set definition.
                        RapidDataDefinition rdDef = new RapidDataDefinition(rapidDataType.Url);
                        string name = rdDef.BaseDataType.Name.ToLower();
                        // A user-defined type counts as numeric when its base type is num or dnum.
                        if (name == "num" || name == "dnum")
                        {
                            value = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("RapidData", "IsNumericRapidData", ex);
            }
			return value;
		}
		#endregion
	}

}
