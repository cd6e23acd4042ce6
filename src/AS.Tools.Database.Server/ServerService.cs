/*
 * Runs the front end's conversions. Convert builds a ReportingServices over the calling client's
 * callback channel, runs an AccessToSQLiteConverter set up from the request, and turns any error
 * into a fault carrying its message. Exit only signals ExitRequested, which the host waits on
 * before it closes. One instance serves all calls, and reentrant concurrency lets the converter's
 * callbacks reach the client while a Convert call is still running.
 */
namespace AS.Tools.Database.Server {
    using System;
    using System.ServiceModel;
    using System.Threading;
    using Share.Assets;
    using Share.Communication;

    /// <summary>
    /// Runs the conversions that the front end asks for and reports them back through its callback channel.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class ServerService : IServerServiceChannel, IServices {

        /// <summary>
        /// A manual-reset event, so once set it stays signalled for any waiter.
        /// </summary>
        public ManualResetEvent ExitRequested { get; } = new ManualResetEvent(false);

        public void Ping() {
        }

        public bool Convert(ConvertParams config) {
            if (config == null) {
                throw new ArgumentNullException("config");
            }

            // Bound to the current call's callback channel, so progress and log lines go to the
            // client that asked for this conversion.
            ReportingServices reportingServices = new ReportingServices(new CallbackServices(OperationContext.Current.GetCallbackChannel<IClientCallbackChannel>()));
            using (AccessToSQLiteConverter converter = new AccessToSQLiteConverter {
                SourceDbPath = config.SourceDbPath,
                SourceDbPassword = config.SourceDbPassword,
                OutputDbPath = config.OutputDbPath,
                OutputDbPassword = config.OutputDbPassword,
                TemplateDbPath = config.TemplateDbPath,
                BackupSourceDb = config.BackupSourceDb,
                DeleteSourceDb = config.DeleteSourceDb,
                AllowOverwrite = config.AllowOverwrite,
                EnforceForeignKeys = config.EnforceForeignKeys,
                IsCatalog = config.IsCatalog,
                ReportingServices = reportingServices
            }) {
                try {
                    return converter.Convert();
                } catch (Exception e) {
                    // A client under Mono can't read the fault (README): it gets the error as a log line too
                    reportingServices.Log(e.Message);
                    // The fault carries only the message; the original exception's type and stack
                    // stay on the server. The using block still disposes the converter as the
                    // exception leaves.
                    throw new FaultException<SerialisableException>(new SerialisableException(e.Message), e.Message);
                }
            }
        }

        public void Exit() {
            ExitRequested.Set();
        }
    }
}
