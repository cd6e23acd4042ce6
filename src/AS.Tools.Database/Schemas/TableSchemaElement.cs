/*
 * Base for schema elements that belong to a table, holding a table reference and a table name that
 * follows it while the element is attached.
 */
using System;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
    internal abstract class TableSchemaElement
    {
        private ITableSchema m_table;
        private string m_tableName;

        public ITableSchema Table
        {
            get { return m_table; }
            set
            {
                if (m_table == value)
                    return;

                m_table = value;
                // Assigning a table copies its name; clearing the table clears the name too.
                m_tableName = ((value != null) ? value.Name : null);
            }
        }

        public string TableName
        {
            get { return m_tableName; }
            set
            {
                if (Object.Equals(m_tableName, value))
                    return;

                // TableName can be set directly only while detached, for example on a clone before
                // a collection adds it.
                if (Table != null)
                    throw new InvalidOperationException("TableName cannot be changed while the column belongs to a table");

                m_tableName = value;
            }
        }
    }
}
