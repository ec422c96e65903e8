/*
 * Declares the exceptions used to signal failed requests. The first two are internal to the
 * assembly and the other two are public.
 */
using System;

namespace Zalraria.Services.Request.Exceptions
{
    class InternalServerException : Exception
    {
        public InternalServerException() { }

        public InternalServerException(string message) : base(message) { }
    }

    class ResourceNotFoundException : Exception
    {
        public ResourceNotFoundException() { }

        public ResourceNotFoundException(string message) : base(message) { }
    }

    public class ServiceAuthenticationException : Exception
    {
        /// <summary>
        /// When built from content, this holds the same text as Message. It stays null with the
        /// parameterless constructor.
        /// </summary>
        public string Content { get; }

        public ServiceAuthenticationException() { }

        public ServiceAuthenticationException(string content) : base(content)
        {
            Content = content;
        }
    }

    /// <summary>
    /// Can only be constructed with content text.
    /// </summary>
    public class PaymentRequiredException : Exception
    {
        public PaymentRequiredException(string content) : base(content) { }
    }
}
