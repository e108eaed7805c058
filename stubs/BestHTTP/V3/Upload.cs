// Stand-in for BestHTTP (the Unity HTTP client, v3 API), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Best.HTTP.Request.Upload
{
    /// <summary>
    /// A request body: a readable stream that may set the request's headers before sending.
    /// </summary>
    public abstract class UploadStreamBase : Stream
    {
        /// <summary>Sets the headers the body needs (such as Content-Type).</summary>
        public virtual void BeforeSendHeaders(HTTPRequest request)
        {
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}

namespace Best.HTTP.Request.Upload.Forms
{
    /// <summary>A form body whose content is built from fields when the request is sent.</summary>
    public abstract class FormStreamBase : Best.HTTP.Request.Upload.UploadStreamBase
    {
        private Stream _body;

        protected abstract HttpContent Build();

        public override void BeforeSendHeaders(HTTPRequest request)
        {
            var content = Build();
            request.SetHeader("Content-Type", content.Headers.ContentType?.ToString());
            _body = content.ReadAsStream();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return (_body ?? throw new InvalidOperationException("The form is read when its request is sent.")).Read(buffer, offset, count);
        }
    }

    /// <summary>A multipart/form-data body.</summary>
    public sealed class MultipartFormDataStream : FormStreamBase
    {
        private readonly List<Func<HttpContent>> _parts = new List<Func<HttpContent>>();
        private readonly List<(string Name, string FileName)> _names = new List<(string, string)>();

        /// <summary>Adds a text field.</summary>
        public MultipartFormDataStream AddField(string fieldName, string value)
        {
            _parts.Add(() => new StringContent(value ?? string.Empty, Encoding.UTF8));
            _names.Add((fieldName, null));
            return this;
        }

        /// <summary>Adds a file field.</summary>
        public MultipartFormDataStream AddStreamField(Stream stream, string fieldName, string fileName = null)
        {
            _parts.Add(() => new StreamContent(stream));
            _names.Add((fieldName, fileName ?? fieldName));
            return this;
        }

        protected override HttpContent Build()
        {
            var multipart = new MultipartFormDataContent();
            for (var i = 0; i < _parts.Count; i++)
            {
                if (_names[i].FileName == null)
                {
                    multipart.Add(_parts[i](), _names[i].Name);
                }
                else
                {
                    multipart.Add(_parts[i](), _names[i].Name, _names[i].FileName);
                }
            }

            return multipart;
        }
    }

    /// <summary>An application/x-www-form-urlencoded body.</summary>
    public sealed class UrlEncodedStream : FormStreamBase
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        /// <summary>Adds a field.</summary>
        public UrlEncodedStream AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value));
            return this;
        }

        protected override HttpContent Build()
        {
            return new FormUrlEncodedContent(_fields);
        }
    }
}
