namespace ConvertClient {
    using System;
    using System.Net.Sockets;
    using System.ServiceModel;
    using AS.Tools.Database.Share.Assets;
    using AS.Tools.Database.Share.Communication;

    public static class Program {

        /// <summary>
        /// Connects to the back end, converts the source file into the output file, prints the result and stops the back end.
        /// </summary>
        public static int Main(string[] args) {
            // Exit codes: 2 for bad usage, 1 when Convert or its connection fails, and 0
            // otherwise, even if Convert returned false.
            if (args.Length < 3) {
                Console.Error.WriteLine("Usage: ConvertClient.exe net.tcp://<host>:<port>/<path> <source> <output> [template]");
                return 2;
            }

            // The InstanceContext carries the callback object that the back end calls for log
            // lines and progress during Convert.
            DuplexChannelFactory<IServerServiceChannel> factory = new DuplexChannelFactory<IServerServiceChannel>(
                new InstanceContext(new ConsoleCallback()), new NetTcpBinding(SecurityMode.None), new EndpointAddress(args[0]));
            int exitCode = 0;
            try {
                // Under Mono, the connection is made here: an unreachable back end fails with a SocketException
                IServerServiceChannel server = factory.CreateChannel();
                bool result = server.Convert(new ConvertParams {
                    SourceDbPath = args[1],
                    OutputDbPath = args[2],
                    TemplateDbPath = args.Length > 3 ? args[3] : null,
                    AllowOverwrite = true
                });
                Console.WriteLine("Convert: " + result);
            } catch (FaultException<SerialisableException> e) {
                Console.WriteLine("Convert failed: " + e.Detail.Message);
                exitCode = 1;
            } catch (Exception e) when (e is CommunicationException || e is TimeoutException || e is SocketException) {
                // Under Mono the fault can't be read: the call fails when it times out (the log shows the error)
                Console.WriteLine("Convert failed: " + e.Message);
                exitCode = 1;
            }
            // A failed call leaves its channel faulted: Exit goes through a new one. The back end ends with Exit,
            // leaving nothing to close the sessions with.
            try {
                // Exit is sent even after a failed Convert, so the back end always gets the
                // request to stop.
                factory.CreateChannel().Exit();
            } catch (Exception e) when (e is CommunicationException || e is TimeoutException || e is SocketException) {
                Console.WriteLine("Exit failed: " + e.Message);
            }
            // Abort rather than Close, since the back end may already have shut down after Exit.
            factory.Abort();
            return exitCode;
        }
    }
}
