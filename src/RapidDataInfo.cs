using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Diagnostics;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// Datatype for RAPID data info.</summary>
	public class RapidDataInfo
    {

        #region variables

        /// <summary>
        /// member variable for symbol name
        /// </summary>
        private string _name;

        /// <summary>
        /// member variable for symbol url
        /// </summary>
        private string _url;

        /// <summary>
        /// member variable for data type
        /// </summary>
        private string _dataType;

        /// <summary>
        /// member variable for symbol type
        /// </summary>
        private SymbolType _symbolType;

        /// <summary>
        /// member variable for Dimensions
        /// </summary>
        internal int[] _dimensions;

        private RobSymbolDynamic _robSymbol;

        /// <summary>
        /// member variable for data type url
        /// </summary>
        private string _dataTypeUrl;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets Datatype.
        /// </summary>
        public string DataType
        {
            get
            {
                try
                {
                    // "None" marks a type not yet known; the controller is asked once and a found
                    // name replaces it, so later reads skip the lookup. A symbol that still
                    // reports "N/A" keeps "None" and is looked up again on every read.
                    if (_dataType == "None")
                    {
                        // A symbol passed to the constructor is reused, so only instances built
                        // from a name and url pay for a new Rapid session here.
                        RobSymbolDynamic sym = _robSymbol;

                        if (sym == null && _url != null && _url != string.Empty)
                        {
                            using (Rapid rap = new Rapid())
                            {
                                sym = rap.GetRobSymbolDynamic(_url);
                            }
                        }

                        if (sym != null && sym.NameOfDataType != "N/A")
                        {
                            _dataType = sym.NameOfDataType;
                        }
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "DataType", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "DataType", ex);
                }
                return _dataType;
            }
        }

        /// <summary>
        /// Gets Name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets URL.
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
        }

        /// <summary>
        /// Gets SimbolType.
        /// </summary>
        public SymbolType SymbolType
        {
            get
            {
                return _symbolType;
            }
        }

        /// <summary>
        /// Gets the complete URL (DCUI + partial URL). Example: /Com1/RAPID/T_ROB1/...
        /// </summary>
        public string CompleteUrl
        {
            get
            {
                string retUrl = null;
                try
                {
                    // Only an empty url yields an empty result; a null url falls through and gives
                    // the controller url followed by a bare "/".
                    if (_url == string.Empty)
                    {
                        return string.Empty;
                    }

                    // Example: controller url "/Com1" and url "RAPID/T_ROB1/user/x" give
                    // "/Com1/RAPID/T_ROB1/user/x".
                    StringBuilder sb = new StringBuilder(DclBase.ControllerUrl);

                    sb.Append("/");
                    sb.Append(_url);
                    retUrl = sb.ToString();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Get CompleteUrl", ex);
                }
                return retUrl;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the symbol is an array or not.
        /// </summary>
        public bool IsArray
        {
            get
            {
                bool isArray = false;
                try
                {
                    // Parameters keep no dimensions (Dimensions always returns an empty array for
                    // them), so their array state is read from the controller each time instead.
                    if (_symbolType == SymbolType.Parameter)
                    {
                        if (_url != null && _url != string.Empty)
                        {
                            using (Rapid rap = new Rapid())
                            {
                                // Prop4 is taken as an int count here, while for data symbols
                                // Prop4 holds the int[] of dimension sizes; the cast depends on
                                // the symbol being a parameter.
                                isArray = (int)rap.GetRobSymbolDynamic(_url).Prop4 > 0;
                            }
                        }
                    }
                    else
                    {
                        // Goes through Dimensions so an unloaded symbol gets its sizes fetched and
                        // cached first.
                        isArray = Dimensions.Length != 0;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "Get IsArray", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Get IsArray", ex);
                }
                return isArray;
            }
        }

        /// <summary>
        /// Gets Dimensions.
        /// </summary>
        public int[] Dimensions
        {
            get
            {
                try
                {
                    // Parameters and record components carry no sizes of their own.
                    if (_symbolType == SymbolType.Parameter || _symbolType == SymbolType.RecordComponent)
                    {
						return new int[ 0 ];
                    }

					// With no cached sizes and no url there is nothing to ask, so a scalar (empty
					// array) is reported.
					if( ( _dimensions == null ) && ( ( _url == null ) || ( _url == string.Empty ) ) )
					{
						return new int[0];
					}

                    if ( _dimensions == null && _url != null && _url != string.Empty )
                    {
                        using (Rapid rap = new Rapid())
						{
							RobSymbolDynamic robSymbol = rap.GetRobSymbolDynamic( _url );
							// Only variables, constants and persistents carry a rank and sizes in
							// Prop3 and Prop4; any other kind is refused before the casts below.
							if( ( robSymbol.Type != SymbolType.Variable ) &&
								( robSymbol.Type != SymbolType.Constant ) &&
								( robSymbol.Type != SymbolType.Persistent ) )
							{
								throw new InvalidOperationException( "Object isn't of type Variable, Constant or Persistent" );
							}

							// Prop3 is the rank and Prop4 the size per dimension. Example: a 2 by
							// 5 array gives Prop3 = 2 and Prop4 = {2, 5}, cached as {2, 5}. A
							// scalar gives an empty array, which IsArray reads as false.
							this._dimensions = new int[ (int)robSymbol.Prop3 ];
							for( int i = 0; i < (int)robSymbol.Prop3; i++ )
								this._dimensions[i] = ( (int[])robSymbol.Prop4 )[i];
                        }
                    }
                    return _dimensions;
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_Dimensions", ex);
                }
                catch (Exception ex)
                {
                    // Unlike the other getters, plain exceptions are passed to the rethrow helper
                    // here, so both kinds take the same path.
                    ExceptionHelp.ReThrowException(this, "get_Dimensions", ex);
                }

                // Reached only if the exception helpers return without throwing; callers then get
                // null rather than an empty array.
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a task local symbol.
        /// </summary>
        public bool IsTaskLocal
        {
            get
            {
                try
                {
                    // The next four flags share one lookup pattern: use the held symbol, or fetch
                    // it by url; with neither, or for kinds not listed, the flag is false.
                    RobSymbolDynamic sym = _robSymbol;

                    if (sym == null && _url != null && _url != string.Empty)
                    {
                        using (Rapid rap = new Rapid())
                        {
                            sym = rap.GetRobSymbolDynamic(_url);
                        }
                    }

                    if (sym != null)
                    {
                        if (sym.Type == SymbolType.Constant ||
                            sym.Type == SymbolType.Variable)
                        {
                            // The task-local flag sits in Prop9 and is read only for constants and
                            // variables; persistents always report false.
                            return (int)sym.Prop9 != 0;
                        }
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "IsTaskLocal", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "IsTaskLocal", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a local symbol.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                try
                {
                    RobSymbolDynamic sym = _robSymbol;

                    if (sym == null && _url != null && _url != string.Empty)
                    {
                        using (Rapid rap = new Rapid())
                        {
                            sym = rap.GetRobSymbolDynamic(_url);
                        }
                    }

                    if (sym != null)
                    {
                        if (sym.Type == SymbolType.Constant ||
                            sym.Type == SymbolType.Persistent ||
                            sym.Type == SymbolType.Variable)
                        {
                            // The local flag is Prop2 for all three data kinds.
                            return (int)sym.Prop2 != 0;
                        }
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "IsLocal", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "IsLocal", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a linked symbol.
        /// </summary>
        public bool IsLinked
        {
            get
            {
                try
                {
                    RobSymbolDynamic sym = _robSymbol;

                    if (sym == null && _url != null && _url != string.Empty)
                    {
                        using (Rapid rap = new Rapid())
                        {
                            sym = rap.GetRobSymbolDynamic(_url);
                        }
                    }

                    if (sym != null)
                    {
                        if (sym.Type == SymbolType.Constant ||
                            sym.Type == SymbolType.Persistent ||
                            sym.Type == SymbolType.Variable ||
                            sym.Type == SymbolType.RecordComponent)
                        {
                            // Record components are included here because the linked flag is read
                            // from Prop1 for them too.
                            return (int)sym.Prop1 != 0;
                        }
                    }
                }

                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "IsLinked", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "IsLinked", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a built-in symbol.
        /// </summary>
        public bool IsBuiltIn
        {
            get
            {
                try
                {
                    RobSymbolDynamic sym = _robSymbol;

                    if (sym == null && _url != null && _url != string.Empty)
                    {
                        using (Rapid rap = new Rapid())
                        {
                            sym = rap.GetRobSymbolDynamic(_url);
                        }
                    }

                    if (sym != null)
                    {
                        if (sym.Type == SymbolType.Constant ||
                            sym.Type == SymbolType.Variable)
                        {
                            // The built-in flag sits at a different slot per kind: Prop6 for
                            // constants and variables, Prop5 for persistents.
                            return (int)sym.Prop6 != 0;
                        }
                        else if (sym.Type == SymbolType.Persistent)
                        {
                            return (int)sym.Prop5 != 0;
                        }
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "IsBuiltIn", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "IsBuiltIn", ex);
                }
                return false;
            }
        }


        /// <summary>
        /// Gets a value indicating whether this is a value type of symbol.
        /// </summary>
        public bool IsValueType
        {
            get
            {
                // Starts true, so a missing type url, an unknown type or a kind other than record
                // or persistent-object type counts as a value type.
                bool isValueType = true;
                try
                {
                    RobSymbolDynamic datatypeSymInfo = null;
                    if (TypeUrl != string.Empty)
                    {
                        datatypeSymInfo = Rapid.GetDatatypeInfo(TypeUrl);
                    }
                    if (datatypeSymInfo != null)
                    {
                        // An alias is followed one step to the type it names; an alias of an alias
                        // is not followed further and then falls to the default true.
                        if (datatypeSymInfo.Type == SymbolType.AliasType)
                        {
                            string aliasedTypeUrl = datatypeSymInfo.UrlOfDataType;

                            datatypeSymInfo = Rapid.GetDatatypeInfo(aliasedTypeUrl);
                            if (datatypeSymInfo == null)
                            {
                                return true;
                            }
                        }
                        if (datatypeSymInfo.Type == SymbolType.RecordType)
                        {
                            // A record type is a value type only when Prop2 equals exactly 1; any
                            // other number gives false.
                            isValueType = ((int)datatypeSymInfo.Prop2 == 1);
                        }
                        else if (datatypeSymInfo.Type == SymbolType.FullyDefPersObj)
                        {
                            isValueType = ((int)datatypeSymInfo.Prop3 == 1);
                        }
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "IsValueType", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "IsValueType", ex);
                }
                return isValueType;
            }
        }

        /// <summary>
        /// Gets the symbol's data type URL (Dataware specific).
        /// </summary>
        public string TypeUrl
        {
            get
            {
                try
                {
                    // Only an empty string triggers the lookup; the constructor that takes a
                    // datatype url may leave it null, and then null is returned unchanged.
                    if (_dataTypeUrl == string.Empty &&
                        _url != null && _url != string.Empty)
                    {
                        using (Rapid rap = new Rapid())
                        {
                            _dataTypeUrl = rap.GetRobSymbolDynamic(_url).UrlOfDataType;
                        }
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "TypeUrl", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TypeUrl", ex);
                }
                return this._dataTypeUrl;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the symbol has stacked checking property.
        /// </summary>
        public bool IsStacked
        {
            get
            {
                bool isStacked = false;
                try
                {
                    RobSymbolDynamic sym = _robSymbol;

                    if (sym == null && _url != null && _url != string.Empty)
                    {
                        using (Rapid rap = new Rapid())
                        {
                            sym = rap.GetRobSymbolDynamic(_url);
                        }
                    }

                    if (sym != null)
                    {
                        switch (sym.Type)
                        {
                            case SymbolType.Persistent:
                                // The stored flag is inverted: a value of 1 means not stacked, so
                                // any other value, 0 included, gives true. Persistents keep it in
                                // Prop6, the others in Prop7.
                                isStacked = ((int)sym.Prop6 != 1);
                                break;
                            case SymbolType.Variable:
                            case SymbolType.Constant:
                            case SymbolType.Parameter:
                                isStacked = ((int)sym.Prop7 != 1);
                                break;
                            default:
                                isStacked = false;
                                break;
                        }
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "IsStacked", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "IsStacked", ex);
                }
                return isStacked;
            }
        }


        /// <summary>
        /// Gets the name of this symbol's module.
        /// </summary>
        public string ModuleName
        {
            get
            {
                try
                {
                    //Url will be in the following fromat [url]/TASK/MODULE/ROUTINE/[symbol]
                    string[] splitUrl = this.CompleteUrl.Split('/');
                    // Index 0 is the empty part before the controller id, 1 the controller, 2
                    // "RAPID", 3 the task, then module and routine, so these getters count from
                    // the complete url. Example: "/Com1/RAPID/T_ROB1/user/x" splits into 6 parts
                    // and gives module "user".
                    if (splitUrl.Length > 5)
                    {
                        return splitUrl[4];
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Get ModuleName", ex);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the symbol's task name.
        /// </summary>
        public string TaskName
        {
            get
            {
                try
                {
                    //Url will be in the following fromat [url]/TASK/MODULE/ROUTINE/[symbol]
                    string[] splitUrl = this.CompleteUrl.Split('/');
                    // Example: "/Com1/RAPID/T_ROB1" has 4 parts and gives no task name, since
                    // more than 4 parts are required.
                    if (splitUrl.Length > 4)
                    {
                        return splitUrl[3];
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Get TaskName", ex);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the name of this symbol's routine.
        /// </summary>
        public string RoutineName
        {
            get
            {
                try
                {
                    //Url will be in the following fromat [url]/TASK/MODULE/ROUTINE/[symbol]
                    string[] splitUrl = this.CompleteUrl.Split('/');
                    // A routine is reported only when a seventh part exists, so data declared
                    // directly in a module yields an empty routine name.
                    if (splitUrl.Length > 6)
                    {
                        return splitUrl[5];
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Get RoutineName", ex);
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets the symbol's module url.
        /// </summary>
        public string ModuleUrl
        {
            get
            {
                try
                {
                    //Url will be in the following fromat [url]/TASK/MODULE/ROUTINE/[symbol]
                    string[] splitUrl = this.CompleteUrl.Split('/');
                    if (splitUrl.Length > 4)
                    {
                        // The controller part is dropped and the url starts at "RAPID" (index 2).
                        // Example: "/Com1/RAPID/T_ROB1/user/x" gives "RAPID/T_ROB1/user".
                        return String.Format("{0}/{1}/{2}", splitUrl[2], splitUrl[3], splitUrl[4]);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Get ModuleUrl", ex);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the symbol's task url.
        /// </summary>
        public string TaskUrl
        {
            get
            {
                try
                {
                    //Url will be in the following fromat [url]/TASK/MODULE/ROUTINE/[symbol]
                    string[] splitUrl = this.CompleteUrl.Split('/');
                    if (splitUrl.Length > 3)
                    {
                        // Requires more than 3 parts although index 3 is included in the result.
                        return String.Format("{0}/{1}", splitUrl[2], splitUrl[3]);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Get TaskUrl", ex);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the URL (Controller specific) of this symbol's routine.
        /// </summary>
        public string RoutineUrl
        {
            get
            {
                try
                {
                    //Url will be in the following fromat [url]/TASK/MODULE/ROUTINE/[symbol]
                    string[] splitUrl = this.CompleteUrl.Split('/');
                    if (splitUrl.Length > 5)
                    {
                        return String.Format("{0}/{1}/{2}/{3}", splitUrl[2], splitUrl[3], splitUrl[4], splitUrl[5]);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "", ex);
                }
                return string.Empty;
            }
        }

        #endregion

        #region Internal and Private Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RapidDataInfo" /> class.
        /// </summary>
        /// <param name="name">The name of the symbol.</param>
        /// <param name="url">The url of the symbol.</param>
        /// <param name="dataType">The data type of the symbol.</param>
        /// <param name="symbolType">The type of the symbol.</param>
        /// <param name="dimensions">The dimensions of the symbol.</param>
        internal RapidDataInfo(string name, string url, string dataType, SymbolType symbolType, int[] dimensions)
            : this(name, url, dataType, symbolType, dimensions, String.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RapidDataInfo" /> class.
        /// </summary>
        /// <remarks>The data type must be a valid RAPID data type.</remarks>
        /// <param name="name">The name of the symbol.</param>
        /// <param name="url">The url of the symbol.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="symbolType">Type of the symbol.</param>
        /// <param name="dimensions">The dimensions.</param>
        /// <param name="datatypeUrl">The URL to the datatype.</param>
        internal RapidDataInfo(string name, string url, string dataType, SymbolType symbolType, int[] dimensions, string datatypeUrl)
        {
            // Registers the instance for diagnostics tracking; the constructors taking SymbolInfo
            // or a RobSymbolDynamic do not register.
            ObjectTracker.Add(this);
            this._name = name;
            this._url = url;
            this._dataType = dataType;
            this._symbolType = symbolType;
            this._dimensions = dimensions;
            this._robSymbol = null;
            // A null datatype url is stored as is; TypeUrl then never looks it up because it tests
            // only for an empty string.
            this._dataTypeUrl = datatypeUrl;
        }

        #endregion Internal and Private Constructors

		#region Public Constructors

		/// <summary>
        /// Initializes a new instance of the <see cref="RapidDataInfo" /> class.
        /// </summary>
        public RapidDataInfo()
        {
            ObjectTracker.Add(this);
            this._name = null;
            this._url = null;
            this._dataType = null;
            this._symbolType = SymbolType.NoSymbolType;
            this._dimensions = null;
            this._robSymbol = null;
            // The parameterless instance has no url, so every controller-backed getter returns its
            // default without a lookup.
            this._dataTypeUrl = string.Empty;
        }

        internal RapidDataInfo(string dataType)
            : this()
        {
            this._dataType = dataType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RapidDataInfo" /> class.
        /// </summary>
        /// <param name="symbolInfo">The symbol info.</param>
        public RapidDataInfo(SymbolInfo symbolInfo)
        {
            _name = symbolInfo.Name;
            _url = symbolInfo.Url;
            // The type name is set to "None" so DataType fetches the real name from the controller
            // on first read.
            _dataType = RapidDataType.None.ToString();
            _symbolType = symbolInfo.Type;
            _dimensions = null;
            _robSymbol = null;
            _dataTypeUrl = String.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RapidDataInfo" /> class.
        /// </summary>
        /// <param name="robSymbol">The rob symbol.</param>
        public RapidDataInfo(RobSymbolDynamic robSymbol)
        {
			try
			{
				//only variables, persistents and constants have dimensions.
				//record component has N/A on dimension, but IsArray checks all variables, so that it is an array or not.
				if ((robSymbol.Type != SymbolType.Variable) && 
					(robSymbol.Type != SymbolType.Persistent) && 
					(robSymbol.Type != SymbolType.Constant) &&
					(robSymbol.Type != SymbolType.RecordComponent) &&
					(robSymbol.Type != SymbolType.Parameter))
				{
					throw new ArgumentException("Object isn't of type Variable, Constant, Persistent or RecordComponent");
				}

				_name = robSymbol.Name;
				_url = robSymbol.Url;
				_dataType = robSymbol.NameOfDataType;
				_symbolType = robSymbol.Type;

				_robSymbol = robSymbol;

				if( ( robSymbol.Type != SymbolType.RecordComponent ) &&
					( robSymbol.Type != SymbolType.Parameter ) )
				{
					// Sizes are copied out of Prop4 now, so Dimensions later needs no controller
					// call for this instance.
					_dimensions = new int[(int)robSymbol.Prop3];
					for (int i = 0; i < (int)robSymbol.Prop3; i++)
						this._dimensions[i] = ((int[])robSymbol.Prop4)[i];
				}
				else 
				{
					_dimensions = null;
				}

				// Any failure above, including the type check, is reported and replaced by an
				// InternalException, so callers never see the ArgumentException itself.
				_dataTypeUrl = this._robSymbol.UrlOfDataType;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("DclData/RapidDataInfo", "RapidDataInfo", ex);
				throw new InternalException("RapidDataInfo in RapidDataInfo.cs", "RapidDataInfo", "Dcl.Data/RapidDataInfo.cs", /* line */ null, InternalException.ProblemReason.Unspecific);
			}
        }

        #endregion //Public Constructors

        /// <summary>
        /// Create a new object from a RAPID URL.
        /// </summary>
        /// <param name="dataUrl">The RAPID URL.</param>
        /// <exception cref="GeneralException">If the came accross some other error.</exception>
        public static RapidDataInfo CreateFromUrl(string dataUrl)
        {
            try
            {
                // Text before "RAPID" is cut so the lookup gets a controller-relative url.
                // Example: "/Com1/RAPID/T_ROB1/user/x" becomes "RAPID/T_ROB1/user/x". Without
                // "RAPID" an empty instance is returned instead of an error.
                int mark = dataUrl.IndexOf("RAPID");
                if (mark == -1)
                {
                    return new RapidDataInfo();
                }
                if (mark != 0)
                {
                    dataUrl = dataUrl.Substring(mark);
                }

                using (Rapid rapid = new Rapid())
                {
                    RobSymbolDynamic robSymbol = rapid.GetRobSymbolDynamic(dataUrl);
                    // The symbol must be a data kind the constructor accepts, otherwise it throws
                    // an InternalException from inside this using block.
                    return new RapidDataInfo(robSymbol);
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException("DclData/RapidDataInfo", "CreateFromUrl", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("DclData/RapidDataInfo", "CreateFromUrl", ex);
            }
            // Reached only if the exception helpers return without throwing.
            throw new InternalException("Should never end up here", "CreateFromUrl", "Dcl.Data/RapidDataInfo.cs", /* line */ null, InternalException.ProblemReason.Unspecific);
        }
    }

    /// <summary>
	/// Class containing a collection of RAPID data infos (variables, tasks, data types, procedures, etc.)
	/// </summary>
	public class RapidDataInfoCollection : List<RapidDataInfo>
	{
        object _syncRoot;

		/// <summary>
		/// Initializes a new instance of the <see cref="RapidDataInfoCollection"/> class.
		/// </summary>
		public RapidDataInfoCollection()
            : base()
        {
            DRAVEVIO.Robotics.Diagnostics.ObjectTracker.Add(this);
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="RapidDataInfoCollection"/> class.
		/// </summary>
		/// <param name="capacity">The initial capacity of the collection.</param>
		public RapidDataInfoCollection(Int32 capacity)
            : base(capacity)
        {
            DRAVEVIO.Robotics.Diagnostics.ObjectTracker.Add(this);
        }

        /// <summary>
        /// Gets an object to synchronize the collections
        /// </summary>
        /// <value>The sync root.</value>
        public object SyncRoot
        {
            get
            {
                // Created once on first use; later reads return the same object so all callers
                // lock on one instance.
                if (_syncRoot == null)
                {
                    try
                    {
                        // List<T> implements ICollection, so the shared list root is normally used
                        // and the fallback object is a guard only.
                        ICollection col = this as ICollection;
                        if (col != null)
                        {
                            _syncRoot = col.SyncRoot;
                        }
                        else
                        {
                            _syncRoot = new object();
                            NetTrace.Write("[RapidDataInfoCollection].SyncRoot: Failed to get List<T> SyncRoot object. Created own object\n");
                        }
                    }

                    catch (Exception ex)
                    {
                        _syncRoot = new object();
                        ExceptionHelp.TraceHandledSystemExceptions(this, "SyncRoot", ex, "Failed to get List<T> SyncRoot object. Created own object");
                    }
                }

                return _syncRoot;
            }
        }

		#region Properties (public)

		/// <summary>
		/// Gets or sets an object from the collection at an index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>Object at specified index</returns>
		public RapidDataInfo this[Int32 index]
		{
			get
			{
				try
				{
					return base[index];
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "this", ex);
				}
				// Thrown only if the helper returns normally, so the getter never yields a value
				// after a failed read.
				throw new InternalException("Should never end up here", "RapidDataInfo this[]", "Dcl.Data/RapidDataInfo.cs", /* line */ null, InternalException.ProblemReason.Unspecific);
			}

			set
			{
				try
				{
					base[index] = value;
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "this", ex);
				}
			}
        }

        #endregion // Properties (public)
        #region Methods (public)

        /// <summary>
        /// Sets the capacity to the actual number of elements in the <see cref="RapidDataInfoCollection"/>.
        /// </summary>
        /// <remarks>
        /// This method can be used to minimize a collection's memory overhead if no new elements will be added to the collection. </remarks>
        public void TrimToSize()
        {
            try
            {
                base.TrimExcess();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TrimToSize", ex);
            }
        }

        /// <summary>
        /// Sorts the elements in the entire <see cref="RapidDataInfoCollection"/> using the name property.
        /// </summary>
        /// <remarks>
        /// This method uses an internal comparer implementation
        /// </remarks>
        public new void Sort()
        {
            try
            {
                // Uses the name comparer below; a failing comparison is traced and not rethrown,
                // so the list may stay partly sorted.
                base.Sort(new SortRapidDataInfoColByName());
            }
            catch(Exception ex)

            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "Sort", ex);
            }
        }

        #endregion //Methods (public)
    }

    /// <summary>
    /// Orders by Name ignoring case.
    /// </summary>
    class SortRapidDataInfoColByName : IComparer, IComparer<RapidDataInfo>
    {

        #region IComparer Members

        int IComparer.Compare(object x, object y)
        {
            try
                {
                RapidDataInfo di1 = x as RapidDataInfo;
                RapidDataInfo di2 = y as RapidDataInfo;

                if (di1 != null && di2 != null)
                {
                    // Null names are accepted by the comparer and sort before non-null names.
                    return (new CaseInsensitiveComparer().Compare(di1.Name, di2.Name));
                }
                else
                {
                    // Non-RapidDataInfo or null arguments are traced, and the pair is then treated
                    // as equal.
                    throw new ArgumentException("At least one of the parameters are not of type RapidDataInfo! ");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "IComparer.Compare", ex);
            }
            return 0;
        }
        #endregion

        #region IComparer<RapidDataInfo> Members

        int IComparer<RapidDataInfo>.Compare(RapidDataInfo x, RapidDataInfo y)
        {
            try
            {
                return (new CaseInsensitiveComparer().Compare(x.Name, y.Name));
            }
            catch (Exception ex)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "IComparer<RapidDataInfo>.Compare", ex);
            }
            // A failure, such as a null element, makes the two compare equal instead of stopping
            // the sort.
            return 0;
        }

        #endregion
    }
}
