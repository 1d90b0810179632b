/*
 * Serves a per-user named pipe, docker_d4w_systray, where clients send length-prefixed UTF-8 JSON
 * commands and get a length-prefixed JSON status back. Start keeps five listener loops waiting for
 * clients and passes each connection to HandleStream on its own task. HandleStream reads frames
 * through ReadMessageAsync, sends action 1 to HandleShareDrive and answers every other action with
 * -1. HandleShareDrive either resolves at once or asks the user through a toast, and the task it
 * returns completes only once DoSharing or a toast event sets its result.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Docker.Core;
using Docker.Core.Pipe;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json;
using ToastContent = Microsoft.Toolkit.Uwp.Notifications.ToastContent;

namespace Docker.WPF
{
   public class SystrayRemote : ISystrayRemote
   {
      private const int ActionShareDrive = 1;

      /// <summary>
      /// Request body, for example {"action":1,"arguments":["D:"]}.
      /// </summary>
      private class SystrayRemoteCommand
      {
         [JsonProperty("action")]
         public int Action { get; set; }
         
         [JsonProperty("arguments")]
         public string[] Arguments { get; set; }
      }

      /// <summary>
      /// Reply body; a success serializes as {"status_code":0}, which is 17 bytes in UTF-8.
      /// </summary>
      private class SystrayRemoteResponse
      {
         [JsonProperty("status_code")]
         public int StatusCode { get; set; }
      }

      /// <summary>
      /// Negative codes are sent for an unknown action, a thrown exception or malformed arguments;
      /// HandleShareDrive also returns the plain numbers 1 to 4.
      /// </summary>
      private const int StatusNotSupported = -1;
      private const int StatusUnexpectedError = -2;
      private const int StatusInvalidArgs = -3;
      
      private const int StatusSucceeded = 0;

      /// <summary>
      /// Number of pipe instances kept waiting at once; a listener opens a new instance as soon as
      /// it hands its client off, so clients already being served do not count.
      /// </summary>
      private const int ConcurrentListeners = 5;

      private readonly IShareHelper _shareHelper;

      private readonly ISharedDrives _sharedDrives;

      private readonly CommandLineOptions _commandLineOptions;

      private readonly ILogger _log = new Logger(typeof(SystrayRemote));

      public SystrayRemote(IShareHelper shareHelper, ISharedDrives sharedDrives, CommandLineOptions commandLineOptions)
      {
         _shareHelper = shareHelper;
         _sharedDrives = sharedDrives;
         _commandLineOptions = commandLineOptions;
      }

      /// <summary>
      /// Follows the InnerException chain recursively, adding one "inner exception:" section per
      /// level so every cause is logged.
      /// </summary>
      private string ExceptionDump(Exception ex)
      {
         StringBuilder sb = new StringBuilder();
         ExceptionDump(ex, sb);
         return sb.ToString();
      }

      private void ExceptionDump(Exception ex, StringBuilder sb)
      {
         sb.AppendLine($"exception type: {ex.GetType()} message: {ex.Message} stacktrace\n:{ex.StackTrace}");
         if (ex.InnerException != null)
         {
            sb.Append("inner exception: ");
            ExceptionDump(ex.InnerException, sb);
         }
      }

      /// <summary>
      /// Each loop creates a fresh server instance per client, because HandleStream owns and
      /// disposes a connected one. A cancelled wait is swallowed so the loop test ends the loop;
      /// other errors are logged and the loop retries. The returned task completes when all five
      /// loops have exited.
      /// </summary>
      public Task Start(System.Threading.CancellationToken cancelToken)
      {
         Task[] tasks = new Task[ConcurrentListeners];
         for (int i = 0; i < ConcurrentListeners; i++)
         {
            tasks[i] = Task.Run(async () =>
            {
               while (!cancelToken.IsCancellationRequested)
               {
                  try
                  {
                     var serverStream = PipeHelper.NewCurrentUserServerStream("docker_d4w_systray", PipeTransmissionMode.Byte, 65536);

                     await PipeHelper.WaitForClientAsync(serverStream, cancelToken);

                     // Not awaited, so this listener goes back to waiting while the client is
                     // served; HandleStream logs its own errors.
                     var _ = Task.Run(() => { HandleStream(serverStream); });
                  }
                  catch (OperationCanceledException)
                  {
                  }
                  catch (Exception ex)
                  {
                     _log.Warning($"Error while listening on named pipe: {ExceptionDump(ex)}");
                  }
               }
               _log.Info("Systray listener shutdown (cancelled)");
            }, cancelToken);
         }

         return Task.WhenAll(tasks);
      }

      private async void HandleStream(NamedPipeServerStream stream)
      {
         var serializer = new JsonSerializer();
         using (stream)
         {
            try
            {
               while (true)
               {
                  var message = await ReadMessageAsync(stream);
                  // Null (short header, negative length, stream ended mid-body) or an empty body
                  // ends the conversation and closes the pipe.
                  if (message == null || message.Length == 0)
                  {
                     return;
                  }

                  using (JsonTextReader sr =
                     new JsonTextReader(
                        new StreamReader(message, Encoding.UTF8)))
                  {
                     // Deserialization sits outside the inner try, so malformed JSON goes to the
                     // outer catch and closes the connection without a reply; a JSON null body
                     // gives a null command whose Action access throws inside the inner try and is
                     // answered with -2.
                     SystrayRemoteCommand command = serializer.Deserialize<SystrayRemoteCommand>(sr);
                     SystrayRemoteResponse response;
                     try
                     {
                        switch (command.Action)
                        {
                           case ActionShareDrive:
                              // For a toast prompt this await lasts until the user answers or the
                              // toast is dismissed or fails, and the client waits for its reply
                              // until then.
                              response = new SystrayRemoteResponse {StatusCode = await HandleShareDrive(command.Arguments)};
                              break;
                           default:
                              response = new SystrayRemoteResponse {StatusCode = StatusNotSupported};
                              break;
                        }
                     }
                     catch (Exception ex)
                     {
                        _log.Warning($"Error while handling named pipe stream: {ExceptionDump(ex)}");
                        response = new SystrayRemoteResponse {StatusCode = StatusUnexpectedError};
                     }

                     using (StringWriter writer = new StringWriter())
                     {
                        serializer.Serialize(writer, response);
                        string jsonString = writer.GetStringBuilder().ToString();
                        byte[] payloadBytes = Encoding.UTF8.GetBytes(jsonString);
                        // Frames the reply like a request: a 4-byte length in the machine's byte
                        // order, then the payload, for example 17 followed by {"status_code":0}.
                        byte[] sizeBytes = BitConverter.GetBytes(payloadBytes.Length);
                        await stream.WriteAsync(sizeBytes, 0, sizeBytes.Length);
                        await stream.WriteAsync(payloadBytes, 0, payloadBytes.Length);
                     }
                  }
               }
            }
            catch (Exception ex)
            {
               _log.Warning($"Error while handling named pipe stream: {ExceptionDump(ex)}");
            }
         }
      }

      /// <summary>
      /// Resolves to -3 unless there is exactly one argument, to 1 if the drive is not ready, to 0
      /// if it is already shared, otherwise to the mount outcome, or to 2 when the prompt is
      /// declined, dismissed or fails.
      /// </summary>
      private Task<int> HandleShareDrive(string[] arguments)
      {
         if (arguments == null || arguments.Length != 1)
            return Task.FromResult(StatusInvalidArgs);

         // An invalid drive name throws here synchronously, and HandleStream answers that with -2.
         var info = new DriveInfo(arguments[0]);
         if (!info.IsReady)
            return Task.FromResult(ActionShareDrive);

         // info.Name is a root such as "D:\", so the lookup key is the bare letter "D".
         string driveLetter = info.Name.Substring(0, 1);
         if (_sharedDrives.List().TryGetValue(driveLetter, out bool isShared) && isShared)
            return Task.FromResult(StatusSucceeded);

         var tcs = new TaskCompletionSource<int>();

         // Unattended mode mounts without prompting, so the returned task has already completed.
         if (_commandLineOptions.Unattended)
         {
            DoSharing(3, 4, driveLetter, tcs);
            return tcs.Task;
         }

         ToastContent toastContent = new ToastContent()
         {
            Actions = new ToastActionsCustom()
            {
               Buttons =
               {
                  new ToastButton("Share it", "ok"),
                  new ToastButton("Cancel", "cancel")
               }
            },
            Visual = new ToastVisual()
            {
               Language = "en-US",
               BindingGeneric = new ToastBindingGeneric()
               {
                  Children =
                  {
                     new AdaptiveText()
                     {
                        Text = "Docker for Windows - Share drive"
                     },
                     new AdaptiveText()
                     {
                        Text = $"Docker wants to access drive {info.Name}."
                     },
                     new AdaptiveText()
                     {
                        Text = "Do you want to share it ?"
                     },
                     new AdaptiveImage()
                     {
                        HintAlign = AdaptiveImageAlign.Left,
                        Source = Paths.InResourcesDir("tile-icon.png"),
                        HintRemoveMargin = false,
                        HintCrop = AdaptiveImageCrop.None,
                        AlternateText = "Docker for Windows"
                     }
                  }
               }
            },
            Duration = ToastDuration.Long
         };

         ToastNotifier toastNotifier =
                 ToastNotificationManager.CreateToastNotifier("Docker.DockerForWindows.Settings");

         XmlDocument doc = new XmlDocument();
         var content = toastContent.GetContent();
         // Adds placement="AppLogoOverride" to the generated image element by editing the XML text
         // before it is parsed, so the icon takes the logo position.
         content = content.Replace("<image ", "<image placement=\"AppLogoOverride\" ");
         doc.LoadXml(content);

         var toast = new ToastNotification(doc);
         // TrySetResult lets whichever of Activated, Dismissed or Failed fires first decide the
         // result, and later events change nothing. Only activation with the "ok" button arguments
         // mounts; "cancel" or any other activation gives 2.
         toast.Activated += (s, a) =>
         {
            if (a is Windows.UI.Notifications.ToastActivatedEventArgs activatedEventArgs &&
                activatedEventArgs.Arguments == "ok")
            {
               DoSharing(3, 4, driveLetter, tcs);
            }
            else
            {
               tcs.TrySetResult(2);
            }
         };
         toast.Dismissed += (s, a) => { tcs.TrySetResult(2); };
         toast.Failed += (s, a) => { tcs.TrySetResult(2); };
         toastNotifier.Show(toast);
         return tcs.Task;
      }

      /// <summary>
      /// Maps the mount result: Success to 0, MissingFirewall to statusFirewalled, anything else to
      /// statusShareFailed. Both callers pass 3 and 4.
      /// </summary>
      private void DoSharing(int statusFirewalled, int statusShareFailed, string driveLetter, TaskCompletionSource<int> tcs) {
         switch (_shareHelper.Mount(driveLetter))
         {
            case MountResult.Success:
               tcs.TrySetResult(StatusSucceeded);
               break;
            case MountResult.MissingFirewall:
               tcs.TrySetResult(statusFirewalled);
               break;
            default:
               tcs.TrySetResult(statusShareFailed);
               break;
         }
      }

      /// <summary>
      /// The header comes from a single ReadAsync, so fewer than 4 bytes gives null, and so does a
      /// negative length. Length 0 makes a 0-byte buffer, skips the loop and returns an empty
      /// stream. For 10000 the buffer holds 4096 bytes and the reads ask for 4096, 4096, then 1808,
      /// after which the MemoryStream is rewound for the JSON reader.
      /// </summary>
      private async Task<Stream> ReadMessageAsync(NamedPipeServerStream serverStream)
      {
         byte[] sizeBytes = new byte[4];

         int read = await serverStream.ReadAsync(sizeBytes, 0, sizeBytes.Length);

         if (read != sizeBytes.Length)
         {
            return null;
         }

         int size = BitConverter.ToInt32(sizeBytes, 0);
         if (size < 0)
         {
            return null;
         }

         var message = new MemoryStream();
         byte[] buffer = new byte[Math.Min(size, 4096)];
         int remaining = size;
         while (remaining > 0)
         {
            int chunk = await serverStream.ReadAsync(buffer, 0, Math.Min(buffer.Length, remaining));
            if (chunk <= 0)
            {
               return null;
            }

            message.Write(buffer, 0, chunk);
            remaining -= chunk;
         }

         message.Position = 0;
         return message;
      }
   }
}
