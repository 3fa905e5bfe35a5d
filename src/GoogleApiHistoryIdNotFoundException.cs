/*
 * Declares a serializable ApplicationException subtype whose constructors only forward to the base
 * class.
 */
using System;
using System.Runtime.Serialization;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    [Serializable]
    public class GoogleApiHistoryIdNotFoundException : ApplicationException
    {
        public GoogleApiHistoryIdNotFoundException() { }
        public GoogleApiHistoryIdNotFoundException(string message) : base(message) { }
        public GoogleApiHistoryIdNotFoundException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Serialization constructor needed for [Serializable] types, letting the exception be
        /// rebuilt from SerializationInfo.
        /// </summary>
        protected GoogleApiHistoryIdNotFoundException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
