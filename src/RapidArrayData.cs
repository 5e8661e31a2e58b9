using DRAVEVIO.Robotics.Dcl.Internal;
using System;
using System.Collections;
using System.Text;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// Summary description for RapidArrayData of RAPID Data Library.
	/// </summary>
	public class RapidArrayData : RapidData, IDisposable
	{
        /// <summary>
        /// The index of the elements in the array.
        /// The row represents a chain of index element.  
        /// </summary>
        private ArrayList _itemKeys;

        /// <summary>
        /// Gets the index of the elements in the array.
        /// </summary>
        public ArrayList ItemsIndex
        {
            get
            {
                try
                {

                    // The key list is built once on first access and then cached. If building
                    // fails partway, the list stays assigned, so later reads return the partial
                    // list without rebuilding it.
                    if (_itemKeys == null)
                    {
                        _itemKeys = new ArrayList();
                        // The base key is sized to the number of dimensions, and it starts with
                        // zeros that every level overwrites.
                        GenerateItemKeys(_itemKeys, new int[_rapidDataInfo.Dimensions.Length], 0);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "ItemsIndex", ex);
                }
                return _itemKeys;
            }
        }
		#region constructors
		/// <summary>
		/// Creates an instance of the RapidArrayData. 
		/// </summary>
		/// <param name="dataInfo">
        /// A RapidDataInfo object that contains the RAPID Url structure.
		/// </param>
		/// <example>
		/// This example requires using System.Diagnostics and the DRAVEVIO.Robotics.Dcl.Rapid namespace.
		/// This is the preferred way to create an instance of a RapidArrayData.
		/// <code>
		/// RapidDataInfo dataInfo = RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/USER", "myModule", "myArray");
		/// RapidArrayData myArray = new RapidArrayData(dataInfo);
		/// string value = myArray.Read();</code>
		/// </example>
		/// <seealso cref="DRAVEVIO.Robotics.Dcl.Rapid.RapidDataInfo"/>
		public RapidArrayData(RapidDataInfo dataInfo)
            : base(dataInfo){}

		/// <summary>
		/// Constructor to create a RAPID array of the given data type and dimensions.
		/// </summary>
		/// <param name="dataType">
		/// The data type declaration which have the string
		/// that represents the array dimensions. e.g: num{4}</param>
		/// <param name="dimensions">
        /// An integer array with all the dimensions of the array.
		/// </param>
		/// <seealso cref="DRAVEVIO.Robotics.Dcl.Rapid.RapidData.GetDataTypeDefinition"/>
		public RapidArrayData(string dataType,int[] dimensions):base(dataType)
		{
			if(dimensions == null || dimensions.Length == 0)
                throw new ArgumentException("The dimensions can not be null or cero.", "dimensions");

			foreach(int dim in dimensions)
				if(dim == 0)
                    throw new ArgumentException(string.Format("The number of elements in the dimension '{0} can not be cero.", dim + 1), "dimensions");
            
            try
            {
                int[] copy = new int[dimensions.Length];
                dimensions.CopyTo(copy, 0);
                _rapidDataInfo._dimensions = copy;
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "RapidArrayData", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "RapidArrayData", ex);
            }
		}

        /// <summary>
        /// Constructor to create a new RAPID array which will be declared in a given RAPID module.
        /// </summary>
        /// <param name="parentUrl">
        /// The RAPID URL where the RAPID array is going to be declared.
        /// </param>
        /// <param name="dataType">
        /// The data type declaration of the RAPID array.
        /// </param>
        /// <param name="dimensions">
        /// An integer array with all the dimensions of the array.
        /// </param>
        public RapidArrayData(string dataType, string parentUrl, int[] dimensions):
            this(dataType, parentUrl, dimensions, TextPos.Empty)
        {
        }

        /// <summary>
        /// Constructor to create a RAPID array to access on the RAPID declaration position
        /// which can be retrieved thru the GetModuleDeclaration method.
        /// A RAPID module that a RapidTaskData object refers to.
        /// </summary>
        /// <param name="dataType">
        /// The data type declaration of the array.
        /// </param>
        /// <param name="parentUrl">
        /// For data which is declared, this contains the RAPID URL of the module 
        /// where data is declared. href=RAPID/TaskName/ModuleName.
        /// </param>
        /// <param name="dimensions">
        /// An integer array with all the dimensions of the array.
        /// </param>
        /// <param name="posDeclOrgData">
        /// A TextPos object containing the origial declaratation position of the RAPID data.
        /// </param>
        public RapidArrayData(string dataType, string parentUrl, int[] dimensions, TextPos posDeclOrgData):
            base(dataType, parentUrl, string.Empty, posDeclOrgData)
        {
            if(dimensions == null || dimensions.Length == 0)
                throw new ArgumentException("The dimensions can not be null or cero.", "dimensions");

            foreach(int dim in dimensions)
                if(dim == 0)
                    throw new ArgumentException(string.Format("The number of elements in the dimension '{0} can not be cero.", dim + 1), "dimensions");
            try
            {
                int[] copy = new int[dimensions.Length];
                dimensions.CopyTo(copy, 0);
                _rapidDataInfo._dimensions = copy;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "RapidArrayData", ex);
            }
        }
		#endregion
		#region Methods
        
        /// <summary>
        /// Tests if a set of indexes to read or write an array item is valid, This validation consists
        /// of look if the values are inside the range of indexes of the defined dimensions.
        /// </summary>
        /// <param name="index">
        /// A set of index values to read or write an array item.
        /// </param>
        /// <returns>
        /// Returns true if the the indexes to read or write an array item are correct.
        /// </returns>
        private bool ValidateIndex(int[] index)
        {
            try
            {
                // An index with fewer parts than there are dimensions is accepted here, which
                // allows addressing a whole sub-array rather than only a single element.
                if (index == null || index.Length == 0 || index.Length > _rapidDataInfo.Dimensions.Length)
                    return false;

                // Each index is checked against 1 and the declared size, because RAPID indexes
                // start at 1.
                for (int i = 0; i < index.Length; i++)
                    if (index[i] < 1 || index[i] > _rapidDataInfo.Dimensions[i])
                        return false;
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "ValidateIndex", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ValidateIndex", ex);
            }
            // An exception that ExceptionHelp does not rethrow falls through to here, and the
            // index is then reported as valid.
            return true;
        }

        /// <summary>
        /// Formats the index value to display it.
        /// </summary>
        /// <param name="index">
        /// An integer array containing the values which identifies an item in the array.
        /// </param>
        /// <returns>
        /// Returns a string which contains the formatted array index.
        /// </returns>
        internal static string BuildIndexStr(int[] index)
        {
            string stRes = null;
            try
            {
                StringBuilder indexStr = new StringBuilder();
                indexStr.Append("{");
                for (int i = 0; i < index.Length; i++)
                {
                    indexStr.Append(index[i].ToString());
                    indexStr.Append(",");
                }
                // This drops the trailing comma after the last part, so {2,3} is produced rather
                // than {2,3,}. With an empty index the opening brace is removed instead, and the
                // result is just "}".
                indexStr.Remove(indexStr.Length - 1, 1);
                indexStr.Append("}");

                stRes = indexStr.ToString();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("RapidArrayData.cs", "BuildIndexStr", ex);
            }
            return stRes;
        }

        /// <summary>
        /// Generates the set of indexes to read or write the elements of the array,
        /// using recursive call of this methos to build from 1 dimension arrays to n dimensiones arrays.
        /// </summary>
        /// <param name="keys">
        /// An ArrayList which contains all set of indexes to read or write the elements of the array.
        /// </param>
        /// <param name="baseKey">
        /// The index which was generated before and will be the base of the process.
        /// </param>
        /// <param name="workingDim">
        /// The current working dimension which will be added to the base index.
        /// </param>
        private void  GenerateItemKeys(ArrayList keys, int[] baseKey, int workingDim)
        {
            try
            {
                // Indexes are 1-based, so each dimension runs from 1 up to its declared size. For
                // dimensions {2,3} this yields {1,1},{1,2},{1,3},{2,1},{2,2},{2,3}, with the last
                // dimension varying fastest.
                for (int i = 1; i <= _rapidDataInfo.Dimensions[workingDim]; i++)
                {
                    // Each key is cloned before it is changed, because every entry added to the
                    // list must be its own array and must not be altered by later iterations or
                    // deeper calls.
                    int[] newKey = (int[])baseKey.Clone();
                    newKey[workingDim] = i;
                    // Only a key whose every dimension is filled is added. Higher dimensions
                    // recurse until the last one is reached, so the list holds exactly the product
                    // of all dimension sizes.
                    if (workingDim == _rapidDataInfo.Dimensions.Length - 1)
                    {
                        keys.Add(newKey);
                    }
                    else 
                    {
                        GenerateItemKeys(keys, newKey, workingDim+1);
                    }
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "GenerateItemKeys", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GenerateItemKeys", ex);
            }
        }

        /// <summary>
        /// Writes a new value on the RAPID variable to overwrite it's declaration. 
        /// </summary>
        private void OverWriteDeclaration()
        {
            try
            {
                TextPos dclPos = new TextPos();
                TextPos initValuePos = new TextPos();

                string url = _rapidDataInfo.Url;
                using (Module mod = new Module(CreateModuleInfo(url)))
                {
                    mod.GetSymbolDeclaration(_rapidDataInfo.Url, out dclPos, out initValuePos);
                    TextPos pos;
                    string newText;

                    // When a variable's initial value has a zero-width position, there is no "=
                    // value" part, so the new text replaces the whole declaration.
                    if(_rapidDataInfo.SymbolType == SymbolType.VariableDeclaration && initValuePos.StartColumn-initValuePos.EndColumn == 0 && initValuePos.StartRow-initValuePos.EndRow == 0)
                    {
                        newText = BuildDeclarationValue(string.Empty);
                        pos = dclPos;
                    }
                    else
                    {
                        // In this case the declaration already has an initial value. The new text
                        // is cut short before "=" and replaces only the text up to the start of
                        // that value, so the existing value text stays in place.
                        newText = BuildDeclarationValue(" ");
                        // removes the '=' at the end
                        newText = newText.Remove(newText.Length-2,2);
                        pos = dclPos;
                        // The replaced range ends one column before the initial value starts, on
                        // the same row.
                        pos.EndColumn = initValuePos.StartColumn-1;
                        pos.EndRow = initValuePos.StartRow;
                    }
                
                    SetText(mod, pos, newText, ReplaceMode.Replace, QueryMode.Normal);
                    // The declaration text has changed on the controller, so the cached info is
                    // rebuilt from the URL to match it.
                    UpdateInternalData(RapidDataInfo.CreateFromUrl(string.Format("{0}/{1}", ParentUrl, Name)));
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "OverWriteDeclaration", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OverWriteDeclaration", ex);
            }
        }

        /// <summary>
        /// Generates a representation of all the array item declarations.
        /// The recursion allows to build it fully.
        /// </summary>
        /// <param name="sb">
        /// A StringBuilder instance which contains all the array start skeleton info.
        /// </param>
        /// <param name="defaultValue">
        /// The value that will be written in the current array item. 
        /// </param>
        /// <param name="workingDim">
        /// The current working dimension which will be used to build the
        /// arrays item declarations.
        /// </param>
        private void GenerateSkeleton(StringBuilder sb, string defaultValue, int workingDim)
        {
            try
            {
                // An empty default value produces no skeleton at all, so the builder is left
                // unchanged and the caller receives an empty string.
                if (_rapidDataInfo.Dimensions == null || defaultValue.Length < 1)
                    return;

                // The output nests one bracket pair per dimension. Dimensions {2,3} with the value
                // 0 give [[0,0,0],[0,0,0]].
                sb.Append("[");
                for (int i = 0; i < _rapidDataInfo.Dimensions[workingDim]; i++)
                {
                    if (workingDim == _rapidDataInfo.Dimensions.Length - 1)
                    {
                        sb.Append(defaultValue);
                    }
                    else
                    {
                        GenerateSkeleton(sb, defaultValue, workingDim + 1);
                    }
                    // The comma goes between elements only, never after the last one, which keeps
                    // the output a valid RAPID aggregate.
                    if (i < _rapidDataInfo.Dimensions[workingDim] - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("]");
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "GenerateSkeleton", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GenerateSkeleton", ex);
            }
        }

        /// <summary>
        /// Writes the initial declaration value creating a special skeleton which contains the
        /// representation of all the array item declarations.
        /// </summary>
        /// <param name="stNewVal">
        /// A string which contains the value that will be written on all
        /// array item declaration. 
        /// </param>
        private void WriteInitialDeclValue(string stNewVal)
        {
            try
            {
                StringBuilder nv = new StringBuilder();

                if (stNewVal.Length > 0)
                {
                    // The skeleton is first filled with a placeholder in every slot. Each slot is
                    // then written separately with the type's default value, so the declaration
                    // gets an initial value that individual elements can later be set in.
                    GenerateSkeleton(nv, "<EXP>", 0);
                }

                base.Write(nv.ToString(), ValueType.DeclarationValue);

                string varName;
                SymbolType symbolType;
                string defaultValue;
                // This calls the base template directly on purpose. The override in this class
                // would wrap the default in a whole array skeleton, while each slot here needs the
                // value for a single element.
                base.GetDataTypeTemplate(_rapidDataInfo.DataType, ParentUrl, out varName, out symbolType, out defaultValue);
                // Every element index is written one at a time, so a large array causes one
                // controller call per element.
                foreach (int[] key in ItemsIndex)
                {
                    Write(defaultValue, ValueType.DeclarationValue, key);
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "WriteInitialDeclValue", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "WriteInitialDeclValue", ex);
            }
        }

        /// <summary>
        /// For RAPID primitive and non-primitive data types,
        /// this method retrieves the name, symbol type and a default value of the data type.
        /// </summary>
        /// <param name="dataType">
        /// The data type to get the template from.
        /// </param>
        /// <param name="moduleURL">
        /// Module URL, only used if dataType is not a RAPID primitive.
        /// </param>
        /// <param name="name">
        /// Gets the name of the given data type.
        /// </param>
        /// <param name="symbolType">
        /// symbolType  Gets the symbol type of the given data type.
        /// </param>
        /// <param name="defValue">
        /// Gets the default value of the given data type. For non-primitive 
        /// record data types this will be a structure with default values 
        /// for all the structure's components.
        /// </param>
        protected override void GetDataTypeTemplate(string dataType, string moduleURL, out string name, out SymbolType symbolType, out string defValue)
        {
            defValue = null;
            symbolType = 0;
            name = null;
            try
            {
                // The base returns the default for one element. That value is then expanded so
                // that every array position holds it.
                base.GetDataTypeTemplate(dataType, moduleURL, out name, out symbolType, out defValue);

                // changes the default value to an array skeleton looking 
                // the value retrieved from the base.
                StringBuilder nv = new StringBuilder();
                GenerateSkeleton(nv, defValue, 0);
                defValue = nv.ToString();
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "GetDataTypeTemplate", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetDataTypeTemplate", ex);
            }
        }

        /// <summary>
        /// Reads the value of the RAPID array. Surpasses the limit of the buffer used
        /// by this functionality.
        /// </summary>
        /// <param name="valueType">The type of RAPID value to read.</param>
        /// <param name="index">
        /// An integer array with the array indexes, of a RAPID array, 
        /// to retrieve the value of an specific array item.
        /// </param>
        /// <returns>
        /// Returns the requested RAPID value, which depending on parameter valueType can be the 
        /// accual value or the declaration value.
        /// </returns>
        public string Read(ValueType valueType, int[] index)
        {
            if (!ValidateIndex(index))
                throw new ArgumentException(string.Format("The array data '{0}' does not have the index {1}",
                    _rapidDataInfo.Url, BuildIndexStr(index)), "index");

            try
            {
                string res = string.Empty;

                // An array that is not declared has no value on the controller, so the type's
                // default template is returned in its place.
                if (!IsDeclared)
                {
                    string unusedName;
                    SymbolType unusedType;
                    base.GetDataTypeTemplate(_rapidDataInfo.DataType, string.Empty, out unusedName, out unusedType, out res);
                    return res;
                }
                // The declaration value is read through the command server, the current value
                // through the RAPID data browser.
                StringBuilder arguments = new StringBuilder();

                if (valueType == ValueType.DeclarationValue)
                {
                    using(CmdServer cs = CmdServer.CreateCmdServer())
                    {
                        arguments.Append("-symbol ");
                        arguments.Append(_rapidDataInfo.Url);
                        // The index is attached directly to the symbol URL, for example "-symbol
                        // <url>{2,3}", which is the form the command server expects.
                        arguments.Append(BuildIndexStr(index));
                        try
                        {
                            cs.Get(ModuleUrl, "InitialValue", arguments.ToString(), out res);
                            // The reply may carry text before the value. Everything from the first
                            // '[' onward is kept as the value.
                            int pos = res.IndexOf('[');
                            if (pos != -1)
                            {
                                res = res.Substring(pos);
                            }
                        }
                        catch (GeneralException ge)
                        {
                            // when a MODUTIL exception is recieved this ussually means that the
                            // RAPID value is not in initial declaration
                            if (ge.HResult == (int)ReturnCodeRobAPI.ErrIndexOutOfRange)
                            {
                                string unusedName;
                                SymbolType unusedType;
                                base.GetDataTypeTemplate(_rapidDataInfo.DataType, string.Empty, out unusedName, out unusedType, out res);
                                return res;
                            }
                            else
                            {
                                ExceptionHelp.ReThrowException(this, "Read", ge);
                            }
                        }
                    }
                }
                else
                {
                    res = _rdBrowser.ReadCurrentValue(_rapidDataInfo, index);
                }
                return res.Trim();
            }
            catch (GeneralException ge)
            {
                // if the array is bigger than the max buffer defined then a BUFFER_OVERFLOW (-1073445865) is 
                // recieved and the value is read component by component.
                if (ge.HResult == (int)ReturnCodeRobAPI.ErrBufferOverflow)
                {
                    try
                    {
                        NetTrace.Write(string.Format(
                                "[RapidArrayData] Read recieved BUFFER_OVERFLOW exception for datatype: '{0}'. Trying to get data by components. hResult = {1:x}\n",
                                    _rapidDataInfo.DataType, ge.HResult));
                        return GetValueByArrayItemComponents(index);
                    }
                    catch (GeneralException ge_)
                    {
                        ExceptionHelp.ReThrowException(this, "Read", ge_);
                    }
                    catch (Exception ex)
                    {
                        ExceptionHelp.GenerateException(this, "Read", ex);
                    }
                }
                else
                {
                    ExceptionHelp.ReThrowException(this, "Read", ge);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Read", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Recursive method to retrive the values contatined in the RAPID array  in a fragmented way.
        /// </summary>
        /// <param name="index">
        /// An integer array with the array indexes, of a RAPID array, 
        /// to retrieve the value of an specific array item.
        /// </param>
        /// <returns>
        /// Returns the current value of the requested array item.
        /// </returns>
        private string GetValueByArrayItemComponents(int[] index)
        {
            string s = string.Empty;
            RapidData rd = null;

            try
            {
                StringBuilder st = new StringBuilder( "[");

                // creates an instance of the RapidData to read the info of the record data type 
                // to know it total numbers of components.
                rd = new RapidData(_rapidDataInfo);
                RapidDataDefinition dataDefinition = rd.GetDataTypeDefinition();
                int i = 0;

                // create a new array to store the array indexes plus the index of the component
                int[] newIndex = new int[index.Length + 1];
                index.CopyTo(newIndex, 0);

                // query all the components of the record until it's end.
                if (dataDefinition.Components.Length >= 1)
                {
                    // Record components are numbered from 1. Each one is addressed by adding its
                    // number after the element index, so {2,3} plus component 1 becomes {2,3,1}.
                    for (i = 1; i <= dataDefinition.Components.Length; i++)
                    {
                        newIndex[index.Length] = i;
                        st.Append(_rdBrowser.ReadCurrentValue(_rapidDataInfo, newIndex));
                        // Component values are joined with commas and wrapped in brackets, so
                        // reads of 1, 2 and 3 give "[1,2,3]".
                        st.Append(",");
                    }
                    // removes the extra comma
                    st.Remove(st.Length-1, 1);
                    st.Append("]");
                    s = st.ToString();
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "GetValueByArrayItemComponents", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetValueByArrayItemComponents", ex);
            }
            finally
            {
                if (rd != null)
                    rd.Dispose();
            }
            return s;
        }
		/// <summary>
		/// Writes a value on the RAPID array.
		/// </summary>
		/// <param name="newValue">A string which contains the new value to be written on the object.</param>
		/// <param name="valueType">The type of RAPID value to write.</param>
		public override void Write(string newValue, ValueType valueType)
        {
            try
            {
                // For a non-array the base write runs, and the array logic below is skipped.
                if(!_rapidDataInfo.IsArray)
                {
                    base.Write(newValue, valueType);
                    return;
                }

                // An undeclared array is created through a declaration-value write. Null is sent
                // as an empty string.
                if (!IsDeclared)
                {
                    if (newValue != null && newValue.Length > 0)
                    {
                        base.Write(newValue, ValueType.DeclarationValue);
                    }
                    else
                    {
                        base.Write(string.Empty, ValueType.DeclarationValue);
                    }
                }
                else
                {
                    switch (SymbolType)
                    {
                        // A constant has no current value that can be changed, so any write goes
                        // through its declaration.
                        case SymbolType.Constant:
                            OverWriteDeclaration();
                            break;
                        case SymbolType.VariableDeclaration:
                        case SymbolType.PersistentDeclaration:
                            if (valueType == ValueType.DeclarationValue)
                                OverWriteDeclaration();
                            else
                                base.Write(newValue, ValueType.CurrentValue);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "Write", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Write", ex);
            }
		}

        /// <summary>
        /// Writes a value on the RAPID array.  Surpasses the limit of the buffer used
        /// by this functionality.
        /// </summary>
        /// <param name="newValue">
        /// A string which contains the new value to be written on the object.
        /// For initial tasks this can only be used when no changes are needed (that is that
        /// values are given with exactly the same indata as they were read).
        /// For other tasks, values are redirected to Rapid Data Services.
        /// </param>
        /// <param name="valueType">
        /// A ValueType enumeration that represents the type of value to be written. 
        /// Value type is either a current value or a declaration value.
        /// </param>
        /// <param name="index">
        /// An integer array with the array indexes, of a RAPID array, 
        /// to write the value to an specific array item.
        /// </param>
        public void Write(string newValue, ValueType valueType, int[] index)
        {
            if (!ValidateIndex(index))
                throw new ArgumentException(string.Format("The array data '{0}' does not have the index {1}",
                    _rapidDataInfo.Url, BuildIndexStr(index)), "index");
            try
            {
                // The array is declared first, so that the element write below has a symbol to
                // address.
                if (!IsDeclared)
                {
                    Write(string.Empty, ValueType.DeclarationValue);
                }
                StringBuilder arguments = new StringBuilder();

                // Constants are always written through the declaration, whatever value type is
                // requested.
                if (valueType == ValueType.DeclarationValue || SymbolType == SymbolType.Constant)
                {
                    arguments.Append("-symbol ");
                    arguments.Append(_rapidDataInfo.Url);
                    arguments.Append(BuildIndexStr(index));
                    arguments.Append(" ");
                    arguments.Append(newValue);
                    using (CmdServer cs = CmdServer.CreateCmdServer())
                    {
                        try
                        {
                            cs.Set(ModuleUrl, "InitialValue", arguments.ToString());
                        }
                        catch (GeneralException ge)
                        {
                            // when a MODUTIL exception is recieved this ussually means that the
                            // RAPID value is not in initial declaration
                            if (ge.HResult == (int)ReturnCodeRobAPI.ErrIndexOutOfRange)
                            {
                                WriteInitialDeclValue(newValue);
                                cs.Set(ModuleUrl, "InitialValue", arguments.ToString());
                            }
                            else
                            {
                                ExceptionHelp.ReThrowException(this, "Write", ge);
                            }
                        }
                    }
                    return;
                }
                _rdBrowser.WriteCurrentValue(_rapidDataInfo, newValue, index);
            }
            catch (GeneralException ge)
            {
                // if the array is bigger than the max buffer defined then a BUFFER_OVERFLOW (-1073445865) is 
                // recieved and the components are written one by one to avoid the
                // limitation of the buffer.
                if (ge.HResult == (int)ReturnCodeRobAPI.ErrBufferOverflow)
                {
                    try
                    {
                        NetTrace.Write(string.Format(
                                "[RapidArrayData] Write recieved BUFFER_OVERFLOW exception for datatype '{0}'. Trying to write data by components. hResult = {1:x}\n",
                                    _rapidDataInfo.DataType, ge.HResult));
                        WriteValueByArrayItemComponents(newValue, index);
                    }
                    catch (GeneralException ge_)
                    {
                        ExceptionHelp.ReThrowException(this, "Write", ge_);
                    }
                    catch (Exception ex)
                    {
                        ExceptionHelp.GenerateException(this, "Write", ex);
                    }
                }
                else
                {
                    ExceptionHelp.ReThrowException(this, "Write", ge);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Write", ex);
            }
        }

        /// <summary>
        /// Writes the value of an array item to the RAPID array component by component.
        /// </summary>
        /// <param name="newValue">
        ///  A string which contains the new value to be written on the object.
        /// </param>
        /// <param name="index">
        /// An integer array with the array indexes, of a RAPID array, 
        /// to write the value to an specific array item.
        /// </param>
        private void WriteValueByArrayItemComponents(string newValue, int[] index)
        {
            try
            {
                int[] newIndex = new int[index.Length + 1];
                index.CopyTo(newIndex, 0);

                // Only one outer bracket pair is removed. What remains is the list of top-level
                // components.
                if (newValue.StartsWith("["))
                {
                    newValue = newValue.Remove(0, 1);
                    
                }
                if (newValue.EndsWith("]"))
                {
                    newValue = newValue.Remove(newValue.Length - 1, 1);
                }
                string[] values = new string[0];
                // Values that contain nested aggregates or strings need a bracket- and quote-aware
                // split. Other flat values can simply be split on commas.
                if (newValue.IndexOf("[") > -1 || newValue.IndexOf("\"") > -1)
                {
                    values = SplitValueString(newValue);
                }
                else
                {
                    values = newValue.Split(',');
                }

                // The values are written to components numbered from 1, in order. If there are
                // more values than components, the extra writes target indexes that do not exist.
                for (int i = 1; i <= values.Length; i++)
                {
                    newIndex[index.Length] = i;
                    _rdBrowser.WriteCurrentValue(_rapidDataInfo, values[i - 1], newIndex);
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "WriteValueByArrayItemComponents", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "WriteValueByArrayItemComponents", ex);
            }
        }

        /// <summary>
        /// Splits a given string containing a RAPID array value.
        /// </summary>
        /// <param name="strValue">
        /// A string representation of a RAPID array.
        /// </param>
        /// <returns>
        /// Returns a list of the value string elements to build a RAPID Array.
        /// </returns>
        private string[] SplitValueString(string strValue)
        {
            string[] res = new string[0];

            try
            {
                ArrayList stList = new ArrayList();
                int pos = 0;

                string st = strValue;
                while (st != string.Empty)
                {
                    // For a nested aggregate, brackets are counted until the first '[' is closed.
                    // The whole group is kept as one item, commas inside it included.
                    if (st[0] == '[')
                    {
                        int opened = 1;
                        int closed = 0;
                        pos = 0;
                        while (opened > closed && pos < st.Length)
                        {
                            pos++;
                            if (st[pos] == ']')
                            {
                                closed++;
                            }
                            else if (st[pos] == '[')
                            {
                                opened++;
                            }
                        }
                        pos++;
                        stList.Add(st.Substring(0, pos));
                        // This skips the comma after the group. At the end of the string nothing
                        // is left to skip, and the remaining text is removed.
                        if (st.Length > pos + 1)
                        {
                            pos++;
                        }
                        st = st.Remove(0, pos);
                        continue;
                    }
                    else
                    {
                        // A plain item ends at the next comma, a string at the next comma after
                        // its closing quote. "1,[2,3],\"a,b\"" gives "1", "[2,3]", "\"a,b\"".
                        pos = st.IndexOf(",", st[0] == '"' ? Math.Max(st.IndexOf("\"", 1), 0) : 0);
                        if (pos > -1)
                        {
                            stList.Add(st.Substring(0, pos));
                            st = st.Remove(0, pos+1);
                        }
                        else
                        {
                            stList.Add(st);
                            st = string.Empty;
                            continue;
                        }
                    }
                }

                res = (string[])stList.ToArray(typeof(string));
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "SplitValueString", ex);
            }
            return res;
        }
        #endregion //methods
	}
}
