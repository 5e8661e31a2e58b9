/*
 * Browses RAPID symbols and reads and writes their current values for a controller, sharing one
 * command server, one Rapid database, a table of tasks and a register of type definitions across
 * all instances through static fields. The constructor creates these shared objects under a lock
 * and counts instances, and Dispose releases them when the count drops to zero. Symbol searches go
 * through SwitchTask, which picks the shared current task from a block URL, and then through
 * GetRapidUrl, which trims the URL before the task search runs. FillRapidDataCollection turns the
 * found symbols into data infos. Value reads and writes go through the command server and fall
 * back to reading or writing part by part when the server reports a buffer overflow.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.Rapid {

/// <summary>
/// Instances share all the static state below, so each constructor call must be matched by one
/// Dispose for the reference count to return to zero and the shared objects to be released.
/// </summary>
public class RapidDataBrowser : DclBase, IDisposable
{
	/// <summary>
	/// Shared Rapid database used by the property searches and type queries; the first constructor
	/// creates it and the last Dispose disposes it.
	/// </summary>
	private static Rapid _dclRapid = null;

    /// <summary>
    /// Path to rapid
    /// </summary>
    private static string _homeUrl;

    /// <summary>
    /// Reference counter
    /// </summary>
    private static int _refCount = 0;
    /// <summary>
    /// Object that the constructor and Dispose lock around changes to the reference count and to
    /// the creation and release of the shared fields; it is assigned once, when the type is
    /// initialised.
    /// </summary>
    private static object _refCountObj = _refCount;

    /// <summary>
    /// Command Server
    /// </summary>
    private static CmdServer _cServer = null;

    /// <summary>
    /// Task actual (actual contectual task)
    /// </summary>
    private static Task _task = null;

    /// <summary>
    /// Table of all task (the key is the Url of the task)
    /// </summary>
    private static System.Collections.Hashtable _tasksHashTable = null;

    /// <summary>
    /// Hash table with the register definitions
    /// </summary>
    private static System.Collections.Hashtable _definitions = null;

    /// <summary>
    /// Descripcion breve de definition.
    /// </summary>
    private class DefRegister
    {
        #region variables locales
        /// <summary>
        /// Chain of data type infos copied from the source definition, in source order; CopyTo
        /// treats the last entry as the base type.
        /// </summary>
        private System.Collections.ArrayList _dataType;
        /// <summary>
        /// Names of the record components, matched by index with _componentsTypes; filled only when
        /// the source's base type is a record.
        /// </summary>
        private System.Collections.ArrayList _componentsNames;
        /// <summary>
        /// First data type info of each record component, kept in the source's component order so
        /// that CopyTo can rebuild the children by position.
        /// </summary>
        private System.Collections.ArrayList _componentsTypes;
        #endregion

        /// <summary>
        /// Crea una copia de la definicion pasada como argumento
        /// </summary>
        /// <param name="source">Definicion a duplicar</param>
        public DefRegister(RapidDataDefinition source)
        {
            // Records the type chain and, for records, each component's first type info and name,
            // which is enough for CopyTo to rebuild an equivalent definition later.
            try
            {
                _dataType = new ArrayList();
                _componentsTypes = new ArrayList();
                _componentsNames = new ArrayList();
                foreach (DataTypeInfo type in source._dataType)
                {
                    _dataType.Add(type);
                }
                // Components are read only when the base type is a record; for any other type both
                // component lists stay empty.
                if (source.BaseDataType.SymbolType == SymbolType.RECORD)
                {
                    foreach (RapidDataDefinition def in source._components)
                    {
                        _componentsTypes.Add(def._dataType[0]);
                        _componentsNames.Add(def.Name);
                    }
                }
            }
            catch (GeneralException ex)
            {
                // A library GeneralException passes through ReThrowException, and any other
                // exception is wrapped by GenerateException; most methods below repeat this
                // pattern.
                ExceptionHelp.ReThrowException(this, "DefRegister", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "DefRegister", ex);
            }
        }

        /// <summary>
        /// Copia los datos de esta definicion en otra
        /// </summary>
        /// <param name="target">Definicion en la que se van a copiar los datos</param>
        public void CopyTo(RapidDataDefinition target)
        {
            try
            {
                // The target's type list is replaced rather than appended to, so the target ends
                // up holding only the registered chain.
                target._dataType = new ArrayList();
                foreach (DataTypeInfo type in _dataType)
                {
                    target._dataType.Add(type);
                }
                // The base type is the last entry of the chain. An empty chain makes the index -1,
                // and the resulting exception is wrapped by the catch below.
                target._baseDataType = (DataTypeInfo)_dataType[_dataType.Count - 1];

                // A record gets one new child definition per stored component, built from the
                // component type's URL and then named, so a record registered with three
                // components yields three children; any other type is marked as the last level.
                if (target._baseDataType.SymbolType == SymbolType.RECORD)
                {
                    target._lastLevel = false;
                    target._components = new RapidDataDefinition[_componentsTypes.Count];
                    for (int i = 0; i < _componentsTypes.Count; i++)
                    {
                        target._components[i] = new RapidDataDefinition(((DataTypeInfo)_componentsTypes[i]).Url);
                        target._components[i]._name = _componentsNames[i].ToString();
                    }
                }
                else
                {
                    target._lastLevel = true;
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "CopyTo", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CopyTo", ex);
            }
        }
    }

    /// <summary>
    /// Creates the browser; the first instance creates the shared command server, Rapid database and tasks
    /// </summary>
    public RapidDataBrowser()
    {
        try
        {
            // Appends the RAPID segment to this instance's base URL. The result also becomes the
            // shared _homeUrl, so DataTypes searches from the URL set by the most recent
            // constructor.
            base.Url += "/RAPID";
            _homeUrl = base.Url;
            // The shared objects are created lazily inside the lock, so they are built only by the
            // first constructor, or by the first one after the last instance was disposed.
            lock (_refCountObj)
            {
                _refCount++;
                if (_cServer == null)
                {
                    _cServer = Internal.CmdServer.CreateCmdServer();
                }
                if (_dclRapid == null)
                {
                    _dclRapid = new Rapid();
                }
                if (_tasksHashTable == null)
                {
                    // Each task is keyed by its URL and the first task becomes the current one.
                    // With no tasks the table stays null, and the next constructor tries to build
                    // it again.
                    TaskInfo[] tasks = _dclRapid.Tasks;
                    if (tasks.Length > 0)
                    {
                        _tasksHashTable = new Hashtable();
                        for (int i = 0; i < tasks.Length; i++)
                        {
                            // Hashtable.Add throws on a duplicate task URL; the catch below wraps
                            // that exception.
                            _tasksHashTable.Add(tasks[i].Url, new Task(tasks[i]));
                        }
                        _task = (Task)(_tasksHashTable[tasks[0].Url]);
                    }
                }
                if (_definitions == null)
                {
                    _definitions = new Hashtable();
                }
            }
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "RapidDataBrowser", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "RapidDataBrowser", ex);
        }
    }

    /// <summary>
    /// Registers the definitions of a given data type
    /// </summary>
    /// <param name="url"></param>
    /// <param name="def"></param>
    internal void RegisterDefinition(string url, RapidDataDefinition def)
    {
        // Stores a snapshot of the definition under its URL. Registering the same URL twice makes
        // Hashtable.Add throw, and GenerateException wraps that exception.
        try
        {
            // Registration and lookup lock the shared table, so concurrent register and fill calls
            // do not interleave.
            lock (_definitions)
            {
                _definitions.Add(url, new DefRegister(def));
            }
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "RegisterDefinition", ex);
        }
    }

    /// <summary>
    /// Check if the data type it is regiseter
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    internal bool IsRegister(string url)
    {
        try
        {
            lock (_definitions)
            {
                // Reports whether a snapshot exists; FillFromRegister calls this from inside its
                // own lock.
                return _definitions.ContainsKey(url);
            }
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "IsRegister", ex);
            return false;
        }
    }

    /// <summary>
    /// Clone a datatype definition from the register definitions
    /// </summary>
    /// <param name="url"></param>
    /// <param name="def"></param>
    /// <returns></returns>
    internal bool FillFromRegister(string url, RapidDataDefinition def)
    {
        try
        {
            lock (_definitions)
            {
                // IsRegister takes the same lock again on the same thread, which Monitor allows,
                // so the check and the copy happen as one step.
                if (!IsRegister(url))
                {
                    // False tells the caller to build the definition another way; true means def
                    // now holds the registered copy.
                    return false;
                }
                ((DefRegister)_definitions[url]).CopyTo(def);
            }
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "FillFromRegister", ex);
            return false;
        }
        return true;
    }

	/// <summary>
	/// Search settings shared by the property-search methods. Each of them calls
	/// resetSearchProperties first and then overrides a few fields, so settings do not carry over
	/// from one search to the next.
	/// </summary>
	private SearchPropertiesLimited _searchProperties;

    /// <summary>
    /// Sets the defaults: whole-word matching, no text position or stack frame, recursion on, every
    /// access kind and visibility included, and output of name, URL and both properties. Types is
    /// not set here, so every caller sets it.
    /// </summary>
    private void resetSearchProperties()
    {
        _searchProperties.Method = SymbolSearchMethod.SYMBOL_WHOLE_WORD;
        _searchProperties.Line = 0;
        _searchProperties.Column = 0;
        _searchProperties.StackFrame = 0;
        _searchProperties.Recursive = true;
        _searchProperties.OnlyUsed = false;
        _searchProperties.AliasEqualToBase = false;
        _searchProperties.EqualInReferenceContext = true;
        _searchProperties.ReadOnly = true;
        _searchProperties.ReadWrite = true;
        _searchProperties.LoopVariable = false;
        _searchProperties.Builtin = true;
        _searchProperties.Installed = true;
        _searchProperties.LocalVisibility = true;
        _searchProperties.GlobalVisibility = true;
        _searchProperties.Output = SymbolSearchOutput.SSO_NAME | SymbolSearchOutput.SSO_URL | SymbolSearchOutput.SSO_PROP1 | SymbolSearchOutput.SSO_PROP2;
    }

    /// <summary>
    /// Select actual task with a URL Data what it belongs to the task
    /// </summary>
    /// <param name="blockUrl"></param>
    private void SwitchTask(string blockUrl)
    {
        try
        {
            // Trims the URL so it starts at RAPID before it is split into task parts.
            string url = GetRapidUrl(blockUrl);
            // URLs of six characters or fewer, such as the bare RAPID prefix, keep the current
            // task. For RAPID/T1/M1 the first two parts give the key <controller id>/RAPID/T1.
            if (url.Length > 6)
            {
                string[] split = url.Split('/');
                string key = string.Format("{0}/{1}/{2}", RapidObjectInfoBase.DefaultControllerID, split[0], split[1]);
                // A key that is not in the table sets _task to null instead of keeping the
                // previous task.
                _task = (Task)(_tasksHashTable[key]);

            }
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "SwitchTask", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "SwitchTask", ex);
        }
    }

    /// <summary>
    /// Get the url with 'RAPID' as starts.
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    private string GetRapidUrl(string url)
    {
        try
        {
            string result = url;
            // Only a match after position 0 is cut off. A URL that already starts with RAPID, or
            // has no RAPID in it, comes back unchanged; ctrl/RAPID/T1/M1 becomes RAPID/T1/M1.
            int pos = url.IndexOf("RAPID");
            if (pos > 0)
            {
                result = url.Substring(pos);
            }
            return result;
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetRapidUrl", ex);
            return string.Empty;
        }
    }

    /// <summary>
    /// Switches to the task that owns the block, then searches that task for symbols of the given
    /// data type. A null or empty type returns an empty array without searching.
    /// </summary>
    private SymbolInfo[] SearchSymbolByDataType(string startURLBlock, string dataType,
        bool searchInternalBlocks, bool excludeRapidFunctions, SymbolSearchMethod searchMethod)
    {
        try
        {
            if (dataType != null && dataType != string.Empty)
            {
                // SwitchTask receives the untrimmed URL and trims it itself; the trimmed URL is
                // what the task search then receives as its scope.
                SwitchTask(startURLBlock);
                startURLBlock = GetRapidUrl(startURLBlock);
                return _task.SearchSymbolByDataType(TextPos.Empty, dataType, searchMethod, startURLBlock, searchInternalBlocks);
            }
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "SearchSymbolByDataType", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "SearchSymbolByDataType", ex);
        }
        return new SymbolInfo[0];
    }

    /// <summary>
    /// Follows the same steps as the data-type search, but matches symbol names against the given
    /// pattern; a null or empty pattern returns an empty array.
    /// </summary>
    internal SymbolInfo[] SearchSymbolByRegularExpresion(string startURLBlock, string regExp, 
        bool searchInternalBlocks, bool excludeRapidFunctions, SymbolSearchMethod searchMethod)
    {
        try
        {
            if(regExp != null &&  regExp != string.Empty)
            {
                SwitchTask(startURLBlock);
                startURLBlock = GetRapidUrl(startURLBlock);
                return _task.SearchSymbolsByRegularExpression(TextPos.Empty, regExp, searchMethod, startURLBlock, searchInternalBlocks);
            }
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "SearchSymbolByRegularExpresion", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "SearchSymbolByRegularExpresion", ex);
        }
        return new SymbolInfo[0];
    }

    /// <summary>
    /// Unlike the two searches above, this one has no check for empty input, so it always queries
    /// the current task.
    /// </summary>
    private SymbolInfo[] SearchSymbolBySymbolType(string startURLBlock, SymbolType type, 
        bool searchInternalBlocks, bool excludeRapidFunctions, 
        SymbolSearchMethod searchMethod)
    {
        try
        {
            SwitchTask(startURLBlock);
            startURLBlock = GetRapidUrl(startURLBlock);
            return _task.SearchSymbolBySymbolTypes(TextPos.Empty, type, searchMethod, startURLBlock, searchInternalBlocks);
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "SearchSymbolBySymbolType", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "SearchSymbolBySymbolType", ex);
        }
        return new SymbolInfo[0];
    }

    /// <summary>
    /// Keeps only VAR, CONST and PERS symbols. With an empty dataType each info is built from the
    /// symbol's URL; otherwise the given type name is attached directly. The collection is sized by
    /// the input count, which is an upper bound on what is kept.
    /// </summary>
    private RapidDataInfoCollection FillRapidDataCollection(SymbolInfo[] symbols,string dataType)
    {
        RapidDataInfoCollection collection = new RapidDataInfoCollection(symbols.Length);
        try
        {
            foreach(SymbolInfo symbol in symbols)
            {
                if (symbol.Type == SymbolType.VAR ||
                    symbol.Type == SymbolType.CONST ||
                    symbol.Type == SymbolType.PERS)
                {
                    if (dataType.Length == 0)
                    {
                        RapidDataInfo data = RapidDataInfo.CreateFromUrl(symbol.Url);
                        collection.Add(data);
                       
                    }
                    else
                    {
                        RapidDataInfo data = new RapidDataInfo(symbol.Name, symbol.Url, dataType, symbol.Type, null);
                        collection.Add(data);
                    }
                }
            }
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "FillRapidDataCollection", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "FillRapidDataCollection", ex);
        }
        return collection;
    }

	/// <summary>
	/// Get the first data with the name data
	/// </summary>
	/// <param name="data"></param>
	/// <returns></returns>
    internal RapidDataInfo GetFirstRapidData(string data)
    {
		// This default info is returned when no symbol matches, and also when the search fails and
		// the exception helper returns.
		RapidDataInfo rapidData = new RapidDataInfo();
		try
		{
            SymbolInfo[] items ;
            // A name starting with a slash is treated as a full URL and searched from there; any
            // other name is searched from RAPID. Only the text after the last slash is searched
            // for, so /RAPID/T1/M1/reg1 searches for reg1 within /RAPID/T1/M1/reg1.
            string taskUrl = "RAPID";
            if (data.StartsWith("/"))
                taskUrl = data;
            int pos = data.LastIndexOf("/");
            if (pos != -1)
            {
                data = data.Substring(pos + 1);
            }


            // Whole-word search through internal blocks; the results can include type and routine
            // declarations as well as data.
            items = SearchSymbolByRegularExpresion(taskUrl, data, true, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD);
			int count = 0;
            // Each accepted symbol overwrites rapidData, so with several matches the last one is
            // returned, and count records how many were accepted.
            foreach(SymbolInfo item in items)
            {
                switch (item.Type)
                {
                    case SymbolType.ALIAS:
    				case SymbolType.RECORD:
    				case SymbolType.ROUTINE:
    				{
    					rapidData = new RapidDataInfo(item.Name, item.Url, string.Empty, item.Type, null);
    					count++;
    					break;
    				}
    				case SymbolType.VAR:
    				case SymbolType.PERS:
    				case SymbolType.CONST:
    				{
    					rapidData = RapidDataInfo.CreateFromUrl(item.Url);
    					count++;
    					break;
    				}
    			}
    		}
    
    		// No matches and several matches are only traced; in both cases the method still
    		// returns normally.
    		switch (count)
    		{
    			case 0:
    			{
                    NetTrace.Write("[Dcl.Data] Warning: Data '{0}' is not defined in the system\n", data);
    				break;
    			}
    			case 1:
    			{
    				break;
    			}
    			default:
    			{
                    NetTrace.Write("[Dcl.Data] Error: There are more that one definition for the data  {0}\n", data);
    				break;
    			}
    		}
    	}
    	catch(GeneralException ex)
    	{
    	    ExceptionHelp.ReThrowException(this, "GetFirstRapidData", ex);
    	}
    	catch(Exception ex)
    	{
    	    ExceptionHelp.GenerateException(this, "GetFirstRapidData", ex);
    	}
        return rapidData;
    }

    #region Implementacion de DclObject
    /// <summary>
    /// Releases the resources associated to this object
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        try
        {
            if (!IsDisposed)
            {
                try
                {
                    // The shared objects are moved into these locals inside the lock and disposed
                    // outside it, so the lock is not held while they are released.
                    Internal.CmdServer cServer = null;
                    Rapid dclRapid = null;
                    Hashtable tasksHashTable = null;
                    Hashtable definitions = null;
                    int count = 0;
                    //
                    // Protect the cServer variable
                    //
                    lock (_refCountObj)
                    {
                        // When the count reaches zero or less, every shared field is cleared so
                        // that the next constructor rebuilds it, and the count is reset to zero.
                        _refCount--;
                        count = _refCount;
                        //
                        // Free Rapid database only in last instance
                        //
                        if (_refCount <= 0)
                        {
                            cServer = _cServer;
                            _cServer = null;
                            dclRapid = _dclRapid;
                            _dclRapid = null;
                            tasksHashTable = _tasksHashTable;
                            _tasksHashTable = null;
                            _task = null;
                            definitions = _definitions;
                            _definitions = null;
                            _refCount = 0;
                        }
                    }

                    // Each shared object is disposed only by the call that took it out of the
                    // static fields.
                    if (cServer != null)
                    {
                        cServer.Dispose();
                    }
                    if (dclRapid != null)
                    {
                        dclRapid.Dispose();
                    }
                    if (tasksHashTable != null)
                    {
                        foreach (Task task in tasksHashTable.Values)
                        {
                            task.Dispose();
                        }
                    }
                    if (definitions != null)
                    {
                        definitions.Clear();
                    }
                    // A negative count means more Dispose calls than constructors reached this
                    // point; that is only traced, not thrown.
                    if (count < 0)
                    {
                        NetTrace.Write("[Dcl.Data/RapidDataBrowser] Too many Dispose()\n");
                    }
                }
                finally
                {
                    // The base disposal runs even when releasing the shared objects throws.
                    base.Dispose(disposing);
                }
            }
        }
        catch (Exception ex)
        {
            // Dispose sends failures to HandleException instead of to the rethrow helpers used
            // elsewhere.
            ExceptionHelp.HandleException(this, "Dispose", ex);
        }
    }
    #endregion

    #region Public interface

    /// <summary>
    /// Returns the properties of the Rapid data
    /// </summary>
    public RobSymbolDynamic GetRapidDataProperties(string url)
    {
        try
        {
            // Passes the URL straight to the shared Rapid database; the null after the catch
            // blocks is reached only if the exception helper returns.
            return _dclRapid.GetRobSymbolDynamic(url);
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "GetRapidDataProperties", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetRapidDataProperties", ex);
        }
        return null;
    }

    /// <summary>
    /// Get all data types defined in the program
    /// </summary>
    /// <returns></returns>
	public SymbolInfo[] GetUsedDataTypes()
    {
        try
        {
			// Searches data declarations only, with the default output of name, URL and both
			// properties.
			resetSearchProperties();
			_searchProperties.Types = SymbolType.VAR | SymbolType.PERS | SymbolType.CONST;
			
			Hashtable usedTypes = new Hashtable();
    		
			// Every known task is searched. Types are deduplicated by name, so a type used in two
			// tasks appears once, with the first URL seen for that name.
			foreach (object key in _tasksHashTable.Keys)
			{
                string url = (string)key;	    
    		    RobSymbolDynamic[] symbolsFounded = _dclRapid.SearchSymbolsAndGetProperties(_searchProperties, 
    		        string.Empty, 
    		        string.Empty,
    		        url);
    		    foreach(RobSymbolDynamic dec in symbolsFounded)
    		    {
    		        if (!usedTypes.Contains(dec.NameOfDataType))
    		        {
    		            usedTypes.Add(dec.NameOfDataType, new SymbolInfo(dec.NameOfDataType, dec.UrlOfDataType));
    		        }
    		    }
			}

			// The array order follows Hashtable enumeration, not the order in which the searches
			// found the types.
			SymbolInfo[] dataTypes = new SymbolInfo[usedTypes.Count];
			int pos = 0;
			foreach(SymbolInfo item in usedTypes.Values)
			{
			    dataTypes[pos++] = item;
			}
			return dataTypes;
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "GetUsedDataTypes", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetUsedDataTypes", ex);
        }
        return new SymbolInfo[0];
    }

	/// <summary>
    /// Returns all the data types used in an especified URL context
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
	public SymbolInfo[] GetUsedDataTypes(string url)
    {
        try
        {
			resetSearchProperties();
			_searchProperties.Types = SymbolType.VAR | SymbolType.PERS | SymbolType.CONST;
            // Output is reduced to the two properties, replacing the default name and URL output.
            _searchProperties.Output = SymbolSearchOutput.SSO_PROP1 | SymbolSearchOutput.SSO_PROP2;
	        
			Hashtable usedTypes = new Hashtable();
    
    		
		    RobSymbolDynamic[] symbolsFounded = _dclRapid.SearchSymbolsAndGetProperties(_searchProperties, 
    		    string.Empty, 
    		    string.Empty,
    		    url);
    		    
		    foreach(RobSymbolDynamic dec in symbolsFounded)
		    {
		        // Unlike the overload above, this one deduplicates by type URL, so two types with
		        // the same name but different URLs both appear.
		        if (!usedTypes.Contains(dec.UrlOfDataType))
		        {
    		        usedTypes.Add(dec.UrlOfDataType, new SymbolInfo(dec.NameOfDataType, dec.UrlOfDataType));
		        }
		    }

			SymbolInfo[] dataTypes = new SymbolInfo[usedTypes.Count];
			int pos = 0;
			foreach(SymbolInfo item in usedTypes.Values)
			{
			    dataTypes[pos++] = item;
			}
			return dataTypes;
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "GetUsedDataTypes", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetUsedDataTypes", ex);
        }
        return new SymbolInfo[0];
    }

    /// <summary>
    /// Gets all the data types in the especified context
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public SymbolInfo[] GetDataTypes(string url)
    {
        try
        {
			resetSearchProperties();
			_searchProperties.OnlyUsed = false;
            _searchProperties.Recursive = true;
			_searchProperties.Method = SymbolSearchMethod.SYMBOL_WHOLE_WORD;
			// Searches type declarations only: aliases, records and routines.
			_searchProperties.Types = SymbolType.ALIAS | SymbolType.RECORD | SymbolType.ROUTINE;
			
            //
            // Option 1: get all data types in the task
			// Option 2: get all data types installed in the controller and all its tasks.
            // Be default all c.d. belong to '#SYS'
            //
			ArrayList collection = new ArrayList();
            // The URL is cut so it starts at RAPID. A bare RAPID is searched as a whole; anything
            // longer, such as RAPID/T1/M1, searches RAPID/T1/#SYS instead. A URL without RAPID
            // makes Substring throw, and the catch below wraps that.
            string urlStart = url.Substring(url.IndexOf("RAPID"));
            string[] urlParts = urlStart.Split("/".ToCharArray());
            RobSymbolDynamic[] symbolsFounded = null;
            if (urlParts.Length == 1)
            {
                symbolsFounded = _dclRapid.SearchSymbolsAndGetProperties(_searchProperties,
                        string.Empty, string.Empty, urlStart);
            }
            else
            {
                string sys = urlParts[0] + "/" + urlParts[1] + "/" + "#SYS";
                symbolsFounded = _dclRapid.SearchSymbolsAndGetProperties(_searchProperties,
                    string.Empty, string.Empty, sys);
            }

			foreach (RobSymbolDynamic dec in symbolsFounded)
			{
                // Aliases are kept only when Prop2 is from 1 to 3 inclusive; records and routines
                // are always kept.
                if (dec.Type == SymbolType.ALIAS)
                {
                    //
                    // Select fundamental data types
                    //
                    if ((int)dec.Prop2 > 0 && (int)dec.Prop2 < 4)
                    {
                        collection.Add(new SymbolInfo(dec.Name, dec.Url, dec.Type));
                    }
                }
                else
                {
                    collection.Add(new SymbolInfo(dec.Name, dec.Url, dec.Type));
                }
			}

			// The ArrayList is copied into a typed array in the order the search returned the
			// symbols.
			return (SymbolInfo[])collection.ToArray(typeof(SymbolInfo));
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "GetDataTypes", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetDataTypes", ex);
        }
        return new SymbolInfo[0];
    }

    /// <summary>
    /// Returns the names of the data types stored in RAPID
    /// </summary>
    public string[] DataTypes
    {
        get
        {
            string[] dataTypes = null;
            try
            {
                // Searches from _homeUrl without recursion. Aliases and records with routines are
                // fetched in two separate calls so that aliases can be filtered on their
                // properties.
                SymbolInfo[] aliases = _dclRapid.SearchSymbols(SymbolSearchMethod.SYMBOL_WHOLE_WORD,
                    TextPos.Empty,
                    _homeUrl,
                    string.Empty,
                    string.Empty,
                    SymbolType.ALIAS,
                    false);

                SymbolInfo[] recordsAndRoutines = _dclRapid.SearchSymbols(SymbolSearchMethod.SYMBOL_WHOLE_WORD,
                    TextPos.Empty,
                    _homeUrl,
                    string.Empty,
                    string.Empty,
                    SymbolType.RECORD | SymbolType.ROUTINE,
                    false);

                // The array holds the aliases first and then the records and routines, and pos
                // tracks the next free slot.
                dataTypes = new string[aliases.Length+recordsAndRoutines.Length];
                int pos = 0;
                foreach(SymbolInfo item in aliases)
                {
                    SymbolData rs = _dclRapid.GetSymbolProperties(item.Url);
                    if (rs.ParameterNumber >0 || rs.ParameterNumber <4)
                    {
                        dataTypes[pos++] = item.Name;
                    }
                }
                foreach (SymbolInfo item in recordsAndRoutines)
                {
                    dataTypes[pos++] = item.Name;
                }
            }

            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Get DataTypes", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Get DataTypes", ex);
            }
            // Stays null only if a search fails and the exception helper returns.
            return dataTypes;
        }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="startURLBlock"></param>
    /// <param name="dataType"></param>
    /// <param name="searchInternalBlocks"></param>
    /// <param name="excludeRapidFunctions"></param>
    /// <param name="searchMethod"></param>
    /// <returns></returns>
    public RapidDataInfoCollection GetRapidData(string startURLBlock,string dataType, bool searchInternalBlocks, bool excludeRapidFunctions, SymbolSearchMethod searchMethod)
    {
        try
        {
            // The type name is first resolved to a symbol URL. If that URL is just RAPID/<type>,
            // the bare name is searched instead; num resolving to RAPID/num searches for num,
            // while a type declared in a module is searched by its full URL.
            RapidDataInfo rapidDataFirsts = GetFirstRapidData(dataType);            
            string dataUrl = rapidDataFirsts.Url;
            string dataPath = string.Format("RAPID/{0}", dataType);
            if (dataUrl == dataPath)
            {
                dataUrl = dataType;
            }
            SymbolInfo[] items = SearchSymbolByDataType(startURLBlock, dataUrl, searchInternalBlocks, excludeRapidFunctions, searchMethod);
            // The caller's dataType string is attached to every result, so an empty dataType makes
            // each info be built from its URL instead.
            return FillRapidDataCollection(items, dataType);
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "GetRapidData", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetRapidData", ex);
        }
        return new RapidDataInfoCollection(0);
    }


    /// <summary>
    /// Gets the rapid data of a specified task.
    /// </summary>
    /// <param name="taskName">
    /// Task name
    /// </param>
    /// <param name="dataType">
    /// Data type name
    /// </param>
    /// <returns>Rapid data info</returns>
	public RapidDataInfo GetRapidData(string taskName, string dataType)
	{
		RapidDataInfo rapidData = new RapidDataInfo();
		try
		{
			// Only the text after the last slash is searched for, inside RAPID/<taskName> with
			// whole-word matching first.
			int pos = dataType.LastIndexOf("/");
			if(pos != -1)
			{
				dataType = dataType.Substring(pos + 1);
			}
			string taskUrl = "RAPID/" + taskName;
            SymbolInfo[] infos = SearchSymbolByRegularExpresion(taskUrl, dataType, true, true, SymbolSearchMethod.SYMBOL_WHOLE_WORD);
            // The regular-expression search runs only when the whole-word search found nothing,
            // so one symbol is not counted twice. Where more items are found, the last one wins.
            SymbolInfo[] expressionInfos = null;
            if (infos == null || infos.Length == 0)
            {
                expressionInfos = SearchSymbolByRegularExpresion(taskUrl, dataType, true, true, SymbolSearchMethod.SYMBOL_REGULAR_EXPRESION);
            }
            // The collection is used only to count the accepted symbols for the messages below.
            RapidDataCollection collection = new RapidDataCollection();
            int count = 0;
            if (infos != null)
            {
                count = infos.Length;
            }
            if (expressionInfos != null)
            {
                count += expressionInfos.Length;
            }
            int index = 0;
            SymbolInfo [] items = new SymbolInfo[count];
            if (infos != null)
            {
                for (int i = 0; i < infos.Length; i++)
                {
                    items[index] = infos[i];
                    index++;
                }
            }

            if (expressionInfos != null)
            {
                for (int i = 0; i < expressionInfos.Length; i++)
                {
                    items[index] = expressionInfos[i];
                    index++;
                }
            }

            foreach (SymbolInfo item in items)
            {
                // Type and routine symbols get an info with an empty type name; data symbols are
                // built from their URL so that their own type is filled in.
                switch (item.Type)
                {
                    case SymbolType.ALIAS:
                    case SymbolType.RECORD:
                    case SymbolType.ROUTINE:
                    {
                        RapidDataInfo dataInfo = new RapidDataInfo(item.Name, item.Url, string.Empty, item.Type, null);
                        collection.Add(dataInfo);
                        rapidData = dataInfo;
                        break;
                    }
                    case SymbolType.VAR:
                    case SymbolType.PERS:
                    case SymbolType.CONST:
                    {
                        RapidDataInfo dataInfo = RapidDataInfo.CreateFromUrl(item.Url);
                        collection.Add(dataInfo);
                        rapidData = dataInfo;
                        break;
                    }
                }
            }

            // Counts are written to the console, not to the trace used by GetFirstRapidData; none
            // of the cases throws.
            switch (collection.Count)
            {
                case 0:
                {
                    DclConsole.WriteLine("[Dcl.Data] Warning: Data '{0}' is not defined in the system", dataType);
                    break;
                }
                case 1:
                {
                    break;
                }
                default:
                {
                    DclConsole.WriteLine("[Dcl.Data] Error: There are more that one definition for the data  {0}", dataType);
                    break;
                }
            }
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "GetRapidData", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetRapidData", ex);
        }
        return rapidData;
    }

    /// <summary>
    /// Gets the rapid data with the indicated symbol type.
    /// </summary>
    /// <param name="startURLBlock">
    /// Urk block where the rapid data belong to.
    /// </param>
    /// <param name="info">
    /// Symbol information.
    /// </param>
    /// <param name="searchInternalBlocks">
    /// Look for rapid data in internal blocks.
    /// </param>
    /// <param name="excludeRapidFunctions">
    /// Exclude rapid functions.
    /// </param>
    /// <param name="searchMethod">
    /// Search method.
    /// </param>
    /// <returns>Rapid data collection</returns>
    public RapidDataInfoCollection GetRapidData(string startURLBlock, SymbolInfo info, bool searchInternalBlocks, bool excludeRapidFunctions,
        SymbolSearchMethod searchMethod)
    {
        try
        {
            // Searches by the symbol's URL and labels each result with the symbol's name as its
            // type.
            SymbolInfo[] items = SearchSymbolByDataType(startURLBlock, info.SymbolUrl, searchInternalBlocks, excludeRapidFunctions, searchMethod);
            return FillRapidDataCollection(items, info.Name);
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "GetRapidData", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetRapidData", ex);
        }
        return new RapidDataInfoCollection(0);
    }
    
    /// <summary>
    /// Search for the symbol position
    /// </summary>
    /// <param name="startURLBlock"></param>
    /// <param name="symbolInfo"></param>
    /// <param name="searchMethod"></param>
    /// <returns></returns>
    public RapidDataInfoCollection GetRapidData(string startURLBlock, SymbolInfo symbolInfo, bool recursive, SymbolSearchMethod searchMethod)
    {
        RapidDataInfoCollection result = null;
        try
        {
            // Delegates with an empty expression; recursive reaches the Recursive search setting
            // of the overload below.
            result = GetRapidData(startURLBlock, symbolInfo, recursive, searchMethod, string.Empty);
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "GetRapidData", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetRapidData", ex);
        }
        if (result == null)
        {
            result = new RapidDataInfoCollection(0);
        }
        return result;
    }
    
    /// <summary>
    /// Search for the symbol position
    /// </summary>
    /// <param name="startURLBlock"></param>
    /// <param name="symbolInfo"></param>
    /// <param name="searchMethod"></param>
    /// <returns></returns>
    public RapidDataInfoCollection GetRapidData(string startURLBlock, SymbolInfo symbolInfo, bool recursive, 
            SymbolSearchMethod searchMethod, string regExp)
    {
        RapidDataInfoCollection result = null;
        try
        {
    	    // Only data declarations are searched, with the caller's recursion and method; the
    	    // symbol's URL and regExp are passed as the two search strings, with startURLBlock as
    	    // the scope.
    	    resetSearchProperties();
    	    _searchProperties.Types = SymbolType.VAR | SymbolType.PERS | SymbolType.CONST;
            _searchProperties.Recursive = recursive;
            _searchProperties.Method = searchMethod;
    	    
    		RobSymbolDynamic[] symbolsFounded = _dclRapid.SearchSymbolsAndGetProperties(_searchProperties, 
    		    symbolInfo.SymbolUrl, 
    		    regExp, 
    		    startURLBlock);
    		
    		// Each found declaration becomes one info built from its dynamic properties.
    		result = new RapidDataInfoCollection(symbolsFounded.Length);
    		foreach(RobSymbolDynamic dec in symbolsFounded)
    		{
    		    result.Add(new RapidDataInfo(dec));
    		}
		}
		catch (GeneralException ex)
		{
			ExceptionHelp.ReThrowException(this, "GetRapidData", ex);
		}
		catch (Exception ex)
		{
			ExceptionHelp.GenerateException(this, "GetRapidData", ex);
		}
		// A failure that does not rethrow leaves an empty collection here, so callers never get
		// null.
		if (result == null)
		{
			result = new RapidDataInfoCollection(0);
		}
		return result;
    }
    

    /// <summary>
    /// Retrieves all the variable, persistent and constant whose values are possible to change.
    /// </summary>
    /// <param name="taskURL">Task URL</param>
    /// <param name="symbolURL">Symbol URL</param>
    /// <param name="regExp"></param>    
    /// <returns>Returns a RapidDataInfoCollection with all the data founded</returns>
    /// <remarks>
    /// The task where the search is taken place is the task indicated with the pramater taskURL. If this task is the same one that the one issuing the method 
    /// the task particularities are used for the search. Otherwise a new task it is created.
    /// </remarks>
    public RapidDataInfoCollection GetRapidDataInCurrentContext(string taskURL, string symbolURL, string regExp)
    {
        RapidDataInfoCollection result = null;
        try
        {
            string blockURL = string.Empty; 
            string taskURLTarget = taskURL;
            ProgramPointer pointer = null;
            Task task = null;
            // A task already in the shared table supplies its program pointer directly; any other
            // task is opened only long enough to read its pointer.
            if (_tasksHashTable != null)
            {
                task = _tasksHashTable[taskURLTarget] as Task;
            }
            if (task != null)
            {
                pointer = task.ProgramPointer;
            }
            else
            {
                // A task URL without the controller prefix gets one, so RAPID/T2 becomes
                // <controller URL>/RAPID/T2.
                if (!taskURLTarget.StartsWith(ControllerUrl))
                {
                    taskURLTarget = ControllerUrl + "/" + taskURLTarget;
                }
                // The temporary task is disposed by the using block as soon as its program pointer
                // has been read.
                using (Task t = new Task(TaskInfo.CreateFromUrl(taskURLTarget)))
                {
                    pointer = t.ProgramPointer;
                }
            }
            // Without a program pointer nothing is searched and an empty collection is returned.
            if (pointer != null)
            {
                // The search scope is the module that holds the program pointer, with the
                // controller prefix removed.
                blockURL = pointer.Module.Url.Replace(ControllerUrl + "/", string.Empty);
                resetSearchProperties();
                // Loop variables are included, recursion is off, and names are matched as a
                // regular expression.
                _searchProperties.Types = SymbolType.VAR | SymbolType.PERS | SymbolType.CONST | SymbolType.LOOP_VAR;
                _searchProperties.LoopVariable = true;
                _searchProperties.Recursive = false;
                _searchProperties.Method = SymbolSearchMethod.SYMBOL_REGULAR_EXPRESION;
                // The pointer's start row and column set the text position that the search is made
                // from.
                _searchProperties.Line = (uint)(pointer.Position.StartRow);
                _searchProperties.Column = (uint)(pointer.Position.StartColumn);
                RobSymbolDynamic[] symbolsFounded = _dclRapid.SearchSymbolsAndGetProperties(_searchProperties, 
                   symbolURL, 
                   regExp, 
                   blockURL);

                result = new RapidDataInfoCollection(symbolsFounded.Length);
                foreach (RobSymbolDynamic dec in symbolsFounded)
                {
                    result.Add(new RapidDataInfo(dec));
                }
            }
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "GetRapidDataInCurrentContext", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetRapidDataInCurrentContext", ex);
        }
        if (result == null)
        {
            result = new RapidDataInfoCollection(0);
        }
        return result;
    }

    /// <summary>
    /// Search for the symbol position
    /// </summary>
    /// <param name="startURLBlock"></param>
    /// <param name="regExp"></param>
    /// <param name="searchMethod"></param>
    /// <returns></returns>
    public RapidDataInfoCollection GetRapidDataByRegularExpresion(string startURLBlock, 
        string regExp, 
        bool searchInternalBlocks, 
        bool excludeRapidFunctions, 
        SymbolSearchMethod searchMethod)
    {
        try
        {
            // An empty type name makes FillRapidDataCollection build each info from its URL.
            SymbolInfo[] items = SearchSymbolByRegularExpresion(startURLBlock, regExp, searchInternalBlocks, excludeRapidFunctions, searchMethod);
            return FillRapidDataCollection(items, string.Empty);
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "GetRapidData", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetRapidData", ex);
        }
        return new RapidDataInfoCollection(0);
    }

    /// <summary>
    /// Search for the symbol position
    /// </summary>
    /// <param name="startURLBlock"></param>
    /// <param name="type"></param>
    /// <param name="searchInternalBlocks"></param>
    /// <param name="excludeRapidFunctions"></param>
    /// <param name="searchMethod"></param>
    /// <returns></returns>
    public RapidDataInfoCollection GetRapidDataBySymbolType(string startURLBlock, 
        SymbolType type, 
        bool searchInternalBlocks, 
        bool excludeRapidFunctions, 
        SymbolSearchMethod searchMethod)
    {
        try
        {
            // Same path as the pattern search: the task search by symbol type, then conversion
            // with infos built from URLs.
            SymbolInfo[] items = SearchSymbolBySymbolType(startURLBlock, type, searchInternalBlocks, excludeRapidFunctions, searchMethod);
            return FillRapidDataCollection(items, string.Empty);
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "GetRapidData", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "GetRapidData", ex);
        }
        return new RapidDataInfoCollection(0);
    }

	/// <summary>
	/// Get the first Rapid data with the given name
	/// </summary>
	/// <param name="dataName">Name of the data</param>
	/// <returns></returns>
	public RapidDataInfo GetRapidData(string dataName)
	{
    	try
    	{
			// Resolves the name as GetFirstRapidData does, including full URLs that start with a
			// slash.
			return GetFirstRapidData(dataName);
    	}
    	catch(GeneralException ex)
    	{
    	    ExceptionHelp.ReThrowException(this, "GetRapidData", ex);
    	}
    	catch(Exception ex)
    	{
    	    ExceptionHelp.GenerateException(this, "GetRapidData", ex);
    	}
		return new RapidDataInfo();
	}

	/// <summary>
	/// Get the current value of the Rapid data
	/// </summary>
	/// <param name="rapidDataInfo"></param>
	/// <returns></returns>
	public string ReadCurrentValue(RapidDataInfo rapidDataInfo)
	{
		try
		{
			// Reads through the data's complete URL; the string overload handles the overflow
			// fallback.
			return ReadCurrentValue(rapidDataInfo.CompleteUrl);
		}
		catch(GeneralException ex)
		{
    	    ExceptionHelp.ReThrowException(this, "ReadCurrentValue", ex);
		    
		}
		catch(Exception ex)
		{
    	    ExceptionHelp.GenerateException(this, "ReadCurrentValue", ex);
		}
		return string.Empty;
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="rapidDataInfo"></param>
	/// <param name="newValue"></param>
	public void WriteCurrentValue(RapidDataInfo rapidDataInfo, string newValue)
	{
		try
		{
			// Writes through the data's complete URL; the string overload handles the overflow
			// fallback.
			WriteCurrentValue(rapidDataInfo.CompleteUrl, newValue);
		}
		catch(GeneralException ex)
		{
    	    ExceptionHelp.ReThrowException(this, "WriteCurrentValue", ex);
		}
		catch(Exception ex)
		{
    	    ExceptionHelp.GenerateException(this, "WriteCurrentValue", ex);
		}
	}
    /// <summary>
    /// For internal use. Read a variable which can have several 
    /// values, e.g. a robtarget
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    private string ReadSubValues(string url)
    {
        // Reads each part by its 1-based index and joins the parts with commas inside brackets;
        // parts a, b and c at indexes 1 to 3 give [a,b,c]. An empty result means no part was read.
        StringBuilder sb = new StringBuilder();
        try
        {
            RapidData rd = null;
            try
            {
                RapidDataInfo info = GetRapidData(url);
                // An empty name means GetRapidData found no symbol, and nothing is read.
                if (info.Name != string.Empty)
                {
                    rd = new RapidData(info);
                    RapidDataDefinition def = rd.GetDataTypeDefinition();
                    // With a type definition the loop stops after the component count; without one
                    // it runs up to 2000 indexes and ends when the server reports an index out of
                    // range.
                    int maxDepth = 2000;
                    if (def != null)
                        maxDepth = def.Components.Length;
                    int[] index = new int[1];
                    for (int i = 1; i <= maxDepth; i++)
                    {
                        index[0] = i;
                        // Each part goes through the index overload, so the URL read is url
                        // followed by the string that BuildIndexStr builds.
                        string subValue = ReadCurrentValue(url, index);
                        if (sb.Length > 0)
                            sb.Append(',');
                        sb.Append(subValue);
                    }
                }
            }
            catch (GeneralException ete)
            {
                //8764F bits = Requested array index outside of range
                if (ete.HResult != (int)ReturnCodeRobAPI.ErrIndexOutOfRange)
                    ExceptionHelp.ReThrowException(this, "ReadSubValues", ete);
            }
            finally
            {
                // The data object is disposed whether the loop ends normally or through an
                // exception.
                if (rd != null)
                {
                    rd.Dispose();
                    rd = null;
                }
            }
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "ReadSubValues", ex);

        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "ReadSubValues", ex);
        }
        // Brackets are added only when at least one part was read.
        if (sb.Length > 0)
        {
            sb.Insert(0, '[');
            sb.Append(']');
        }
        return sb.ToString();
    }
	/// <summary>
	/// Get the current data value in string format
	/// </summary>
	/// <param name="url">Url of the data</param>
	public string ReadCurrentValue(string url)
	{
		try
		{
            string value = null;
            try
            {
                // Reads the Value attribute of the URL through the shared command server.
                _cServer.Get(url, "Value", string.Empty, out value);
            }
            catch (GeneralException ete)
            {
                // The server signals a value it cannot return as a whole with this result code;
                // the value is then read part by part through ReadSubValues. Any other failure is
                // passed on.
                if (ete.HResult == (int)ReturnCodeRobAPI.ErrBufferOverflow)
                    return ReadSubValues(url);
                // A bare throw keeps the original stack trace for the outer catch.
                throw;
            }
			return value;
		}
		catch(GeneralException ex)
		{
			ExceptionHelp.ReThrowException(this, "ReadCurrentValue", ex, 
					string.Format("[Dcl.RapidDataBrowser] Error: reading the current value of the data '{0}' failed.", url));

		}
		catch(Exception ex)
		{
			ExceptionHelp.GenerateException(this, "ReadCurrentValue", ex, 
					string.Format("[Dcl.RapidDataBrowser] Error: reading the current value of the data '{0}' failed.", url));
		}
		return string.Empty;
	}

    /// <summary>
    /// Parses the whole array in string format into the separate values
    /// </summary>
    /// <param name="value">value from an array variable</param>
    /// <returns></returns>
    private List<string> GetSubValues(string value)
    {
        // Only values wrapped in brackets are split; anything else gives an empty list. A comma or
        // closing bracket at depth 1 ends a part that starts after the previous separator, so
        // [1,[2,3],"a,b"] yields 1, [2,3] and "a,b", and [] yields one empty string.
        List<string> result = new List<string>();
        if (value.StartsWith("[") && value.EndsWith("]"))
        {
            StringBuilder sb = new StringBuilder(value);
            int depth = 0;
            int lastcomma = 0;
            bool inString = false;
            for (int i = 0; i < sb.Length; i++)
            {
                // Brackets and commas inside a string are part of its text.
                if (sb[i] == '"')
                    inString = !inString;
                if (inString)
                    continue;
                switch (sb[i])
                {
                    case '\\':
                        break;
                    case '[':
                        depth++;
                        break;
                    case ',':
                    case ']':
                        if (depth == 1)
                        {
                            if (i > lastcomma)
                            {
                                result.Add(sb.ToString(lastcomma + 1, i - lastcomma - 1));
                            }
                            lastcomma = i;
                        }
                        if (sb[i] == ']')
                            depth--;
                        break;
                    default:
                        break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// True only while WriteSubValues runs; it makes the index overload of WriteCurrentValue join
    /// the part index onto an index group already in the URL.
    /// </summary>
    private bool _writeSubValues = false;

    /// <summary>
    /// For internal use. Write a variable which can have several 
    /// values, e.g. a robtarget
    /// </summary>
    private void WriteSubValues(string url, string value)
    {
        // The flag is cleared in the finally block, even when a part write fails.
        _writeSubValues = true;
        try
        {
            // Each part is written at its 1-based index, so [a,b] writes a at index 1 and b at
            // index 2. A value that is not in brackets yields no parts and writes nothing.
            List<string> values = GetSubValues(value);
            int[] index = new int[1];
            for (int i = 0; i < values.Count; i++)
            {
                index[0] = i + 1;
                WriteCurrentValue(url, values[i], index);
            }
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "WriteSubValues", ex);
        }
        catch (Exception ex)
        {
            ExceptionHelp.GenerateException(this, "WriteSubValues", ex);
        }
        finally
        {
            _writeSubValues = false;
        }
    }
	/// <summary>
	/// Set the current data value in string format. This is an approximation
	/// </summary>
	/// <param name="url">Url of the data</param>
	/// <param name="newValue">Value to set</param>
	public void WriteCurrentValue(string url, string newValue)
	{
		try
		{
            try
            {
                // Sets the Value attribute; only a buffer-overflow result switches to part-by-part
                // writing.
                _cServer.Set(url, "Value", newValue);
            }
            catch (GeneralException ete)
            {
                // The same result code on a write makes the value be split into its parts and
                // written one part at a time. Any other failure is passed on.
                if (ete.HResult == (int)ReturnCodeRobAPI.ErrBufferOverflow)
                {
                    WriteSubValues(url, newValue);
                }
                else
                {
                    throw;
                }
            }
		}
		catch(GeneralException ex)
		{
			ExceptionHelp.ReThrowException(this, "WriteCurrentValue", ex, 
				string.Format("[Dcl.RapidDataBrowser] Error: writing the current value of the data '{0}' with args '{1}' failed. ", url, newValue));
		}
		catch(Exception ex)
		{
			ExceptionHelp.GenerateException(this, "WriteCurrentValue", ex, 
				string.Format("[Dcl.RapidDataBrowser] Error: writing the current value of the data '{0}' with args '{1}' failed. ", url, newValue));
		}
	}

	/// <summary>
	/// Get the current value of an array element
	/// </summary>
	/// <param name="rapidDataInfo"></param>
	/// <returns></returns>
	public string ReadCurrentValue(RapidDataInfo rapidDataInfo, int[] index)
	{
		try
		{
			// Reads one element through the data's complete URL and the index overload for
			// strings.
			return ReadCurrentValue(rapidDataInfo.CompleteUrl, index);
		}
		catch(GeneralException ex)
		{
			ExceptionHelp.ReThrowException(this, "ReadCurrentValue", ex, 
				string.Format("[Dcl.RapidDataBrowser] Error: GET value of the data '{0}{1}' failed.)", rapidDataInfo.CompleteUrl, RapidArrayData.BuildIndexStr(index)));
		}
		catch(Exception ex)
		{
			ExceptionHelp.GenerateException(this, "ReadCurrentValue", ex, 
				string.Format("[Dcl.RapidDataBrowser] Error: GET value of the data '{0}' failed.)", rapidDataInfo.CompleteUrl));
		}
		return string.Empty;
	}
	/// <summary>
	/// Get the current value of the specified array element in string format
	/// </summary>
	/// <param name="url">Url of the data</param>
	/// <param name="index">indexes</param>
	public string ReadCurrentValue(string url, int[] index)
	{
		try
		{
		    string currentValue;
            // The index string from BuildIndexStr is appended to the URL unchanged. There is no
            // overflow fallback here, so any failure goes to the catch blocks.
            string complete = url + RapidArrayData.BuildIndexStr(index);
		    _cServer.Get(complete, "Value", string.Empty, out currentValue);
    		return currentValue;
		}
		catch(GeneralException ex)
		{
			ExceptionHelp.ReThrowException(this, "ReadCurrentValue", ex, 
				string.Format("[Dcl.RapidDataBrowser] Error: calling GET InitialIdx of the data '{0}{1}' failed.)", url, RapidArrayData.BuildIndexStr(index)));
		}
		catch(Exception ex)
		{
			ExceptionHelp.GenerateException(this, "ReadCurrentValue", ex, 
				string.Format("[Dcl.RapidDataBrowser] Error: calling GET InitialIdx of the data '{0}' failed.)", url));
		}
        return string.Empty;
	}
	/// <summary>
	/// Set the current value of an array element
	/// </summary>
	/// <param name="rapidDataInfo"></param>
	/// <param name="newValue"></param>
	public void WriteCurrentValue(RapidDataInfo rapidDataInfo, string newValue, int[] index)
	{
		try
		{
			// Delegates to the string overload, which also applies the index-group joining while
			// WriteSubValues is running.
			WriteCurrentValue(rapidDataInfo.CompleteUrl, newValue, index);
		}
		catch(GeneralException ex)
		{
			ExceptionHelp.ReThrowException(this, "WriteCurrentValue", ex, 
				string.Format("[Dcl.Data] Error: calling SET InitialIdx of the array data '{0}{1}' with args '{2}' failed.)", rapidDataInfo.CompleteUrl, RapidArrayData.BuildIndexStr(index), newValue));
		}
		catch(Exception ex)
		{
			ExceptionHelp.GenerateException(this, "WriteCurrentValue", ex, 
				string.Format("[Dcl.Data] Error: calling SET InitialIdx of the array data '{0}' with args '{1}' failed.)", rapidDataInfo.CompleteUrl, newValue));
		}
	}
	/// <summary>
	/// Set the current value of the specified array element in string format
	/// </summary>
	/// <param name="url">Url of the data</param>
	/// <param name="newValue">Value to set</param>
	/// <param name="index">indexes</param>
	public void WriteCurrentValue(string url, string newValue, int[] index)
	{
		try
		{
            string complete = string.Empty;
            if (_writeSubValues && url.EndsWith("}"))
            {
                // While WriteSubValues is running, a URL that ends in an index group has its
                // closing character replaced by a comma and the leading character of the index
                // string dropped, so the part index is joined onto the indexes already in the
                // URL. A URL without an index group opens a new one below.
                string tmpurl = url.Remove(url.Length - 1, 1) + ",";
                complete = tmpurl + RapidArrayData.BuildIndexStr(index).Remove(0, 1);
            }
            else
            {
                // Outside WriteSubValues, or for a URL without an index group, the index string is
                // appended as it is.
                complete = url + RapidArrayData.BuildIndexStr(index);
            }
		    // The combined URL goes through the plain string overload, so an element write can
		    // itself fall back to writing part by part.
		    WriteCurrentValue(complete, newValue);
		}
		catch(GeneralException ex)
		{
			ExceptionHelp.ReThrowException(this, "WriteCurrentValue", ex, 
				string.Format("[Dcl.Data] Error: SET value of the data '{0}{1}' with args '{2}' failed.)", url, RapidArrayData.BuildIndexStr(index), newValue));
		}
		catch(Exception ex)
		{
			ExceptionHelp.GenerateException(this, "WriteCurrentValue", ex, 
				string.Format("[Dcl.Data] Error: SET value of the data '{0}' with args '{1}' failed.)", url, newValue));
		}
	}

	#endregion

    #region IDisposable Members

    /// <summary>
    /// Explicit interface implementation that passes the IDisposable call on to the base class's
    /// parameterless Dispose.
    /// </summary>
    void IDisposable.Dispose()
    {
        base.Dispose();
    }
    #endregion
}}
