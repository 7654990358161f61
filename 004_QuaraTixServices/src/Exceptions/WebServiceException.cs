using System;
using System.Runtime.Serialization;

namespace QuaraTix.Services.Exceptions
{
    /// <summary>
    /// Represents en exception when an error is returned by web services, like Contentful, but not handled by them.
    /// </summary>
    [Serializable]
    public class WebServiceException : Exception
    {
        public WebServiceException()
        {
        }

        public WebServiceException(string message) : base(message)
        {
        }

        public WebServiceException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Lets this serializable type be rebuilt from SerializationInfo. It adds no fields, so
        /// only the base state is restored.
        /// </summary>
        protected WebServiceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
