using System;
using System.Collections;
using System.Text;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// This class provides the possibility to get substrings of a rapid string that has a predefined data structure like Rapid data records or arrays. 
	/// </summary>
	public abstract class RapidDataConverter
	{
		private RapidDataConverter()
		{
			Diagnostics.ObjectTracker.Add(this);
		}

		public static string FormatDataString(string src)
		{
			try
			{
				StringBuilder sb = new StringBuilder("<");
				sb.Append(src);
				sb.Append(">");

				string result = sb.ToString().Replace("[", string.Empty);
				result = result.Replace("]", string.Empty);

				return result;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("Dcl.Data/RapidDataConverter.cs", "FormatDataString", ex);
			}
			return String.Empty;
		}

      /// <summary>
      /// Splits one bracketed record text into its top-level component values, in order. The outer
      /// brackets are dropped, then the text is cut at commas that sit outside quotes and outside
      /// nested brackets. Each value carries its leading and trailing whitespace as Before and
      /// After when provideFormat is true. For example "[1, [2,3] ,\"a,b\"]" gives "1", "[2,3]" and
      /// "\"a,b\"", with Before " " on the second and After " " on the second. Any exception is
      /// passed to ExceptionHelp, and the items gathered so far are returned.
      /// </summary>
      public static FormatDataSupportCollection GetSubValues2(string srcData, bool provideFormat)
		{
			FormatDataSupportCollection result = new FormatDataSupportCollection();

			try
			{
				string curData = srcData.TrimStart();
				curData = curData.TrimEnd();
				//remove first and last brackets
				curData = curData.Substring(1, curData.Length-2);

				char[] brackets = {'[', ']'};

				while (curData.Length > 0)
				{
					string oldData = curData;
					curData = curData.TrimStart();

					string after = string.Empty;
					// If srcData begins with white spaces these will be assigned to format.
					string format = String.Empty;
					//Get the difference of the original data and the trimmed data
					if (provideFormat && (oldData.Length != curData.Length))
					{
						// Before is only the leading whitespace of the remaining text. It is found
						// by comparing the lengths before and after TrimStart.
						format = oldData.Substring(0, oldData.Length - curData.Length);
					}

					int commaIndex = curData.IndexOf(',');
					//check if cursor starts with quotation mark, which means it could be a string (with a comma inside!)
					{
						
						if(curData.StartsWith("\""))
						{
							int endQuote = curData.IndexOf("\"", 1);
							//if there is a comma before the ending quote it belongs to the string
							if(commaIndex != -1 && commaIndex < endQuote)
							{
								//find the first comma after the ending quote
								commaIndex = curData.IndexOf(',', endQuote);
							}
						}
					}
					string value;
					{
						if (commaIndex == -1)
						{
							value = curData;
						}
						else
						{
							// A nested record has its own commas, so the first comma can fall
							// inside it. The loop below instead counts bracket depth from the
							// opening '[' until it returns to zero.
							value = curData.Substring(0, commaIndex);
							//if the data is a structure
							if (value.StartsWith("["))
							{
								//find the matching ']'for the first '['.
								int count = 1;
								for (int l = 1; l < curData.Length; l++)
								{
									l = curData.IndexOfAny(brackets, l);
									switch (curData[l])
									{
										case '[':
											count++;
											break;
										case ']':
											count--;
											//the value should be:
											if (count == 0)
											{
												//find next ',' after the corresponding ']'
												commaIndex = curData.IndexOf(",", l);
												if (commaIndex == -1)
												{
													//may be the end of the string
													value = curData;
												}
												else
												{
													// otherwise, value should be:
													value = curData.Substring(0, commaIndex);
												}
                                                // Setting l to the length ends the for loop once the
                                                // matching ']' is found.
                                                l = curData.Length;
											}
											break;
									}
								}
							}
						}
					} 

					//since value may have format info at the beginning $at the end.
					string realCut = value; 
					// Trailing whitespace is kept apart in realCut so it can become After. The cut
					// below still uses the untrimmed length.
					value = realCut.TrimEnd();
					
					//Get the difference of the original data and the trimmed data
					if ((provideFormat) && (realCut.Length != value.Length))
					{
						after = realCut.Substring(value.Length);
					}
					
					FormatDataSupport formatData = new FormatDataSupport(value, format, after);
					result.Add(formatData);
					
					//remove value.
					if (curData == realCut)
					{
						break;
					}
					else
					{
						// The + 1 skips the separating comma. The loop breaks above when this
						// value was the last one, because there is no comma left to skip.
						curData = curData.Substring(realCut.Length + 1);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("Dcl.Data/RapidDataConverter.cs", "GetSubValues2", ex);
			}

			return result;
		}

		/// <summary>
		/// Utility function used, for instance, to create a new Rapid-data with structures and arrays.
		/// For instance: 
		/// foo = CreateValues(item0+".Value", item1, "ToArray(" + item2+")", "Ext" + item3 );
		/// gives: foo = "[item0.Value,item1,ToArray(item2),Extitem3]"
		/// </summary>
		/// <param name="items">One or many strings that may represent Rapid-Data-Types or structures, arrays or graphs of Rapid-Data.</param>
		public static string CreateValues(params string[] items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items", "RapidDataConverter.CreateValues");
			}
			
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("[");
				for (int i=0; i<items.Length; i++)
				{
					sb.Append(items[i]);
					sb.Append(",");
				}
				//remove last comma
				if (items.Length > 0)
					sb.Remove(sb.Length -1, 1);
				sb.Append("]");

				return sb.ToString();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("Dcl.Data/RapidDataConverter.cs", "CreateValues", ex);
			}
			return string.Empty;
		}

		/// <summary>
		/// Holds one component value together with the whitespace that surrounded it in the source
		/// text, so the original layout can be rebuilt.
		/// </summary>
		public struct FormatDataSupport
		{
			#region Member variables
			/// <summary>
			/// Text 
			/// </summary>
			private string _text;
			/// <summary>
			/// After text information   
			/// </summary>
			private string _after;
			/// <summary>
			/// Before Text information
			/// </summary>
			private string _before;
			#endregion Member variables

			#region Member functios
			/// <summary>
			/// _text of FormatDataSupport
			/// </summary>
			public string Text
			{
				get
				{
					return _text;
				}
				set
				{
					_text = value;
				}
			}
			/// <summary>
			/// _after of FormatDataSupport
			/// </summary>
			internal string After
			{
				get
				{
					return _after;
				}
				set
				{
					_after = value;
				}
			}
			/// <summary>
			/// _before of FormatDataSupport
			/// </summary>
			internal string Before
			{
				get
				{
					return _before;
				}
				set
				{
					_before = value;
				}
			}
			#endregion Member functios
          
			#region Constructors
            ///<summary>
            ///  Construct FormatData object with Text.
            ///</summary>
            ///<param name="text">Initial content text.</param>
			public FormatDataSupport(string text)
			{
				_text = text;
				_after = string.Empty;
				_before = string.Empty;
			}

			/// <summary>
			/// Construct FormatData object with Text, Before String, After String.
			/// </summary>
			/// <param name="text">Initial content text.</param>
			/// <param name="before">Initial content before text.</param>
			/// <param name="after">Initial content after text.</param>
			public FormatDataSupport(string text, string before, string after)
			{
				_text = text;
				_before = before;
				_after = after;
			}
			#endregion Constructors
			#region Member functions

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns>The text of this object.</returns>
            public override string ToString() 
            {
                return _text;
            }

            /// <summary>
            /// Returns a string that represents the current object. 
            /// </summary>
            /// <param name="format">The format of a Rapid-Data.</param>
            /// <returns>The string of this object.</returns>
            public string ToString(RapidDataDefinition.RapidDataFormat format)
            {
                if (format == RapidDataDefinition.RapidDataFormat.None) 
                {
                    // use ToString function to get the raw data string
                    return Text;
                }
                
                // construct string that handle all sort of formatting string
                StringBuilder buf = new StringBuilder(_before);
                buf.Append(_text);
                buf.Append(_after);
                return buf.ToString();
            }

			#endregion Member functions
		};

		/// <summary>
		/// An ArrayList of FormatDataSupport values with a typed indexer. A failed read is reported
		/// to ExceptionHelp and returns a default value with null fields.
		/// </summary>
		public class FormatDataSupportCollection : ArrayList
		{
            /// <summary>
            /// Constructs a new instance of the collection. 
            /// </summary>
            public FormatDataSupportCollection()
				: base()
			{
				Diagnostics.ObjectTracker.Add(this);
			}

			/// <summary>
			/// Gets or sets item at specified index.
			/// </summary>
			public new FormatDataSupport this[int index]
			{
				get
				{
					try
					{
						return (FormatDataSupport)base[index];
					}
					catch (Exception ex)
					{
						ExceptionHelp.GenerateException(this, "get_this", ex);
					}
					return new FormatDataSupport();
				}
				set
				{
					try
					{
						base[index] = value;
					}
					catch (Exception ex)
					{
						ExceptionHelp.GenerateException(this, "set_this", ex);
					}
				}
			}
		}
	}
}
