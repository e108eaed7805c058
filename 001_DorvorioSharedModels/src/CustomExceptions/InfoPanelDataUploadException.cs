/*
 * Exception for failures while uploading info panel data. It offers the three standard
 * constructors: none, a message, or a message with an inner exception.
 */
namespace Dorvorio.Shared.Models.CustomExceptions;

using System;

public class InfoPanelDataUploadException : Exception
{
    
    public InfoPanelDataUploadException() { }
    public InfoPanelDataUploadException(string message) : base(message) { }
    public InfoPanelDataUploadException(string message, Exception innerException) : base(message, innerException) { }
}
