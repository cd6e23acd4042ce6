// Stand-in for CtrlLibrary (the maker's library, not served): only the members that this product calls.
using System;
using System.Runtime.Serialization;

namespace CtrlLibrary.Be.Shared
{
    /// <summary>
    /// An application error carrying an error code (kept in <see cref="Exception.HResult"/>).
    /// </summary>
    [Serializable]
    public class ApplicationErrorException : Exception
    {
        public ApplicationErrorException(string message, Exception innerException, uint errorCode)
            : base(message, innerException)
        {
            HResult = unchecked((int)errorCode);
        }

        protected ApplicationErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
