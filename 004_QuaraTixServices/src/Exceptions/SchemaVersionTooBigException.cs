using System;
using System.Runtime.Serialization;

namespace QuaraTix.Services.Exceptions
{
    /// <summary>
    /// Represents an error when a QuaraTix version is too big for the given version schema.
    /// </summary>
    [Serializable]
    public class SchemaVersionTooBigException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="SchemaVersionTooBigException"/> class.</summary>
        public SchemaVersionTooBigException()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="SchemaVersionTooBigException"/> class with the message provided.</summary>
        public SchemaVersionTooBigException(string message) : base(message)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="SchemaVersionTooBigException"/> class with the message and inner exception provided.</summary>
        public SchemaVersionTooBigException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="SchemaVersionTooBigException"/> class with the serialization info and streaming context provided.</summary>
        protected SchemaVersionTooBigException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
