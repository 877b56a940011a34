using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Garmezo.Preutfylling.Tests
{
    /// <summary>A server from Debian's packages run for the tests on 127.0.0.1, stopped by its pid.</summary>
    public class LocalServer : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public LocalServer(string program, string arguments, int port)
        {
            _process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Event lines arrive on another thread, so every read and write of _output holds its
            // lock.
            _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            // Stderr is read as well, so the child never blocks on a full pipe, but only stdout
            // lines reach the buffer that WaitForOutput searches.
            _process.BeginErrorReadLine();
            // Each try opens and closes a connection; if the port never opens, Until gives up
            // without throwing and the constructor still returns.
            Until(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
        }

        /// <summary>Waits until the server has printed the text, and gives all it printed.</summary>
        public string WaitForOutput(string text)
        {
            Until(() => { lock (_output) return _output.ToString().Contains(text); });
            lock (_output) return _output.ToString();
        }

        public static void Run(string program, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new InvalidOperationException(program + " " + arguments + " exited with " + process.ExitCode);
        }

        private static void Until(Func<bool> done)
        {
            // At most 100 checks 100 ms apart, about ten seconds in all. Running out of tries
            // throws nothing, so a caller only notices later.
            for (var i = 0; i < 100 && !done(); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            // WaitForExit after Kill means the process has ended by the time Dispose returns.
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
