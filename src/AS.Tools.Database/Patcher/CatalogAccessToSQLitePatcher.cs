/*
 * Adds fixed repairs, keyed on table, column and foreign-key names, to the Access-to-SQLite
 * patcher, plus data rules for the import. At the database level it runs five repairs after the
 * base hook; each one does nothing when its table is missing. The per-table override points
 * date-time defaults at Now(), which feeds the base GetDefaultValue. On the data side, IsTemplate
 * blocks four tables, one password column gets an alternate name, and a zero in certain id columns
 * becomes null.
 */
using System;
using System.Linq;
using AS.Tools.Database.Common;
using AS.Tools.Database.Share.Schemas;
using AS.Tools.Database.SQLite;
using AS.Tools.Database.Schemas;

namespace AS.Tools.Database.Patcher {

    #region Classes

    internal class CatalogAccessToSQLitePatcher : AccessToSQLitePatcher {
                
        #region Properties

        /// <summary>
        /// Only CanImportTableData reads this: when true, the data of four named tables is not
        /// imported.
        /// </summary>
        public bool IsTemplate {
            get;
            set;
        }

        #endregion

        #region Methods

        protected override void ApplyPatchToDatabaseSchema(DatabaseSchema databaseSchema) {
            if (databaseSchema == null) {
                throw new ArgumentNullException("databaseSchema");
            }
          
            // The base hook runs first. The five repairs touch disjoint sets of tables, so their
            // order among themselves does not change the result.
            base.ApplyPatchToDatabaseSchema(databaseSchema);
            RepairTable_ComposantAssemblage(databaseSchema);
            RepairTable_ComposantSymbole(databaseSchema);
            RepairTable_CM_Item(databaseSchema);
            RepairTable_CM_Propriete(databaseSchema);
            RepairTables_Material_CavityExtensionMaterial(databaseSchema);
        }

        protected override void ApplyPatchToDataTableSchema(TableSchema tableSchema) {
            if (tableSchema == null) {
                throw new ArgumentNullException("tableSchema");
            }

            base.ApplyPatchToDataTableSchema(tableSchema);
            foreach (ColumnSchema column in tableSchema.Columns.OfType<ColumnSchema>()) {
                // Every date-time column with a non-empty default gets "Now()", so GetDefaultValue
                // fills DBNull in such non-nullable columns with the current time. Columns without
                // a default are left alone.
                if (column.DataType.IsDateTimeType() && !string.IsNullOrEmpty(column.DefaultValue)) {                        
                    column.DefaultValue = "Now()";
                }
            }
        }

        private void RepairTable_ComposantSymbole(DatabaseSchema databaseSchema) {
            if (databaseSchema == null) {
                throw new ArgumentNullException("databaseSchema");
            }

            TableSchema tableSchema = databaseSchema.Tables["ComposantSymbole"];
            if (tableSchema != null) {
                ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbRepairingTableSchema{0}", tableSchema.Name);
                // The key is deleted from ComposantSymbole and re-created on PortDeConnexion,
                // pointing at Symbole.ID. The new key's owning table and column are the old key's
                // referenced table and column. For example, an old key referencing
                // PortDeConnexion.X yields FK_Symbole_PortDeConnexion on PortDeConnexion.X to
                // Symbole.ID.
                ForeignKeySchema foreignKeyToModify = tableSchema.ForeignKeys.GetAllDefinitions().FirstOrDefault(fk => fk.Name == "FK_PortDeConnexion_ComposantSymbole");
                if (foreignKeyToModify != null) {
                    tableSchema.ForeignKeys.Remove(foreignKeyToModify);
                    TableSchema portDeConnexionTableSchema = databaseSchema.Tables["PortDeConnexion"];
                    portDeConnexionTableSchema.ForeignKeys.Add(new ForeignKeySchema("FK_Symbole_PortDeConnexion") {
                        TableName = foreignKeyToModify.ReferencedTableName, ColumnName = foreignKeyToModify.ReferencedColumnName, ReferencedTableName = "Symbole", ReferencedColumnName = "ID"
                    });
                }
                // Same move for the click-zone key: it is re-created on ZoneDeClick, pointing at
                // Symbole.ID.
                ForeignKeySchema foreignKeyToModify2 = tableSchema.ForeignKeys.GetAllDefinitions().FirstOrDefault(fk => fk.Name == "FK_ZoneDeClick_ComposantSymbole");
                if (foreignKeyToModify2 != null) {
                    tableSchema.ForeignKeys.Remove(foreignKeyToModify2);
                    TableSchema zoneDeClickTableSchema = databaseSchema.Tables["ZoneDeClick"];
                    zoneDeClickTableSchema.ForeignKeys.Add(new ForeignKeySchema("FK_Symbole_ZoneDeClick") {
                        TableName = foreignKeyToModify2.ReferencedTableName, ColumnName = foreignKeyToModify2.ReferencedColumnName, ReferencedTableName = "Symbole", ReferencedColumnName = "ID"
                    });
                }
            }
        }

