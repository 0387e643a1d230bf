// Stand-in for the service library that src/Program.cs references: the real one can't be had here.
// Serves the named pipe PipeName; each text line a client sends comes back unchanged.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace LibServiceApicrypt
{
    public class ApicPipe
    {
        private CancellationTokenSource _stop;

        public string PipeName { get; set; }

        public void startSocket()
        {
            _stop = new CancellationTokenSource();
            _ = serve(newServer(), _stop.Token);
            globalVar.log("pipe " + PipeName + " started");
        }

        public void stopSocket()
        {
            _stop.Cancel();
            globalVar.log("pipe " + PipeName + " stopped");
        }

        private NamedPipeServerStream newServer()
        {
            return new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private async Task serve(NamedPipeServerStream server, CancellationToken stop)
        {
            try
            {
                while (true)
                {
                    await server.WaitForConnectionAsync(stop);
                    globalVar.log("pipe " + PipeName + " client connected");
                    _ = echo(server);
                    server = newServer();
                }
            }
            catch (OperationCanceledException)
            {
                server.Dispose();
            }
        }

        private static async Task echo(Stream client)
        {
            try
            {
                using (StreamReader reader = new StreamReader(client))
                using (StreamWriter writer = new StreamWriter(client) { AutoFlush = true })
                {
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                        await writer.WriteLineAsync(line);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
