/*
 * Runs the conversion server as a separate mono process on a free loopback port and talks to it
 * over a WCF duplex net.tcp channel. RecordingCallback logs each callback the server makes as one
 * space-separated string. The single test converts and checks the progress calls, then checks a
 * failing conversion and shutdown through Exit. It then runs the example client against the
 * stopped server, and starts a server on a host name, which must exit with code 2. Dispose kills
 * the server if it is still running and deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using AS.Tools.Database.Share.Assets;
using AS.Tools.Database.Share.Communication;
using Xunit;

namespace AS.Tools.Database.Tests
{
    public class ServiceTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "servicetest-" + Guid.NewGuid().ToString("N"));
        private readonly string m_address;
        private readonly Process m_server;

        public ServiceTests()
        {
            Directory.CreateDirectory(m_directory);
            // Port 0 lets the system pick a free port; the listener is stopped so the server can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            m_address = "net.tcp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/convert";
            listener.Stop();

            m_server = StartServer(m_address);
            // ReadLine blocks until the server prints its first line, so no connection is tried
            // before it says it is listening.
            Assert.StartsWith("Listening on", m_server.StandardOutput.ReadLine());
        }

        private static Process StartServer(string address)
        {
            string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AS.Tools.Database.Server.exe");
            // RedirectStandardOutput requires UseShellExecute to be false; the quotes keep a path
            // with spaces as one argument.
            return Process.Start(new ProcessStartInfo("mono", "\"" + server + "\" " + address) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        public void Dispose()
        {
            // The test normally ends the server through Exit, and Process.Kill throws on a process
            // that has already exited.
            if (!m_server.HasExited)
                m_server.Kill();
            Directory.Delete(m_directory, true);
        }

        private DuplexChannelFactory<IServerServiceChannel> Connect(RecordingCallback callback, TimeSpan sendTimeout)
        {
            // SendTimeout bounds how long a call waits for the server's reply.
            var binding = new NetTcpBinding(SecurityMode.None) { SendTimeout = sendTimeout };
            // The InstanceContext routes the server's callbacks into the given recorder.
            return new DuplexChannelFactory<IServerServiceChannel>(new InstanceContext(callback), binding, new EndpointAddress(m_address));
        }

        [Fact]
        public void ConvertsThroughTheServiceWithProgressCallbacksThenExits()
        {
            var callback = new RecordingCallback();
            var factory = Connect(callback, TimeSpan.FromMinutes(1));
            string output = Path.Combine(m_directory, "output.db");

            IServerServiceChannel server = factory.CreateChannel();
            // Ping is made on its own before Convert is sent.
            server.Ping();
            Assert.True(server.Convert(new ConvertParams { SourceDbPath = AccessSource.Create(m_directory, "source.accdb", AccessSource.Sample), OutputDbPath = output }));

            Assert.Equal(new[] { "2" }, AccessSource.Column(output, "SELECT COUNT(*) FROM Customer"));
            // CreateReporter also starts with "Create", so this requires the scenario to be
            // created before any reporter.
            Assert.Equal("CreateScenario 025c18bb-b466-422d-aa3c-53d39ef3daa1", callback.Calls.First(c => c.StartsWith("Create")));
            // Cleaning up the scenario is the last recorded call.
            Assert.Equal("CleanupScenario 025c18bb-b466-422d-aa3c-53d39ef3daa1", callback.Calls.Last());
            // Every task is named (through Translate), and the data tasks run up to their maximum, then complete
            Assert.Equal(new[] { "ExportSchema", "PatchSchema", "ValidateSchema", "ImportSchema", "ImportSchemaIndex", "VerifySchema", "ExportData", "ImportData" }
                .Select(n => "[#TdConvDb" + n + "]"), callback.Calls.Where(c => c.StartsWith("SetOperationName")).Select(c => c.Split(' ')[2]));
            string importData = "05f1a659-adeb-4bc3-852f-65c3ae46f6c4";
            // Record joins name, operation id and value with spaces, so the maximum 8 is the third
            // field.
            Assert.Contains("SetMaximum " + importData + " 8", callback.Calls);
            // Progress may come in several increments; their steps must add up to the maximum of
            // 8.
            Assert.Equal(8, callback.Calls.Where(c => c.StartsWith("IncrementOperationProgress " + importData)).Sum(c => int.Parse(c.Split(' ')[2])));
            Assert.Contains("CompleteOperation " + importData, callback.Calls);
            // The whole message, key and output path, goes through Translate and comes back
            // bracketed.
            Assert.Contains("LogMessage [#TdConvDbCopyingToOutput" + output + "]", callback.Calls);
            Assert.Contains(callback.Calls, c => c.StartsWith("LogTrace CREATE TABLE [Customer]"));

            // A missing source: the error comes back as a log line; the fault that follows is lost under Mono (README),
            // so the call ends with the fault if it arrives, else when it times out.
            var failing = Connect(callback, TimeSpan.FromSeconds(10)).CreateChannel();
            // The 10-second send timeout bounds this call when the fault never arrives.
            Assert.ThrowsAny<Exception>(() => failing.Convert(new ConvertParams { SourceDbPath = Path.Combine(m_directory, "missing.accdb"), OutputDbPath = output }));
            // The expected line is the translated key with its {0} replaced by the missing path.
            Assert.Contains("LogMessage [#TdConvDbSourceNotFound{0}]".Replace("{0}", Path.Combine(m_directory, "missing.accdb")), callback.Calls);

            // Exit goes through a new channel from the first factory. Abort then drops the factory
            // without a graceful close, since the server is shutting down.
            factory.CreateChannel().Exit();
            factory.Abort();
            // The server must exit by itself within 10 seconds and with code 0.
            Assert.True(m_server.WaitForExit(10000));
            Assert.Equal(0, m_server.ExitCode);

            // With the back end gone, the example client says that the conversion failed and ends with 1
            string client = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConvertClient.exe");
            // The client is pointed at the address nothing listens on any more; the file names are
            // never opened.
            using (Process unreachable = Process.Start(new ProcessStartInfo("mono", "\"" + client + "\" " + m_address + " source.accdb output.db") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                Assert.StartsWith("Convert failed: ", unreachable.StandardOutput.ReadLine());
                Assert.True(unreachable.WaitForExit(10000));
                Assert.Equal(1, unreachable.ExitCode);
            }

            // Without authentication the back end stays off the network: Mono would listen on every interface for a host name
            using (Process offLoopback = StartServer(m_address.Replace("127.0.0.1", "localhost")))
            {
                // A server that keeps running is killed so it does not outlive the test; exiting
                // with 2 is the expected refusal.
                bool exited = offLoopback.WaitForExit(10000);
                if (!exited)
                    offLoopback.Kill();
                Assert.True(exited);
                Assert.Equal(2, offLoopback.ExitCode);
            }
        }

        /// <summary>
        /// Reentrant allows the server to call back while the client's Convert call is still
        /// pending. Without a synchronization context, the callbacks run on the channel's own
        /// threads.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
        private sealed class RecordingCallback : IClientCallbackChannel
        {
            private readonly List<string> m_calls = new List<string>();

            /// <summary>
            /// It returns a copy taken under the lock, so assertions can enumerate it while
            /// callbacks may still arrive.
            /// </summary>
            public IList<string> Calls
            {
                get { lock (m_calls) return m_calls.ToList(); }
            }

            private void Record(string call, params object[] args)
            {
                // The call name and its arguments are joined with spaces, as in "SetMaximum <id>
                // 8", which the test splits on ' '.
                lock (m_calls) m_calls.Add(string.Join(" ", new object[] { call }.Concat(args)));
            }

            public void Ping() { }
            public void LogTrace(string message) { Record("LogTrace", message); }
            public void LogMessage(string message) { Record("LogMessage", message); }
            /// <summary>
            /// Brackets mark every string that went through Translate, which the test's expected
            /// names rely on.
            /// </summary>
            public string Translate(string text) { return "[" + text + "]"; }
            public bool CreateReporter(Guid operationId) { Record("CreateReporter", operationId); return true; }
            public bool CreateScenario(Guid scenarioId) { Record("CreateScenario", scenarioId); return true; }
            public void CleanupReporter(Guid operationId) { Record("CleanupReporter", operationId); }
            public void CleanupScenario(Guid scenarioId) { Record("CleanupScenario", scenarioId); }
            public string GetOperationName(Guid operationId) { return null; }
            public void SetOperationName(Guid operationId, string value) { Record("SetOperationName", operationId, value); }
            public string GetOperationDescription(Guid operationId) { return null; }
            public void SetOperationDescription(Guid operationId, string value) { Record("SetOperationDescription", operationId, value); }
            public int GetOperationMaximum(Guid operationId) { return 0; }
            public void SetMaximum(Guid operationId, int value) { Record("SetMaximum", operationId, value); }
            public int GetOperationValue(Guid operationId) { return 0; }
            public void SetOperationValue(Guid operationId, int value) { Record("SetOperationValue", operationId, value); }
            public void ShowOperation(Guid operationId) { Record("ShowOperation", operationId); }
            public void HideOperation(Guid operationId) { Record("HideOperation", operationId); }
            public void CompleteOperation(Guid operationId) { Record("CompleteOperation", operationId); }
            public void IncrementOperationProgress(Guid operationId, int a_stepCount) { Record("IncrementOperationProgress", operationId, a_stepCount); }
            public void ShowScenario(Guid scenarioId) { Record("ShowScenario", scenarioId); }
            public void HideScenario(Guid scenarioId) { Record("HideScenario", scenarioId); }
            public void CompleteScenario(Guid scenarioId) { Record("CompleteScenario", scenarioId); }
            public bool CreateSubTaskReporter(Guid scenarioId, Guid operationId) { Record("CreateSubTaskReporter", scenarioId, operationId); return true; }
            public void CleanupSubTaskReporter(Guid scenarioId, Guid operationId) { Record("CleanupSubTaskReporter", scenarioId, operationId); }
        }
    }
}
