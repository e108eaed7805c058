/*
 * Supplies an HTTP request body holding the JSON text of one value, serialized when the request is
 * sent rather than in the constructor. Read hands out the bytes until it returns 0.
 */
using System.IO;
using System.Text;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;

namespace Dorvorio.IO.Serialization
{
    /// <summary>
    /// A JSON request body: the value serialized with Newtonsoft.Json when the request is
    /// sent, with Content-Type application/json.
    /// </summary>
    public class NewtonsoftJsonDataStream<T> : UploadStreamBase
    {
        private readonly T _value;
        private MemoryStream _json;

        public NewtonsoftJsonDataStream(T value)
        {
            _value = value;
        }

        public override void BeforeSendHeaders(HTTPRequest request)
        {
            request.SetHeader("Content-Type", "application/json; charset=utf-8");
            // The bytes are UTF-8 with no byte-order mark, and each call builds a fresh stream
            // whose body starts again from its first byte.
            _json = new MemoryStream(new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(_value)));
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Serializes lazily in case Read runs before BeforeSendHeaders.
            _json ??= new MemoryStream(new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(_value)));
            return _json.Read(buffer, offset, count);
        }
    }
}
