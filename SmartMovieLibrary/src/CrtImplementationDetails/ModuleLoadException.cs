using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Security;
namespace CrtImplementationDetails
{
	/// <summary>
	/// Represents errors generated while loading an (unmanaged or mixed) module.
	/// </summary>
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		public const string Nested = "A nested exception occurred after the primary "
			+"exception that caused the C++ module to fail to load.\n";

		/// <summary>Initializes a new instance of the <see cref="ModuleLoadException" />
		/// class with serialized data.</summary>
		/// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized
		/// object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext" /> that contains contextual
		/// information about the source or destination.</param>
		protected ModuleLoadException(SerializationInfo info,
			StreamingContext context)
			: base(info, context)
		{
		}


		/// <summary>Initializes a new instance of the <see cref="ModuleLoadException" /> class
		/// with a specified error message and a reference to the inner exception that is the
		/// cause of this exception.</summary>
		/// <param name="message">The error message that explains the reason for the exception.
		/// </param>
		/// <param name="innerException">The exception that is the cause of the current exception.
		/// </param>
		public ModuleLoadException(String message, Exception innerException)
			: base(message, innerException)
		{
		}
		
		public ModuleLoadException(String message)
			: base(message)
		{
		}
	}

	/// <summary>Represents errors generated while loading an (unmanaged or mixed) module
	/// where contains nested exception information cached from an exception in a native
	/// ModuleLoadExceptionHandler.</summary>
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>A format string containing formatting information for the
		/// <see cref="ToString" /> method.</summary>
		private const String formatString =
"\n"+
"{0}: {1}\n" +
"--- Start of primary exception ---\n" +
"{2}\n" +
"--- End of primary exception ---\n" +
"\n" +
"--- Start of nested exception ---\n" +
"{3}\n" +
"--- End of nested exception ---\n";

		private Exception nestedException;

		/// <summary>Initializes a new instance of the <see cref="ModuleLoadExceptionHandlerException" />
		/// class with serialized data.</summary>
		/// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized
		/// object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext" /> that contains contextual
		/// information about the source or destination.</param>
		protected ModuleLoadExceptionHandlerException(SerializationInfo info,
			StreamingContext context)
			: base(info, context)
		{
			this.nestedException = (Exception)info.GetValue("NestedException",
				typeof(Exception));
		}

		/// <summary>Initializes a new instance of the <see cref="ModuleLoadExceptionHandlerException" />
		/// class with a specified error message and a reference to the inner exception that is the
		/// cause of this exception and a reference to the nested exception that is the
		/// cause of the inner exception thrown by the native Exception Handler's stack unwinding.</summary>
		/// <param name="message">The error message that explains the reason for the exception.
		/// </param>
		/// <param name="innerException">The exception that is the cause of the current exception.
		/// </param>
		/// <param name="nestedException">The exception that is the cause of the innerException.
		/// </param>
		public ModuleLoadExceptionHandlerException(String message, Exception innerException,
			Exception nestedException)
			: base(message, innerException)
		{
			this.nestedException = nestedException;
		}

		public Exception NestedException
		{
			get
			{
				return this.nestedException;
			}
			set
			{
				this.nestedException = value;
			}
		}

		public override String ToString()
		{
			String innerStack = InnerException!=null ? InnerException.ToString() : String.Empty;
			String nestedStack = NestedException!=null ? NestedException.ToString() : String.Empty;

			return String.Format(formatString,
					GetType(),
					Message != null ? Message : String.Empty,
					innerStack != null ? innerStack : String.Empty,
					nestedStack != null ? nestedStack : String.Empty);
		}

		/// <summary>Sets the <see cref="SerializationInfo" />
		/// with information about the exception.</summary>
		/// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized
		/// object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext" /> that contains contextual
		/// information about the source or destination.</param>
		#if !NET_1_1
		[SecurityCritical]
		#endif
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NestedException", this.NestedException, typeof(Exception));
		}

	}
}
