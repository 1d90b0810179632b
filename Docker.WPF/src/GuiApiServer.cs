/*
 * Serves JSON requests over a named pipe. Three listener loops each create a server stream, wait
 * for a client, hand the connected stream to a separate task and start listening again. A
 * connection task reads length-prefixed messages and deserializes each into a GuiBackendRequest.
 * It dispatches the request by command to a handler added through Register and, when the handler
 * returns a non-null object, writes it back framed the same way. A connection serves any number of
 * requests until end of stream or an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Docker.Core;
using Docker.Core.Pipe;
using Docker.WPF;
using Newtonsoft.Json;

namespace Docker.WPF
{
   
    public class GuiApiServer : IGuiApiServer
    {
        /// <summary>
        /// Number of server instances waiting for clients at the same time; each loop creates a new
        /// one as soon as its previous one connects.
        /// </summary>
        private const int ConcurrentListeners = 3;
        private readonly IDockerUsersGroup _usersGroup;
        private readonly ILogger _log = new Logger(typeof(GuiApiServer));
        /// <summary>
        /// mapping of commands to handlers
        /// </summary>
        private readonly Dictionary<string, IGuiApiServerRequestHandler> _handlers = new Dictionary<string, IGuiApiServerRequestHandler>();

        public GuiApiServer(IDockerUsersGroup usersGroup)
        {
            _usersGroup = usersGroup;
        }

        public void Register(string command, IGuiApiServerRequestHandler handler)
        {
            // The indexer replaces any earlier entry, so registering a command twice keeps the
            // last handler.
            _handlers[command] = handler;
        }

        public Task Start(CancellationToken cancelToken, string namedPipe)
        {
            var allListeners = new List<Task>();
            for (var i = 0; i < ConcurrentListeners; i++)
            {
                allListeners.Add(Task.Run(async () =>
                {
                    // A cancelled wait is swallowed below, and this check is what ends the loop.
                    while (!cancelToken.IsCancellationRequested)
                    {
                        try
                        {
                            // A fresh stream is needed for each client, because the connected one
                            // is handed to HandleStream, which disposes it.
                            var stream = PipeHelper.NewServerStream(namedPipe, _usersGroup.Sid);
                            await PipeHelper.WaitForClientAsync(stream, cancelToken);
                            Task.Run(()=>HandleStream(stream)); // Do not await to start again listening
                        }
                        catch (OperationCanceledException)
                        {
                            // Task or thread cancelled : nothing to do here
                        }
                        catch (Exception exc)
                        {
                            _log.Warning($"Error while listening on named pipe: {exc}");
                        }
                    }
                    _log.Info("Systray listener shutdown (cancelled)");
                }, cancelToken));
            }
            // The returned task finishes once every listener loop has exited; it is cancelled
            // instead if the token fired before a loop started.
            return Task.WhenAll(allListeners); // Wait for all tasks to complete
        }

        private async void HandleStream(NamedPipeServerStream stream)
        {
            var serializer = new JsonSerializer();
            using (stream)
            {
                try
                {
                    while(true)
                    {
                        var message = await ReadMessageAsync(stream);
                        // ReadMessageAsync returns null on a short read and an empty stream for a
                        // zero length, and both end this connection.
                        if (message == null || message.Length == 0)
                        {
                            // empty stream == EOF
                            return;
                        }

                        using (var jsonReader = new JsonTextReader(new StreamReader(message, Encoding.UTF8)))
                        {
                            var request = serializer.Deserialize<GuiBackendRequest>(jsonReader);

                            object responseObj = null;

                            // A null Command makes this lookup throw ArgumentNullException, which
                            // ends the connection through the outer catch.
                            if (_handlers.ContainsKey(request.Command))
                            {
                                responseObj = await _handlers[request.Command].ProcessBackendRequest(request);
                            }
                            else
                            {
                                _log.Error($"No handler for command {request.Command}");
                            }

                            // A null result, from an unknown command or a handler with nothing to
                            // return, sends no reply, and the loop waits for the next request.
                            if(responseObj != null)
                            {

                                try
                                {
                                    using (var writer = new StringWriter())
                                    {
                                        serializer.Serialize(writer, responseObj);
                                        var json = writer.GetStringBuilder().ToString();
                                        var payloadBytes = Encoding.UTF8.GetBytes(json);
                                        // BitConverter uses the machine's byte order, and the
                                        // reader below decodes the prefix the same way; on
                                        // little-endian hardware a 300-byte payload is preceded by
                                        // 2C 01 00 00.
                                        var payloadLengthBytes = BitConverter.GetBytes(payloadBytes.Length);
                                        //Write payloadlength at head of bytestream, so receiver knows how much to expect
                                        await stream.WriteAsync(payloadLengthBytes, 0, payloadLengthBytes.Length);

                                        //Actually write the json-payload
                                        await stream.WriteAsync(payloadBytes, 0, payloadBytes.Length);
                                    }
                                }
                                catch
                                {
                                    // something wrong with the serialized responseObj or the
                                    // write: the error ends the connection (logged below), so
                                    // the client sees it closed rather than waiting for a reply
                                    throw;
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    _log.Warning($"Error while handling named pipe stream: {exc}");
                }
            }
        }

        private async Task<Stream> ReadMessageAsync(NamedPipeServerStream serverStream)
        {
            var sizeBytes = new byte[4];
            // A read returning fewer than four bytes is treated as end of stream, so the prefix
            // must arrive in a single read.
            if (4 != await serverStream.ReadAsync(sizeBytes, 0, 4))
            {
                // incomplete buffer == EOF
                return null;
            }

            var size = BitConverter.ToInt32(sizeBytes, 0);
            // A negative length throws; HandleStream logs the exception and the stream is
            // disposed.
            if (size < 0)
            {
                throw new InvalidDataException($"Invalid message size {size}");
            }

            var message = new MemoryStream();
            // The buffer is capped at 4096 bytes. Size 10000 is read in pieces of at most 4096,
            // 4096 and 1808, while size 0 allocates an empty buffer and skips the loop.
            var buffer = new byte[Math.Min(size, 4096)];
            var remaining = size;
            while (remaining > 0)
            {
                var read = await serverStream.ReadAsync(buffer, 0, Math.Min(buffer.Length, remaining));
                if (read == 0)
                {
                    // incomplete message == EOF
                    return null;
                }
                message.Write(buffer, 0, read);
                remaining -= read;
            }
            // Rewinding lets the JSON reader start at the first byte.
            message.Position = 0;
            return message;
        }
    }
}
