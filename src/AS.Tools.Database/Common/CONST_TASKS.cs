using System;

namespace AS.Tools.Database.Common
{
    /// <summary>
    /// Task ids
    /// </summary>
    static class CONST_TASKS
    {
        /// <summary>
        /// Main conversion
        /// </summary>
        public readonly static Guid ConversionScenarioId = new Guid("{025C18BB-B466-422D-AA3C-53D39EF3DAA1}");

        /// <summary>
        /// Catalog/schema export
        /// </summary>
        public readonly static Guid CatalogScenarioId = new Guid("{761623B6-BEC2-47AE-81EB-3CB06F73A9D3}");

        /// <summary>
        /// Export access database
        /// </summary>
        public readonly static Guid ExportAccessSchema = new Guid("{349778A8-ED1A-4308-9204-03691549DD65}");

        /// <summary>
        /// Export sqlite database
        /// </summary>
        public readonly static Guid ExportSQLiteSchema = new Guid("{930D36DB-712C-4AC6-95FF-99CB218945CD}");

        /// <summary>
        /// Validation task
        /// </summary>
        public readonly static Guid ValidateSchema = new Guid("{42E5CAEF-27B9-4C8F-9756-0025C7560B34}");

        /// <summary>
        /// Patching the database
        /// </summary>
        public readonly static Guid PatchSchema = new Guid("{56E71ED5-A562-494E-A691-3D140164A18C}");

        /// <summary>
        /// Import the schema
        /// </summary>
        public readonly static Guid ImportSchemaToSQLite = new Guid("{C2B760FA-245B-4501-976F-0DBA5E01B977}");

        /// <summary>
        /// Import the schema indexes
        /// </summary>
        public readonly static Guid ImportSchemaIndex = new Guid("{6B1F87ED-3F55-4ADF-84E9-9620893C854C}");

        /// <summary>
        /// Verify the sqlite schema
        /// </summary>
        public readonly static Guid VerifySchema = new Guid("{B69F828C-CF35-4665-8C90-7F01C2840B8D}");

        /// <summary>
        /// Exports data 
        /// </summary>
        public readonly static Guid ExportData = new Guid("{1B750613-E78B-4F9B-91E6-4F1601AB1019}");

        /// <summary>
        /// Imports data 
        /// </summary>
        public readonly static Guid ImportData = new Guid("{05F1A659-ADEB-4BC3-852F-65C3AE46F6C4}");

        /// <summary>
        /// Exports data from a template
        /// </summary>
        public readonly static Guid ExportDataFromTemplate = new Guid("{A9E3F6FE-5196-4A60-81ED-B8D0D71B2DC4}");
        
        /// <summary>
        /// Imports data from a template
        /// </summary>
        public readonly static Guid ImportDataFromTemplate = new Guid("{DBCC7AEC-DDC8-4BBE-81F5-934374A3518E}");
    }
}
