/*
 * Exception for failures while uploading drawing data. It offers the three standard constructors:
 * none, a message, or a message with an inner exception.
 */
namespace Dorvorio.Shared.Models.CustomExceptions;

using System;

public class DrawingDataUploadException : Exception
{
    public DrawingDataUploadException() { }
    public DrawingDataUploadException(string message) : base(message) { }
    public DrawingDataUploadException(string message, Exception innerException) : base(message, innerException) { }
}
