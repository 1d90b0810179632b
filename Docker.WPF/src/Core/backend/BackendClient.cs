/*
 * Sends one action to the backend service per call, over a fresh named-pipe connection, and
 * decodes the reply. Request and Request<T> go through Send, which serializes the action and
 * arguments, writes the length prefix and body, then reads the reply's length and body with
 * ReadFully. Request<T> turns a non-empty error into DockerException and converts the result token
 * to T. InstallVersionPack returns the error instead of throwing it. Calls share nothing but the
 * pipe name.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Docker.Core.backend
{
    /// <summary>
    /// One connection to the backend service per request. The request {"action": ..., "arguments": {...}}
    /// and the reply {"error": "...", "result": ...} are each a 4-byte little-endian length followed
    /// by that many bytes of UTF-8 JSON, as on the GUI API pipe.
    /// </summary>
    public class BackendClient : IBackendClient
    {
        public const string PipeName = "docker_d4w_backend";
        /// <summary>
        /// Milliseconds Connect waits for a free server instance before the DockerException below
        /// is thrown.
        /// </summary>
        private const int ConnectTimeout = 5000;

        private readonly string _pipeName;

        /// <summary>
        /// Either field may be absent: a null or empty Error counts as no error, and a null Result
        /// means no value.
        /// </summary>
        private class Reply
        {
            [JsonProperty("error")]
            public string Error { get; set; }

            [JsonProperty("result")]
            public JToken Result { get; set; }
        }

        public BackendClient() : this(PipeName)
        {
        }

        /// <summary>
        /// Lets code in this assembly talk to a pipe other than the default one.
        /// </summary>
        internal BackendClient(string pipeName)
        {
            _pipeName = pipeName;
        }

        public void EnableVersionPack(string version)
        {
            Request("EnableVersionPack", new { version });
        }

        /// <summary>
        /// The backend's error comes back in Error instead of being thrown.
        /// </summary>
        public InstallVersionPackResult InstallVersionPack(string archivePath)
        {
            // Calls Send directly so the backend's error text is returned rather than thrown;
            // Error stays null when the reply carries none.
            return new InstallVersionPackResult { Error = Send("InstallVersionPack", new { archivePath }).Error };
        }

        public void Request(string action, object arguments = null)
        {
            // The result is discarded; converting it to object accepts any reply value.
            Request<object>(action, arguments);
        }

        public T Request<T>(string action, object arguments = null)
        {
            var reply = Send(action, arguments);
            if (!string.IsNullOrEmpty(reply.Error))
            {
                throw new DockerException(reply.Error);
            }
            // A missing result gives default(T): 0 for long, false for bool, null for reference
            // types. Otherwise ToObject converts the token, so {"result":12884901888} becomes a
            // long.
            return reply.Result == null ? default(T) : reply.Result.ToObject<T>();
        }

        private Reply Send(string action, object arguments)
        {
            // Serializes as {"action":"ResizeVhd","arguments":{"physicalPath":...,"newSize":...}};
            // null arguments are written as "arguments":null.
            var request = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { action, arguments }));
            using (var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut))
            {
                try
                {
                    // Only a timeout is turned into DockerException; any other connect error
                    // propagates unchanged.
                    pipe.Connect(ConnectTimeout);
                }
                catch (TimeoutException e)
                {
                    throw new DockerException($"The backend does not answer on pipe {_pipeName}", e);
                }
                // BitConverter uses the machine's byte order, which is little-endian on x86 and
                // x64 Windows, as the protocol requires; a 300-byte body is prefixed 2C 01 00 00.
                pipe.Write(BitConverter.GetBytes(request.Length), 0, 4);
                pipe.Write(request, 0, request.Length);
                // Stream.Read may return fewer bytes than asked for, so both the length and the
                // body go through ReadFully.
                var size = BitConverter.ToInt32(ReadFully(pipe, 4), 0);
                return JsonConvert.DeserializeObject<Reply>(Encoding.UTF8.GetString(ReadFully(pipe, size)));
            }
        }

        /// <summary>
        /// Loops until count bytes have arrived. A read returning 0 marks the end of the stream and
        /// is reported as the backend hanging up. A count of 0 returns an empty array at once.
        /// </summary>
        private static byte[] ReadFully(Stream stream, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var chunk = stream.Read(buffer, read, count - read);
                if (chunk == 0)
                {
                    throw new DockerException("The backend closed the connection without an answer");
                }
                read += chunk;
            }
            return buffer;
        }
    }
}
