/*
 * Gives the server contract its fault type: an ApplicationErrorException built from a message, an
 * optional inner exception and one fixed code.
 */
namespace AS.Tools.Database.Share.Communication {
    using System;
    using System.Runtime.Serialization;
    using CtrlLibrary.Be.Shared;

    [Serializable]
    public class SerialisableException : ApplicationErrorException, ISerializable {

        public SerialisableException(string message) : base(message, null, 0x10000000u) {
        }

        public SerialisableException(string message, Exception innerException) : base(message, innerException, 0x10000000u) {
        }

        /// <summary>
        /// This is the ISerializable deserialization constructor, and it passes the data to the
        /// base.
        /// </summary>
        public SerialisableException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt){
        }
    }
}
