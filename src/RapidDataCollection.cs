using DRAVEVIO.Robotics.Diagnostics;
using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// This class implements a collection object that holds RapiData objects. This class is not supposed to be instantiated. RAPID function calls will create objects of this class when appropriate.
	/// </summary>
	public class RapidDataCollection : ArrayList
    {
        #region Construction

        /// <summary>
        /// This constructor is used by RAPID instructions to create objects for system use.
        /// </summary>
        public RapidDataCollection()
        {
            // Every collection is registered with the tracker when it is created.
            ObjectTracker.Add(this);
        }

        #endregion

        #region Client Methods

        #region Indexers
        /// <summary>
        /// An indexer returning a RapidData object.
        /// </summary>
        /// <param name="index">An int specifying the index in the collection.</param>
        /// <returns>Returns the RapidData object on that index position.</returns>
        public RapidData this[int index]
        {
            get
            {
                try
                {
                    // The cast fails for elements that were stored through the untyped ArrayList
                    // members as something other than RapidData.
                    return (RapidData)base[index];
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "this[]", ex);
                    // The getter rethrows after reporting the error, so an invalid index or a
                    // non-RapidData element never returns null.
                    throw;
                }
            }
            set
            {
                try
                {
                    base[index] = value;
                }
                catch (Exception ex)
                {
                    // The setter does not rethrow here. A failed assignment is passed to
                    // ExceptionHelp, unlike a failed read.
                    ExceptionHelp.GenerateException(this, "this[]", ex);
                }
            }
        }
        #endregion

        #endregion

    }

}
