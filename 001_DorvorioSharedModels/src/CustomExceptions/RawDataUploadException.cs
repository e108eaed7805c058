/*
 * Exception for failures while uploading raw data. It offers the standard constructors: none, a
 * message, or a message with an inner exception.
 */
namespace Dorvorio.Shared.Models.CustomExceptions;

using System;

public class RawDataUploadException : Exception
{
    public RawDataUploadException() { }
    public RawDataUploadException(string message) : base(message) { }
    public RawDataUploadException(string message, Exception innerException) : base(message, innerException) { }
}
