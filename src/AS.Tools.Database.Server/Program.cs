namespace AS.Tools.Database.Server {
    using System;
    using System.Net;
    using System.ServiceModel;
    using Share.Communication;

    public static class Program {

        /// <summary>
        /// Hosts <see cref="IServerServiceChannel"/> on the loopback net.tcp address given, until a client calls Exit.
        /// </summary>
        public static int Main(string[] args) {
            // Exit code 2 means the arguments were refused, either the usage or an address that is
            // not loopback.
            if (args.Length != 1) {
                Console.Error.WriteLine("Usage: AS.Tools.Database.Server.exe net.tcp://<loopback IP>:<port>/<path>");
                return 2;
            }

            // The binding has no authentication or encryption (Mono's WCF has no transport security for net.tcp):
            // the back end takes calls from this machine only. Mono listens on every interface for a host name.
            IPAddress address;
            if (!IPAddress.TryParse(new Uri(args[0]).DnsSafeHost, out address) || !IPAddress.IsLoopback(address)) {
                Console.Error.WriteLine("The address must be on a loopback IP address, e.g. net.tcp://127.0.0.1:8731/convert");
                return 2;
            }

            ServerService service = new ServerService();
            // Passing an instance requires the service to be InstanceContextMode.Single, as
            // ServerService declares.
            using (ServiceHost host = new ServiceHost(service)) {
                host.AddServiceEndpoint(typeof(IServerServiceChannel), new NetTcpBinding(SecurityMode.None), args[0]);
                host.Open();
                Console.WriteLine("Listening on " + args[0]);

                // Blocks until a client calls Exit.
                service.ExitRequested.WaitOne();
                host.Close();
            }
            return 0;
        }
    }
}
