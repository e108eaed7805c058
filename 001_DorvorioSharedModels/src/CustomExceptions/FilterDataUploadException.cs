/*
 * Exception for failures while uploading filter data. It offers the three standard constructors:
 * none, a message, or a message with an inner exception.
 */
namespace Dorvorio.Shared.Models.CustomExceptions;

using System;

public class FilterDataUploadException : Exception
{
    public FilterDataUploadException() { }
    public FilterDataUploadException(string message) : base(message) { }
    public FilterDataUploadException(string message, Exception innerException) : base(message, innerException) { }
}
