/*
 * Checks the console program end to end by launching its built dll with dotnet as a child process,
 * reading its redirected standard output. Short commands run to completion and must exit with code
 * 0. The serving tests first wait for the ready marker, then use the named pipe and both WebSocket
 * endpoints, send SIGINT, or read the log file, and end the child themselves. Each test starts its
 * own process, so the tests share only the fixed pipe name, ports and log path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace apicpipeConsole.Tests
{
    // The servers use fixed ports and one pipe name: xunit runs the tests of one class one after another.
    public class ProgramTests
    {
        private static Process start(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "apicpipeConsole.dll " + arguments)
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true
            };
            // The working directory is the test output folder, so the relative dll name resolves
            // there.
            return Process.Start(info);
        }

        private static Process startReady(string arguments)
        {
            Process program = start(arguments);
            string line;
            // Reads and drops lines until one contains the marker, with its two spaces, or output
            // ends; a null line means the process closed its output before it was ready.
            while ((line = program.StandardOutput.ReadLine()) != null && !line.Contains("Ready  to go"))
            {
            }
            Assert.NotNull(line);
            return program;
        }

        private static string run(string arguments)
        {
            using (Process program = start(arguments))
            {
                // Reading all output before WaitForExit keeps a full output pipe from blocking the
                // child while the test waits on it.
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                Assert.Equal(0, program.ExitCode);
                return output;
            }
        }

        private static async Task<string> echo(string uri, string message)
        {
            using (ClientWebSocket client = new ClientWebSocket())
            {
                // Accepting every certificate lets the wss connection succeed with a certificate
                // no trusted authority signed.
                client.Options.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                await client.ConnectAsync(new Uri(uri), CancellationToken.None);
                await client.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
                byte[] buffer = new byte[1024];
                WebSocketReceiveResult received = await client.ReceiveAsync(buffer, CancellationToken.None);
                // One receive is enough for the short messages sent here; only received.Count
                // bytes are decoded.
                return Encoding.UTF8.GetString(buffer, 0, received.Count);
            }
        }

        [Fact]
        public void VersionPrintsTheLibraryVersionWhateverTheCasing()
        {
            // The upper-case switch checks that the argument is matched without regard to case;
            // Trim drops the trailing newline.
            Assert.Equal("1.0.0.0", run("--VERSION").Trim());
        }

        [Fact]
        public void VersionFullPrintsEveryReferencedAssembly()
        {
            string output = run("--version-full");
            Assert.StartsWith("The executing assembly is apicpipeConsole, ", output);
            Assert.Contains("Name=LibServiceApicrypt, Version=1.0.0.0", output);
        }

        [Fact]
        public async Task StartServesThePipeAndBothWebSockets()
        {
            using (Process program = startReady(""))
            {
                try
                {
                    using (NamedPipeClientStream first = new NamedPipeClientStream(".", "apicPipe"))
                    using (NamedPipeClientStream second = new NamedPipeClientStream(".", "apicPipe"))
                    {
                        first.Connect(5000);
                        // The first client stays connected while the second is echoed, so the
                        // program must accept more than one pipe client at a time.
                        second.Connect(5000);
                        // Without AutoFlush the line would stay in the writer's buffer and
                        // ReadLine would wait for ever.
                        StreamWriter writer = new StreamWriter(second) { AutoFlush = true };
                        writer.WriteLine("through the pipe");
                        Assert.Equal("through the pipe", new StreamReader(second).ReadLine());
                    }
                    Assert.Equal("plain", await echo("ws://127.0.0.1:1998", "plain"));
                    Assert.Equal("secure", await echo("wss://127.0.0.1:1999", "secure"));
                }
                finally
                {
                    // Killing in finally frees the pipe and ports for the next test even when an
                    // assertion fails.
                    program.Kill();
                }
            }
        }

        [Fact]
        public void CtrlCStopsAndEndsTheProcess()
        {
            using (Process program = startReady(""))
            {
                // Sends SIGINT, as Ctrl+C does, through the kill command, so this test needs a
                // host where that command exists.
                Process.Start("kill", "-INT " + program.Id).WaitForExit();
                // WaitForExit(10000) gives false after ten seconds without exit, failing the test.
                Assert.True(program.WaitForExit(10000));
                string output = program.StandardOutput.ReadToEnd();
                Assert.Contains("Kill received", output);
                Assert.Contains("End of Work", output);
            }
        }

        [Fact]
        public void LogWritesTheStartOfEachServerUnderVarLog()
        {
            string file = "/var/log/LibServiceApicrypt.log";
            // Deleting first means the log holds only this run's lines; this test needs write
            // access to /var/log.
            File.Delete(file);
            try
            {
                using (Process program = startReady("--log"))
                {
                    // The process is killed as soon as it is ready, so the start lines must
                    // already be in the log at that point.
                    program.Kill();
                    program.WaitForExit();
                }
                string log = File.ReadAllText(file);
                Assert.Contains("pipe apicPipe started", log);
                Assert.Contains("web server ws://127.0.0.1:1998 started", log);
                Assert.Contains("web server wss://127.0.0.1:1999 started", log);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
