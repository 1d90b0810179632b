/*
 * Exchanges JSON messages with a server over a named pipe, each message framed as a 4-byte length
 * followed by its UTF-8 body. Send serializes the request and writes its length through SendLength
 * and then the bytes. Receive reads the 4-byte length and then that many body bytes through Read,
 * and parses the body as a JObject. Request pairs one Send with one Receive, so replies are read
 * strictly in the order they arrive.
 */
using System;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Docker.Tests
{
    /// <summary>
    /// A client of the program's pipes: each request and reply is a 4-byte little-endian length,
    /// then UTF-8 JSON.
    /// </summary>
    internal class FramedPipeClient : IDisposable
    {
        private readonly NamedPipeClientStream _pipe;

        public FramedPipeClient(string pipeName)
        {
            _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            // Waits up to 10 seconds for the server to accept; if it does not, Connect throws and
            // the object is never built.
            _pipe.Connect(10000);
        }

        public void Send(object request)
        {
            var payload = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
            SendLength(payload.Length);
            _pipe.Write(payload, 0, payload.Length);
        }

        /// <summary>
        /// Public so that a test can send a bare length with no body after it, for example -1.
        /// </summary>
        public void SendLength(int length)
        {
            _pipe.Write(BitConverter.GetBytes(length), 0, 4);
        }

        /// <summary>
        /// The next reply, or null when the server ended the connection.
        /// </summary>
        public JObject Receive()
        {
            var size = Read(4);
            // The length comes from BitConverter in the same byte order SendLength writes it, so a
            // 12-byte reply is read as 4 bytes and then 12.
            return size == null ? null : JObject.Parse(Encoding.UTF8.GetString(Read(BitConverter.ToInt32(size, 0))));
        }

        public JObject Request(object request)
        {
            Send(request);
            return Receive();
        }

        /// <summary>
        /// Pipe reads may return fewer bytes than asked, so the loop keeps reading until count
        /// bytes are in. For example, a 4-byte header that arrives as 1 byte and then 3 bytes still
        /// fills the buffer.
        /// </summary>
        private byte[] Read(int count)
        {
            var buffer = new byte[count];
            for (var done = 0; done < count;)
            {
                var read = _pipe.Read(buffer, done, count - done);
                // Zero bytes means the other end closed the pipe; any partly filled buffer is
                // dropped.
                if (read == 0)
                {
                    return null;
                }
                done += read;
            }
            return buffer;
        }

        public virtual void Dispose()
        {
            _pipe.Dispose();
        }
    }
}
