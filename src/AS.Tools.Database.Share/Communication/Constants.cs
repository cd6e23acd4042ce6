/*
 * Holds the header namespace and header name used to carry a connection id on messages.
 */
namespace AS.Tools.Database.Share.Communication {
    public static class Constants {
        public const string kMessageHeaderNamespace = "dbconv";
        public const string kConnectionIdMessageHeader = "ConnectionId";
    }

}