        private void RepairTable_CM_Item(DatabaseSchema databaseSchema) {
            if (databaseSchema == null) {
                throw new ArgumentNullException("databaseSchema");
            }

            TableSchema tableSchema = databaseSchema.Tables["CM_Item"];
            if (tableSchema != null) {
                ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbRepairingTableSchema{0}", tableSchema.Name);
                // Only the owning column is renamed to Id_Notes; the referenced side of the key is
                // unchanged.
                ForeignKeySchema foreignKeyToModify = tableSchema.ForeignKeys.GetAllDefinitions().FirstOrDefault(fk => fk.Name == "FK_CM_Item_Notes_CM_Item");
                if (foreignKeyToModify != null) {
                    foreignKeyToModify.ColumnName = "Id_Notes";
                }
            }
        }

        private void RepairTable_ComposantAssemblage(DatabaseSchema databaseSchema) {
            if (databaseSchema == null) {
                throw new ArgumentNullException("databaseSchema");
            }

            TableSchema tableSchema = databaseSchema.Tables["ComposantAssemblage"];
            if (tableSchema != null) {
                ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbRepairingTableSchema{0}", tableSchema.Name);
                ColumnSchema columnSchema = tableSchema.Columns["ID_VariantSymbole"];
                if (columnSchema != null) {
                    // Making the column nullable allows rows without a value to be imported into
                    // it.
                    columnSchema.IsNullable = true;
                }
            }
        }

        private void RepairTable_CM_Propriete(DatabaseSchema databaseSchema) {
            if (databaseSchema == null) {
                throw new ArgumentNullException("databaseSchema");
            }

            TableSchema tableSchema = databaseSchema.Tables["CM_Propriete"];
            if (tableSchema != null) {
                ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbRepairingTableSchema{0}", tableSchema.Name);
                ColumnSchema columnSchema = tableSchema.Columns["ID_Perso"];
                if (columnSchema != null) {
                    // Pairs with GetNormalisedValue, which turns a zero in CM_Propriete.ID_Perso
                    // into null; this column has to accept null.
                    columnSchema.IsNullable = true;
                }
            }
        }

