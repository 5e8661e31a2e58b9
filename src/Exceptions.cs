using System;

namespace DRAVEVIO.Robotics
{
	/// <summary>
	/// Base class of the library's errors. HResult carries the controller's error code when the
	/// controller gave one.
	/// </summary>
	public class GeneralException : Exception
	{
		/// <summary>
		/// Creates an error with a message.
		/// </summary>
		/// <param name="message">The text of the error.</param>
		public GeneralException(string message) : base(message)
		{
		}

		/// <summary>
		/// Creates an error with a message and the controller's error code.
		/// </summary>
		/// <param name="message">The text of the error.</param>
		/// <param name="hResult">The controller's error code.</param>
		public GeneralException(string message, int hResult) : base(message)
		{
			HResult = hResult;
		}

		/// <summary>
		/// Creates an error that wraps another one.
		/// </summary>
		/// <param name="message">The text of the error.</param>
		/// <param name="inner">The error that caused this one.</param>
		public GeneralException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// An error inside the library: a state that the code does not expect.
	/// </summary>
	public class InternalException : GeneralException
	{
		/// <summary>
		/// Why the error was raised.
		/// </summary>
		public enum ProblemReason
		{
			/// <summary>
			/// No particular reason.
			/// </summary>
			Unspecific
		}

		/// <summary>
		/// Creates an internal error.
		/// </summary>
		/// <param name="message">The text of the error.</param>
		/// <param name="method">The method that raised it.</param>
		/// <param name="file">The source file of the method.</param>
		/// <param name="line">The source line, if known.</param>
		/// <param name="reason">Why the error was raised.</param>
		public InternalException(string message, string method, string file, int? line, ProblemReason reason)
			: base(string.Format("{0} ({1} in {2}{3})", message, method, file, line.HasValue ? ":" + line.Value : string.Empty))
		{
			Reason = reason;
		}

		/// <summary>
		/// Gets why the error was raised.
		/// </summary>
		public ProblemReason Reason { get; }
	}

	/// <summary>
	/// A URL that does not point to what the caller needs.
	/// </summary>
	public class InvalidUrlException : GeneralException
	{
		/// <summary>
		/// Creates the error from a message.
		/// </summary>
		/// <param name="message">The text of the error.</param>
		/// <param name="method">The method that raised it.</param>
		/// <param name="file">The source file of the method.</param>
		/// <param name="line">The source line, if known.</param>
		public InvalidUrlException(string message, string method, string file, int? line)
			: base(string.Format("{0} ({1} in {2})", message, method, file))
		{
		}

		/// <summary>
		/// Creates the error from the exception that revealed the bad URL.
		/// </summary>
		/// <param name="inner">The error that revealed the bad URL.</param>
		/// <param name="method">The method that raised it.</param>
		/// <param name="file">The source file of the method.</param>
		/// <param name="line">The source line, if known.</param>
		public InvalidUrlException(Exception inner, string method, string file, int? line)
			: base(string.Format("Invalid URL ({0} in {1})", method, file), inner)
		{
		}
	}
}

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
	/// <summary>
	/// A RAPID value text that does not fit its data type.
	/// </summary>
	public class RapidDataFormatException : GeneralException
	{
		/// <summary>
		/// Creates the error.
		/// </summary>
		/// <param name="message">The text of the error.</param>
		/// <param name="method">The method that raised it.</param>
		/// <param name="typeName">The type that raised it.</param>
		/// <param name="line">The source line, if known.</param>
		public RapidDataFormatException(string message, string method, string typeName, int? line)
			: base(string.Format("{0} ({1} in {2})", message, method, typeName))
		{
		}
	}
}
