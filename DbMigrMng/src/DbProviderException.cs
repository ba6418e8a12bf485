/*
 * Declares the serializable exceptions raised by database providers, all rooted at
 * DbProviderException. DbProviderDatabaseNotFoundException derives from
 * DbProviderConnectException, so a handler for connection failures also catches it.
 * DbProviderDatabaseAdditionalInfoRequiredException derives directly from the base. Each type
 * offers a message constructor, a message-and-inner constructor that keeps the cause, and a
 * protected constructor that runtime serialization uses to rebuild the exception.
 */
using System;
using System.Runtime.Serialization;

namespace DbMigrMng
{
    [Serializable]
    public class DbProviderException : Exception
    {
        public DbProviderException(String Message)
            : base(Message)
        {
            
        }

        public DbProviderException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DbProviderException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class DbProviderConnectException : DbProviderException
    {
        public DbProviderConnectException(String Message)
            : base(Message)
        {
            
        }

        public DbProviderConnectException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DbProviderConnectException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Because of this base class, code catching DbProviderConnectException must catch this type
    /// first if it needs to tell a missing database apart from a failed connection.
    /// </summary>
    [Serializable]
    public class DbProviderDatabaseNotFoundException : DbProviderConnectException
    {

        public DbProviderDatabaseNotFoundException(String Message)
            : base(Message)
        {
            
        }

        public DbProviderDatabaseNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
		
        protected DbProviderDatabaseNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class DbProviderDatabaseAdditionalInfoRequiredException : DbProviderException
    {
        public DbProviderDatabaseAdditionalInfoRequiredException(String Message)
            : base(Message)
        {
            
        }

        public DbProviderDatabaseAdditionalInfoRequiredException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DbProviderDatabaseAdditionalInfoRequiredException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