        private void RepairTables_Material_CavityExtensionMaterial(DatabaseSchema databaseSchema) {
            if (databaseSchema == null) {
                throw new ArgumentNullException("databaseSchema");
            }

            TableSchema tableSchema = databaseSchema.Tables["Material"];
            if (tableSchema != null) {
                ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbRepairingTableSchema{0}", tableSchema.Name);
                // The key is removed from Material and re-added on CavityExtensionMaterial with
                // both ends swapped. A key from A.x to B.y becomes
                // FK_Material_CavityExtensionMaterial from B.y to A.x.
                ForeignKeySchema foreignKeyToModify = tableSchema.ForeignKeys.GetAllDefinitions().FirstOrDefault(fk => fk.Name == "FK_CavityExtensionMaterial_Material");
                if (foreignKeyToModify != null) {
                    tableSchema.ForeignKeys.Remove(foreignKeyToModify);
                    TableSchema cavityExtensionMaterialTableSchema = databaseSchema.Tables["CavityExtensionMaterial"];
                    cavityExtensionMaterialTableSchema.ForeignKeys.Add(new ForeignKeySchema("FK_Material_CavityExtensionMaterial") {
                        TableName = foreignKeyToModify.ReferencedTableName, ColumnName = foreignKeyToModify.ReferencedColumnName, ReferencedTableName = foreignKeyToModify.TableName, ReferencedColumnName = foreignKeyToModify.ColumnName
                    });
                }
            }
        }

        public override bool CanImportTableData(IDatabaseSchema databaseSchema, ITableSchema tableSchema) {
            if (databaseSchema == null) {
                throw new ArgumentNullException("databaseSchema");
            }

            if (tableSchema == null) {
                throw new ArgumentNullException("tableSchema");
            }

            // Table names here are compared case-insensitively. When IsTemplate is false, or the
            // table is not one of these four, the base answer (always true) is used.
            if (IsTemplate && (string.Equals(tableSchema.Name, "AS_Normes", StringComparison.InvariantCultureIgnoreCase) || string.Equals(tableSchema.Name, "AS_Technologie", StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(tableSchema.Name, "AS_Technologie_Norme", StringComparison.InvariantCultureIgnoreCase) || string.Equals(tableSchema.Name, "IconeDefinition", StringComparison.InvariantCultureIgnoreCase))) {
                return false;
            }
            return base.CanImportTableData(databaseSchema, tableSchema);
        }


        public override string GetAlternateColumnName(IColumnSchema columnSchema) {
            if (columnSchema == null) {
                throw new ArgumentNullException("columnSchema");
            }
            // Table and column names are matched case-insensitively; every other column gets the
            // base answer, null.
            if (string.Equals(columnSchema.TableName, "Version", StringComparison.InvariantCultureIgnoreCase) && string.Equals(columnSchema.Name, "MotDePasseHasher", StringComparison.InvariantCultureIgnoreCase)) {
                return "MotDePasse";
            }
            return base.GetAlternateColumnName(columnSchema);
        }

        protected override object GetNormalisedValue(ITableDataReader reader, IColumnSchema column) {
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }

            if (column == null) {
                throw new ArgumentNullException("column");
            }
            // For the listed id columns, the raw value is read and a zero becomes null, so these
            // columns skip the base GUID and default-value handling. object.Equals matches only a
            // boxed Int32 zero; zeros of other numeric types come back unchanged.
            if (IsInvalidColumn_CM_Propriete(column) || IsInvalidColumn_CM_Item(column) || IsInvalidColumn_CM_Groupe(column)) {
                object value = reader[column];
                if (object.Equals(value, 0)) {
                    return null;
                } else {
                    return value;
                }
            } else {
                return base.GetNormalisedValue(reader, column);
            }
        }

        /// <summary>
        /// These helpers compare names case-sensitively, unlike CanImportTableData and
        /// GetAlternateColumnName.
        /// </summary>
        private bool IsInvalidColumn_CM_Propriete(IColumnSchema column) {
            return column != null && column.TableName == "CM_Propriete" && column.Name == "ID_Perso";
        }

        private bool IsInvalidColumn_CM_Item(IColumnSchema column) {
            return column != null && (column.TableName == "CM_Item" && (column.Name == "Id_Dessin" || column.Name == "Id_ImageDefaut" || column.Name == "Id_Notes"));
        }

        private bool IsInvalidColumn_CM_Groupe(IColumnSchema column) {
            return column != null && (column.TableName == "CM_Groupe" && column.Name == "ancienId_Item");
        }

        #endregion

    }

    #endregion

}
