/*
 * Resolves Rapid data on a controller into a tree of typed definitions, and converts those
 * definitions to and from Rapid value strings. SymbolDefinition holds one static module connection
 * and a lock object shared by every instance. Its constructor calls Init and then GetDefinition.
 * GetDefinition connects if needed, runs the virtual GetDefinitionFromController, and disconnects
 * only if it opened the connection itself. RapidDataDefinition follows each URL through its symbol
 * properties until it reaches an atomic value or a record, and builds one child definition per
 * record component. FillFromString splits a bracketed value string with
 * RapidDataConverter.GetSubValues2 and hands each part to the matching component; the ToString
 * overloads join the components back together.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using DRAVEVIO.Robotics.Diagnostics;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// This structure specifies the info associated with a particular data type. 
	/// </summary>
	public struct DataTypeInfo
	{
		/// <summary>
		/// Text after the last '/' of the URL; if the URL has no '/', this is the whole URL.
		/// </summary>
		private string _name;
		private string _url;
		private SymbolType _symbolType;

		/// <summary>
		/// Gets the name of the data type.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Gets the URL of the data type. The URL is the resource locator, which uniquely identifies a resource on a controller. 
		/// </summary>
		public string Url
		{
			get
			{
				return _url;
			}
		}

		/// <summary>
		/// Gets the symbol type of the resource. 
		/// </summary>
		public SymbolType SymbolType
		{
			get
			{
				return _symbolType;
			}
		}

		/// <summary>
		/// LastIndexOf returns -1 when there is no '/', so Substring(0) keeps the full string. A
		/// null URL fails here and is rethrown as InvalidUrlException.
		/// </summary>
		internal DataTypeInfo(string url, SymbolType symbolType)
		{
			try
			{
				int i = url.LastIndexOf('/');
				_name = url.Substring(i + 1);
				_url = url;
				_symbolType = symbolType;
			}
			catch (Exception ex)
			{
				throw new InvalidUrlException(ex, "DataTypeInfo", "Dcl.Data/RapidDataDefinition.cs", null);
			}
		}
	}

	/// <summary>
	/// Specifies the Rapid data base class.
	/// </summary>
	public class SymbolDefinition
	{
		private const string FILENAME = "Dcl.Data/SymbolDefinition.cs";
		internal string _name;
		internal string _url;
		/// <summary>
		/// One module connection shared by all definitions. It is open only while _bConnected is
		/// true, and the static methods read and change it under the lock on _refModServer.
		/// </summary>
		private static Module _modServer = null;
		private static object _refModServer;
		/// <summary>
		/// Register of definitions that are already resolved. It is created by Connect and disposed
		/// by Disconnect, so GetDefinitionFromController can use it only while connected.
		/// </summary>
		protected static RapidDataBrowser _rdBrowser;
		private static bool _bConnected = false;

		/// <summary>
		/// Gets the name of the Rapid data.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Static constructor.
		/// </summary>
		static SymbolDefinition()
		{
			_modServer = null;
			_bConnected = false;
			// The type object serves as the single lock target for every access to the shared
			// connection state.
			_refModServer = typeof(SymbolDefinition);
		}

		/// <summary>
		/// If the URL contains no '/', _name stays null.
		/// </summary>
		protected SymbolDefinition(string url)
		{
			try
			{
				Diagnostics.ObjectTracker.Add(this);

				int i = url.LastIndexOf("/");
				if (i != -1)
				{
					_name = url.Substring(i + 1);
				}
				_url = url;

				// Init must run first so that a subclass's collections exist before GetDefinition
				// fills them from the controller.
				Init();

				GetDefinition(url);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "SymbolDefinition", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "SymbolDefinition", ex);
			}
		}

		/// <summary>
		/// If a connection is already open, returns the given URL unchanged. Otherwise it opens the
		/// module for that URL, creates the browser on success, and returns the opened module's URL
		/// instead.
		/// </summary>
		private static string Connect(string url)
		{
			string taskUrl = url;
			try
			{
				// is it already connected?
				if (_bConnected)
				{
					return taskUrl;
				}

				_modServer = InitModuleConnection(url);
				_bConnected = (_modServer != null);
                if (_bConnected && _rdBrowser == null)
                {
                    _rdBrowser = new RapidDataBrowser();
                }
				taskUrl = _modServer.Info.Url;
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(FILENAME, "Connect", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(FILENAME, "Connect", ex);
			}
			return taskUrl;
		}

		/// <summary>
		/// Releases the shared module and browser and clears the connected flag, so the next
		/// GetDefinition call opens a fresh connection.
		/// </summary>
		private static void Disconnect()
		{
			try
			{
				if (_modServer != null)
				{
					_modServer.Dispose();
					_modServer = null;
				}

                if (_rdBrowser != null)
                {
                    _rdBrowser.Dispose();
                    _rdBrowser = null;
                }
				_bConnected = false;
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(FILENAME, "Disconnect", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(FILENAME, "Disconnect", ex);
			}
		}

		/// <summary>
		/// For a non-empty URL, the task and module parts are extracted from it and rebuilt under
		/// the controller URL. For an empty URL, the first task is used. Null is returned when
		/// there is no task, or when that task has no modules.
		/// </summary>
		internal static Module InitModuleConnection(string url)
		{
			try
			{
				if (url.Length != 0)
				{
					String task, module, routine;

					RapidData.GetInternalData(url, out task, out module, out routine);

					// The text is in the form controller/RAPID/task/module.
					ModuleInfo mInfo = ModuleInfo.CreateFromUrl(string.Format("{0}/RAPID/{1}/{2}", DclBase.ControllerUrl, task, module));

					return new Module(mInfo);
				}
				else
				{
					using (Rapid rapid = new Rapid())
					{
						TaskInfo[] listOfTasks = rapid.Tasks;

						if (listOfTasks.Length > 0)
						{
							using (Task task = new Task(listOfTasks[0]))
							{
								ModuleInfo[] listOfModules = task.Modules;

								foreach (ModuleInfo mInfo in listOfModules)
								{
									// The name comparison ignores case: a module called "base" or
									// "Base" is chosen before falling back to the first module in
									// the list.
									if (mInfo.Name.ToUpper() == "BASE")
									{
                                        return new Module(mInfo);
									}
								}

								if (listOfModules.Length > 0)
								{
                                    return new Module(listOfModules[0]);
								}
							}
						}
					}
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(FILENAME, "InitModuleConnection", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(FILENAME, "InitModuleConnection", ex);
			}

			return null;
		}

		/// <summary>
		/// Runs inside the shared lock. When a connection is already open, as it is for a component
		/// built while its parent is being resolved, that connection is reused and left open.
		/// </summary>
		private void GetDefinition(string startUrl)
		{
			try
			{
				lock (_refModServer)
				{
					if (_bConnected)
					{
						GetDefinitionFromController(startUrl);
					}
					else
					{
						try
						{
							// An empty URL makes InitModuleConnection pick the default module of
							// the first task.
							Connect(String.Empty);

							if (_bConnected)
							{
								GetDefinitionFromController(startUrl);
							}
						}
						finally
						{
							// Runs only in the branch that opened the connection, so only the
							// outermost definition closes it, after all nested components are
							// resolved.
							Disconnect();
						}
					}
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetDefinition", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetDefinition", ex);
			}
		}
       
		/// <summary>
		/// The URL is cut so that it starts at "RAPID"; for example "ctrl/RAPID/T/M/x" becomes
		/// "RAPID/T/M/x". If "RAPID" does not occur, an empty SymbolData is returned without
		/// querying anything.
		/// </summary>
		internal static SymbolData GetSymbolProperties(string url)
		{
			string rurl = url;

			int i = rurl.IndexOf("RAPID");
			try
			{
				SymbolData s = new SymbolData();
				if (i != -1)
				{
					if (i != 0)
					{
						rurl = rurl.Substring(i);
					}

					lock (_refModServer)
					{
						if (_bConnected)
						{
							s = _modServer.GetSymbolProperties(rurl);
						}
						else
						{
							Module module = null;
							try
							{
								// A URL with no module part is opened through the default module;
								// any other URL is opened through its own module. That module is
								// used only for this one query and disposed afterwards.
								if (IsBuiltIn(url))
								{
									module = InitModuleConnection(string.Empty);
								}
								else
								{
									module = InitModuleConnection(url);
								}

								s = module.GetSymbolProperties(rurl);
							}
							finally
							{
								// If InitModuleConnection failed, module is null and there is
								// nothing to release.
								if (module != null)
									module.Dispose();
							}
						}
					}
				}

				return s;
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(FILENAME, "GetSymbolProperties", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(FILENAME, "GetSymbolProperties", ex);
			}

			return null;
		}

		/// <summary>
		/// A URL counts as built-in when it yields an empty module name.
		/// </summary>
		internal static bool IsBuiltIn(string url)
		{
			try
			{
				String module, task, routine;
				RapidData.GetInternalData(url, out task, out module, out routine);
				return (module == String.Empty);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(FILENAME, "IsBuiltIn", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(FILENAME, "IsBuiltIn", ex);
			}

			return false;
		}

		internal static string GetDataTypeTemplate(string dataType, string moduleUrl)
		{
			try
			{
				return GetDataTypeTemplate(dataType, moduleUrl, TextPos.Empty);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(FILENAME, "GetDataTypeTemplate", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(FILENAME, "GetDataTypeTemplate", ex);
			}

			return string.Empty;
		}

		/// <summary>
		/// When no declaration position is given, it is taken from the module's data object list.
		/// The type name is the last path segment, so ".../mytype" becomes "mytype".
		/// </summary>
		internal static string GetDataTypeTemplate(string dataType, string moduleUrl, TextPos posDeclOrgData)
		{
			try
			{
				lock (_refModServer)
				{
					if (_bConnected)
					{
						TextPos declarationPos = posDeclOrgData;
						if (declarationPos == TextPos.Empty)
						{
							_modServer.GetObjectListExt(moduleUrl, RobObjectListType.Data, out declarationPos);
						}

						int index = dataType.LastIndexOf('/');
						string typeName = dataType;
						if (index != -1)
						{
							typeName = dataType.Substring(index + 1);
						}

						return _modServer.GenerateDataTypeTemplate(typeName, declarationPos);
					}
					else
					{
						try
						{
							// Connect returns the opened module's URL. The recursive call sees
							// _bConnected set and takes the connected branch; this works because
							// the lock is re-entrant on the same thread.
							string connectedModuleUrl = Connect(moduleUrl);
							return GetDataTypeTemplate(dataType, connectedModuleUrl, posDeclOrgData);
						}
						finally
						{
							Disconnect();
						}
					}
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(FILENAME, "GetDataTypeTemplate", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(FILENAME, "GetDataTypeTemplate", ex);
			}
			return string.Empty;
		}

		protected virtual void GetDefinitionFromController(string startUrl)
		{
		}

		protected virtual void Init() { }

		/// <summary>
		/// Needs an open shared connection and throws InvalidOperationException otherwise. It is
		/// reached only through GetDefinitionFromController, which runs in the connected state.
		/// </summary>
		protected SymbolInfo[] GetRecordComponents(string url)
		{
			if (!_bConnected)
			{
				throw new InvalidOperationException("[Dcl.Data] Error: The method GetRecordComponents in an object that is not connected !!!");
			}

			try
			{
				return _modServer.GetRecordComponents(url);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetRecordComponents", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetRecordComponents", ex);
			}
			return new SymbolInfo[0];
		}

		/// <summary>
		/// Only the six data-like symbol types listed produce a RapidDataDefinition. Any other type
		/// falls through to the InvalidUrlException at the end.
		/// </summary>
		internal static SymbolDefinition CreateFromURL(string url)
		{
			try
			{
				SymbolData s = GetSymbolProperties(url);

				switch (s.SymbolType)
				{
					case SymbolType.RapidData:
					case SymbolType.DataDeclaration:
					case SymbolType.AliasDataDeclaration:
					case SymbolType.RapidBit:
					case SymbolType.Variable:
					case SymbolType.Persistent:
						return new RapidDataDefinition(url);
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(FILENAME, "CreateFromURL", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(FILENAME, "CreateFromURL", ex);
			}

			throw new InvalidUrlException("Url does not points to a data definition or defined data", "CreateFromURL", FILENAME, null);
		}
	}

	/// <summary>
	/// Represents the definition of a Rapid data. This class can be used to assign a new data value to a rapid data on the controller.
	/// </summary>
	public class RapidDataDefinition : SymbolDefinition
	{
        /// <summary>
        /// None yields the bare value. Original also wraps it in the whitespace captured by
        /// FillFromString.
        /// </summary>
        public enum RapidDataFormat
        {
            None,
            Original
        }

		#region Member variables
		private string _value = string.Empty;
		/// <summary>
		/// Chain of types met while resolving the URL, one entry per atomic, record or bit level
		/// reached.
		/// </summary>
		internal ArrayList _dataType;
		internal DataTypeInfo _baseDataType;
		/// <summary>
		/// Set by SetAtomicValue. The Value setter has an effect only once this is true, so record
		/// definitions ignore assignments to Value.
		/// </summary>
		internal bool _lastLevel;
		/// <summary>
		/// One definition per record component, in the reverse of the order returned by
		/// GetRecordComponents. Stays null for atomic data.
		/// </summary>
		internal RapidDataDefinition[] _components;
		/// <summary>
		/// Whitespace that stood before and after this component's text in the last string given to
		/// the parent's FillFromString.
		/// </summary>
		private string _beforeStr = string.Empty;
		private string _afterStr = string.Empty;
		#endregion Member variables

		#region Member functios
		/// <summary>
		/// Gets the current data value.
		/// </summary>
		public string Value
		{
			// Always rebuilt from the current state through ToString(), rather than returned from
			// a stored string.
			get
			{
				string sValue = null;

				try
				{
					sValue = ToString();
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "get_Value", ex);
				}
				return sValue;
			}
			set
			{
				try
				{
					if (_lastLevel)
					{
						SetAtomicValue(value);
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set_Value", ex);
				}
			}
		}

		/// <summary>
		/// Returns the StructureComponents which are the main parts of this data
		/// </summary>
		public RapidDataDefinition[] Components
		{
			get
			{
				return _components;
			}
		}

		internal string AfterStr
		{
			get
			{
				return _afterStr;
			}
			set
			{
				_afterStr = value;
			}
		}

		internal string BeforeStr
		{
			get
			{
				return _beforeStr;
			}
			set
			{
				_beforeStr = value;
			}
		}

		/// <summary>
		/// Gets the Data type information.
		/// </summary>
		public DataTypeInfo[] DataType
		{
			get
			{
				DataTypeInfo[] result = null;

				try
				{
					// Copies the internal list into a new array, so the caller receives a snapshot
					// of the type chain.
					result = new DataTypeInfo[_dataType.Count];
					for (int i = 0; i < _dataType.Count; i++)
					{ 
						result[i] = (DataTypeInfo)_dataType[i];
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "get_DataType", ex);
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the Basic data type information.
		/// </summary>
		public DataTypeInfo BaseDataType
		{
			get
			{
				return _baseDataType;
			}
		}
		#endregion Member functios

		#region Constructors
		internal RapidDataDefinition(string url)
			: base(url)
		{ }
		#endregion Constructors

		/// <summary>
		/// Stores the value normalised by base type name. Bool becomes "TRUE" or "FALSE". String
		/// has its first and last characters removed: "\"ab\"" gives ab. Null, or an empty string
		/// for a number, gives "0".
		/// </summary>
		private void SetAtomicValue(string newValue)
		{
			try
			{
				if (String.Compare(_baseDataType.Name, RapidDataType.Bool.ToString(), true) == 0)
				{
					if (newValue == null)
					{
						_value = false.ToString().ToUpper();
					}
					else
					{
						// Any text other than "true" in some casing is stored as FALSE; for
						// example "yes" becomes "FALSE".
						bool value = (newValue.ToUpper() == "TRUE");
						_value = value.ToString().ToUpper();
					}
				}
				else if (String.Compare(_baseDataType.Name, RapidDataType.String.ToString(), true) == 0)
				{
					if (newValue == null)
					{
						_value = string.Empty;
					}
					else
					{
						_value = newValue.Substring(1, newValue.Length - 2);
					}
				}
				else if (newValue == null)
				{
					_value = "0";
				}
				else if (newValue.Length == 0)
				{
					_value = "0";
				}
				else
				{
					// convert to Invariant format
					NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;
					double val = Double.Parse(newValue, nfi);
					// Numbers are stored with 9 significant digits: "3.14159265358979" becomes
					// "3.14159265".
					string format = "G9";

					if (String.Compare(_baseDataType.Name, RapidDataType.DNum.ToString(), true) == 0)
					{
						// Only whole DNum values get more digits: G14 when the input has an 'E',
						// G16 otherwise. For example "1E3" becomes "1000".
						if (IsInteger(val))
						{
							if (IsExponential(newValue))
							{
								format = "G14";
							}
							else
							{
								format = "G16";
							}
						}
					}

					_value = val.ToString(format, nfi);
				}
			}
			catch (Exception ex)
			{
				string errMsg;
				if (newValue != null)
				{
					errMsg = String.Format("[Dcl.Data] Error: The value '{0}' is not of type '{1}'", newValue.ToString(), _baseDataType.Name.ToString());
				}
				else
				{
					errMsg = String.Format("[Dcl.Data] Error: Trying to set the data '{0}'. Exception: {1}", _baseDataType.Name.ToString(), ex.Message);

				} 
				ExceptionHelp.GenerateException(this, "SetAtomicValue", ex, errMsg);
			}

			// Reached on success, and also after the catch block if GenerateException returns.
			_lastLevel = true;
		}

		private bool IsInteger(double value)
		{
			return (Math.Floor(value) == value);
		}

		private bool IsExponential(string value)
		{
			// Only an uppercase 'E' is recognised, so "1e3" counts as not exponential.
			return (value.IndexOf('E') > -1);
		}

		private void SetRecordValue(string dataTypeUrl)
		{
			try
			{
				SymbolInfo[] list = GetRecordComponents(dataTypeUrl);
				_components = new RapidDataDefinition[list.Length];

				int i = 0;
				// Walks the list from the last entry to the first, so _components[0] holds the
				// last entry GetRecordComponents returned.
				for (int j = list.Length - 1; j >= 0; j--)
				{
					// Each component runs the full constructor. Because the connection is already
					// open, the component resolves on the same connection and does not close it.
					RapidDataDefinition compo = new RapidDataDefinition(list[j].Url);

					_components[i] = compo;
					i++;
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "SetRecordValue", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "SetRecordValue", ex);
			}
		}

		protected override void Init()
		{
			try
			{
				_dataType = new ArrayList();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Init", ex);
			}
		}

		protected override void GetDefinitionFromController(string startUrl)
		{
			try
			{
                // A definition already registered for this URL is filled from the register, which
                // skips the controller queries.
                if (_rdBrowser.FillFromRegister(startUrl, this))
                {
                    return;
                }
				SymbolData s = GetSymbolProperties(startUrl);
				switch (s.SymbolType)
				{
					case SymbolType.RapidData:
					case SymbolType.DataDeclaration:
					case SymbolType.RapidBit:
						DataTypeInfo dataType = new DataTypeInfo(startUrl, s.SymbolType);
						_dataType.Add(dataType);
						_baseDataType = dataType;

						// Atomic data gets a default value, records are split into components, and
						// a bit level is followed on to its data type URL. That recursion adds
						// another chain entry and overwrites _baseDataType, so the base type ends
						// up as the deepest one.
						switch (s.SymbolType)
						{
							case SymbolType.RapidData:
								SetAtomicValue(null);
								break;
							case SymbolType.DataDeclaration:
								SetRecordValue(startUrl);
								break;
							case SymbolType.RapidBit:
								GetDefinitionFromController(s.DataTypeUrl);
								break;
						}

                        // The definition is registered only when its own name equals the last
                        // segment of the URL being resolved at this level.
                        if (Name == dataType.Name)
                        {
                            _rdBrowser.RegisterDefinition(startUrl, this);
                        }
						break;

					default:
						// Other symbol types, such as variables and persistents, add no chain
						// entry and are followed on to their declared type.
						GetDefinitionFromController(s.DataTypeUrl);
						break;
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetDefinitionFromController", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetDefinitionFromController", ex);
			}
		}

		/// <summary>
		/// Initializes this Rapid Data by means of a string. 
		/// </summary>
		/// <param name="newValue">A string value.</param>
		public void FillFromString(string newValue)
		{
			try
			{
				// An empty string leaves the current value untouched.
				if (newValue.Length == 0)
				{
					return;
				}
                if (_baseDataType.SymbolType == SymbolType.RapidData)
				{
					SetAtomicValue(newValue);
					return;
				}
                if (_baseDataType.SymbolType == SymbolType.DataDeclaration)
                {
                    int componentId = 0;

                    foreach (RapidDataDefinition component in _components)
                    {
                        // Called with format capture on. For example "[1, 2]" yields "1", and then
                        // "2" with " " as its leading text. Component i takes part i.
                        ArrayList list = RapidDataConverter.GetSubValues2(newValue, true);

                        RapidDataConverter.FormatDataSupport formatInfo =
                            (RapidDataConverter.FormatDataSupport)(list[componentId]);

                        // Only the bare text is passed down, so nested records are parsed again
                        // from their own brackets.
                        component.FillFromString(formatInfo.ToString());
                        #region Format Data

                        component.AfterStr = formatInfo.After;
                        component.BeforeStr = formatInfo.Before;
                        #endregion

                        componentId++;
                    }

                    // The raw string is kept, but ToString for records rebuilds its output from
                    // the components and does not read this value.
                    _value = newValue;
                    return;
                }
			}
			catch (Controllers.RapidDomain.RapidDataFormatException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "FillFromString", ex);
			}

            // Reached for any base symbol type other than atomic or record.
            string s = string.Format("RapidDataDefinition::FillFromString does not support the Symboltype {0}", _baseDataType.SymbolType.ToString());
			throw new Controllers.RapidDomain.RapidDataFormatException(s, "FillFromString", GetType().ToString(), null);
		}

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <param name="format">The format of a Rapid-Data.</param>
        /// <returns>The string of this object.</returns>
        /// <remarks>If format = Original, the given string will be resolved by a Rapid-like format for empty strings, incorrect bool values, etc. as in the main access</remarks>
        public string ToString(RapidDataDefinition.RapidDataFormat format)
        {
            string result = string.Empty;

            try
            {
                // With Original, the result is BeforeStr + value + AfterStr. For example " 2" is
                // restored for a component that was parsed from "[1, 2]".
                if (format == RapidDataFormat.None)
                {
                    // use ToString function to get the raw data string
                    return ToString();
                }
                

                // construct string that handle all sort of formatting string
                StringBuilder buf = new StringBuilder(BeforeStr);
                buf.Append(this.ToString());
                buf.Append(AfterStr);
                result = buf.ToString();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ToString[1]", ex);
            }
            return result;
        }

        /// <summary>
        /// Returns a string that represents the current object. 
        /// </summary>
        /// <param name="format">The numeric format string.</param>
        /// <returns>The string of this object.</returns>
        public string ToString(string format)
		{
			string result = string.Empty;

			try
			{
				switch (_baseDataType.SymbolType)
				{
					// Only Num values are reformatted here: "3.14159265" with format "F2" gives
					// "3.14". DNum and other types return the stored text unchanged.
					case SymbolType.RapidData:
						if (String.Compare(_baseDataType.Name, RapidDataType.String.ToString(), true) == 0)
						{
							result = string.Format("\"{0}\"", _value);
						}
						else if (String.Compare(_baseDataType.Name, RapidDataType.Num.ToString(), true) == 0)
						{
							if (_value == string.Empty)
							{
								result = "0";
							}
							else
							{
								NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;

								result = Double.Parse(_value, nfi).ToString(format, nfi);
							}
						}
						else if (String.Compare(_baseDataType.Name, RapidDataType.Bool.ToString(), true) == 0)
						{
							if (_value == string.Empty)
							{
								result = false.ToString().ToUpper();
							}
							else
							{
								result = _value;
							}
						}
						else
						{
							result = _value;
						}
						break;

					// Components are joined with commas and no spaces, and the same format is
					// passed to each component.
					case SymbolType.DataDeclaration:
						StringBuilder sb = new StringBuilder();
						sb.Append("[");
						int j = 0;
						foreach (RapidDataDefinition compo in this.Components)
						{
							sb.Append(compo.ToString(format));
							if ((j += 1) < Components.Length)
							{
								sb.Append(",");
							}
						}
						sb.Append("]");
						result = sb.ToString();
						break;
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "ToString[2]", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ToString[2]", ex);
			}
			return result;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>The string of this object.</returns>
		public override string ToString()
		{
			string result = string.Empty;

			try
			{
				// Returns the stored text without reformatting. Empty Num and DNum values read as
				// "0", an empty Bool reads as "FALSE", and strings are wrapped in double quotes.
				switch (_baseDataType.SymbolType)
				{
					case SymbolType.RapidData:
						if (String.Compare(_baseDataType.Name, RapidDataType.String.ToString(), true) == 0)
						{
							result = string.Format("\"{0}\"", _value);
						}
						else if (String.Compare(_baseDataType.Name, RapidDataType.Num.ToString(), true) == 0)
						{
							if (_value == string.Empty)
							{
								result = "0";
							}
							else
							{
								result = _value;
							}
						}
						else if (String.Compare(_baseDataType.Name, RapidDataType.DNum.ToString(), true) == 0)
						{
							if (_value == string.Empty)
							{
								result = "0";
							}
							else
							{
								result = _value;
							}
						}
						else if (String.Compare(_baseDataType.Name, RapidDataType.Bool.ToString(), true) == 0)
						{
							if (_value == string.Empty)
							{
								result = false.ToString().ToUpper();
							}
							else
							{
								result = _value;
							}
						}
						else
						{
							result = _value;
						}
						break;

					case SymbolType.DataDeclaration:
						StringBuilder sb = new StringBuilder();
						sb.Append("[");
						int j = 0;
						// Components are joined in array order. For example components 1 and "x"
						// give [1,"x"], while types that are neither atomic nor record give an
						// empty string.
						foreach (SymbolDefinition compo in this.Components)
						{
							sb.Append(compo.ToString());
							if ((j += 1) < Components.Length)
							{
								sb.Append(",");
							}
						}
						sb.Append("]");
						result = sb.ToString();
						break;

					default:
						break;
				}

			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "ToString[3]", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ToString[3]", ex);
			}
			return result;
		}
	}
}
