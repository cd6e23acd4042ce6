namespace AS.Tools.Database.Server {
    using System;
    using System.ServiceModel;
    using Share.Communication;

    public static class Program {

        /// <summary>
        /// Hosts <see cref="IServerServiceChannel"/> on the net.tcp address given, until a client calls Exit.
        /// </summary>
        public static int Main(string[] args) {
            if (args.Length != 1) {
                Console.Error.WriteLine("Usage: AS.Tools.Database.Server.exe net.tcp://<host>:<port>/<path>");
                return 2;
            }

            ServerService service = new ServerService();
            using (ServiceHost host = new ServiceHost(service)) {
                host.AddServiceEndpoint(typeof(IServerServiceChannel), new NetTcpBinding(SecurityMode.None), args[0]);
                host.Open();
                Console.WriteLine("Listening on " + args[0]);

                service.ExitRequested.WaitOne();
                host.Close();
            }
            return 0;
        }
    }
}
