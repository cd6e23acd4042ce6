/*
 * Bundles the settings of one conversion request into a data contract, so the service channel can
 * serialize it as the single argument of Convert.
 */
namespace AS.Tools.Database.Share.Assets {
    using System.Runtime.Serialization;

    /// <summary>
    /// A property added without DataMember is not sent, and the receiving side sees its default
    /// value.
    /// </summary>
    [DataContract]
    public class ConvertParams {
        [DataMember]
        public string SourceDbPath { get; set; }
        [DataMember]
        public string SourceDbPassword { get; set; }
        [DataMember]
        public string OutputDbPath { get; set; }
        [DataMember]
        public string OutputDbPassword { get; set; }
        [DataMember]
        public string TemplateDbPath { get; set; }
        [DataMember]
        public bool BackupSourceDb { get; set; }
        [DataMember]
        public bool DeleteSourceDb { get; set; }
        [DataMember]
        public bool AllowOverwrite { get; set; }
        [DataMember]
        public bool EnforceForeignKeys { get; set; }
        [DataMember]
        public bool IsCatalog { get; set; }
    }
}
