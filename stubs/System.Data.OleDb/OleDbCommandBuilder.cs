// Stand-in for the Microsoft Access database engine (ACE OLE DB provider, Windows only): identifier quoting.
namespace System.Data.OleDb
{
    public sealed class OleDbCommandBuilder
    {
        /// <summary>
        /// QuotePrefix and QuoteSuffix are null until set in this stub, unlike .NET, which gives an
        /// empty string.
        /// </summary>
        public string QuotePrefix { get; set; }
        public string QuoteSuffix { get; set; }

        public string QuoteIdentifier(string unquotedIdentifier)
        {
            if (unquotedIdentifier == null)
                throw new ArgumentNullException(nameof(unquotedIdentifier));

            return QuotePrefix + unquotedIdentifier.Replace(QuoteSuffix, QuoteSuffix + QuoteSuffix) + QuoteSuffix;
        }

        public string UnquoteIdentifier(string quotedIdentifier)
        {
            if (quotedIdentifier == null)
                throw new ArgumentNullException(nameof(quotedIdentifier));

            if (quotedIdentifier.Length >= QuotePrefix.Length + QuoteSuffix.Length
                && quotedIdentifier.StartsWith(QuotePrefix, StringComparison.Ordinal)
                && quotedIdentifier.EndsWith(QuoteSuffix, StringComparison.Ordinal))
            {
                return quotedIdentifier
                    .Substring(QuotePrefix.Length, quotedIdentifier.Length - QuotePrefix.Length - QuoteSuffix.Length)
                    .Replace(QuoteSuffix + QuoteSuffix, QuoteSuffix);
            }

            return quotedIdentifier;
        }
    }
}
