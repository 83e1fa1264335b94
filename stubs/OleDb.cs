// Stand-in for the OLE DB connection helper of the host platform's interface module and for the
// members of System.Data.OleDb that the Excel importer calls: that package and the Excel OLE DB
// provider work on Windows only. The workbook is read with the ExcelDataReader package.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ExcelDataReader;

namespace UBIK.Interface.Module.OLEDB
{
    /// <summary>
    /// Makes the OLE DB connection string for an Excel workbook.
    /// </summary>
    public class OLEExcel
    {
        private readonly string _path;
        private readonly bool _firstRowIsHeader;

        public OLEExcel(string path, bool firstRowIsHeader)
        {
            _path = path;
            _firstRowIsHeader = firstRowIsHeader;
        }

        /// <summary>
        /// 1 reads every cell as text.
        /// </summary>
        public int ImportMixedData { get; set; }

        public string OLEConnectString
        {
            get
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder["Provider"] = "Microsoft.ACE.OLEDB.12.0";
                builder["Data Source"] = _path;
                builder["Extended Properties"] = "Excel 12.0 Xml;HDR=" + (_firstRowIsHeader ? "YES" : "NO") + ";IMEX=" + ImportMixedData;
                return builder.ConnectionString;
            }
        }
    }
}

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        /// <summary>
        /// This stub makes a new random Guid each run, unlike System.Data.OleDb, where
        /// OleDbSchemaGuid.Tables is a fixed value; GetOleDbSchemaTable here ignores it anyway.
        /// </summary>
        public static readonly Guid Tables = Guid.NewGuid();
    }

    /// <summary>
    /// A connection to an Excel workbook: Open reads every worksheet into a table named as the
    /// provider names it ("Sheet1$"), with columns F1, F2, ...
    /// </summary>
    public class OleDbConnection
    {
        private readonly string _connectString;

        public OleDbConnection(string connectString)
        {
            _connectString = connectString;
        }

        internal DataSet Workbook { get; private set; }

        public void Open()
        {
            DbConnectionStringBuilder settings = new DbConnectionStringBuilder { ConnectionString = _connectString };
            DbConnectionStringBuilder extended = new DbConnectionStringBuilder { ConnectionString = (string)settings["Extended Properties"] };
            // A missing HDR means no header row here, whereas the ACE provider takes the first row
            // as header by default.
            bool firstRowIsHeader = extended.ContainsKey("HDR") && "YES".Equals(extended["HDR"] as string, StringComparison.OrdinalIgnoreCase);
            // IMEX=1 turns every cell into current-culture text here, whereas the ACE provider
            // reads as text only the columns whose sampled rows mix types.
            bool cellsAsText = extended.ContainsKey("IMEX") && "1".Equals(extended["IMEX"]);

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            using (FileStream stream = File.OpenRead((string)settings["Data Source"]))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                DataSet workbook = new DataSet();
                do
                {
                    DataTable sheet = workbook.Tables.Add(reader.Name + "$");
                    bool headerPending = firstRowIsHeader;
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        sheet.Columns.Add("F" + (i + 1), cellsAsText ? typeof(string) : typeof(object));
                    }
                    while (reader.Read())
                    {
                        object[] cells = new object[reader.FieldCount];
                        for (int i = 0; i < cells.Length; i++)
                        {
                            object value = reader.GetValue(i);
                            cells[i] = value == null ? DBNull.Value : cellsAsText ? Convert.ToString(value, CultureInfo.CurrentCulture) : value;
                        }
                        if (headerPending)
                        {
                            // The first row names the columns.
                            headerPending = false;
                            for (int i = 0; i < cells.Length; i++)
                            {
                                sheet.Columns[i].ColumnName = cells[i] is DBNull ? "F" + (i + 1) : cells[i].ToString();
                            }
                            continue;
                        }
                        sheet.Rows.Add(cells);
                    }
                }
                while (reader.NextResult());
                Workbook = workbook;
            }
        }

        public void Close()
        {
            Workbook = null;
        }

        /// <summary>
        /// The tables schema: TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE, a row a
        /// worksheet, kept where each restriction given is null or equals the row's value.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            // The schema argument is ignored and only four columns are built, fewer than OLE DB's
            // tables rowset has. Without Open, Workbook is null and the loop throws
            // NullReferenceException instead of the InvalidOperationException a closed
            // System.Data.OleDb connection gives.
            DataTable tables = new DataTable();
            foreach (string column in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" })
            {
                tables.Columns.Add(column);
            }
            foreach (DataTable sheet in Workbook.Tables)
            {
                object[] row = { null, null, sheet.TableName, "TABLE" };
                if (restrictions == null || restrictions.Select((restriction, i) => restriction == null || restriction.Equals(row[i])).All(match => match))
                {
                    tables.Rows.Add(row);
                }
            }
            return tables;
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(this);
        }
    }

    /// <summary>
    /// Runs "select * from [name]" on a worksheet of the connection.
    /// </summary>
    public class OleDbCommand
    {
        private readonly OleDbConnection _connection;

        internal OleDbCommand(OleDbConnection connection)
        {
            _connection = connection;
        }

        public string CommandText { get; set; }

        public OleDbDataReader ExecuteReader()
        {
            // Only "select * from [sheet]" is understood, with "]]" standing for "]". Any other
            // text, or a sheet the workbook lacks, throws InvalidOperationException, whereas a
            // real OLE DB command passes the text to the provider.
            Match select = Regex.Match(CommandText, @"^\s*select\s+\*\s+from\s+\[((?:[^\]]|\]\])*)\]\s*$", RegexOptions.IgnoreCase);
            string tableName = select.Groups[1].Value.Replace("]]", "]");
            DataTable sheet = select.Success ? _connection.Workbook.Tables[tableName] : null;
            if (sheet == null)
            {
                throw new InvalidOperationException("Not a worksheet query: " + CommandText);
            }
            return new OleDbDataReader(sheet.CreateDataReader());
        }
    }

    /// <summary>
    /// Reads the rows of a worksheet.
    /// </summary>
    public class OleDbDataReader : DbDataReader
    {
        private readonly DataTableReader _rows;

        internal OleDbDataReader(DataTableReader rows)
        {
            _rows = rows;
        }

        public override object this[int ordinal] => _rows[ordinal];
        public override object this[string name] => _rows[name];
        public override int Depth => _rows.Depth;
        public override int FieldCount => _rows.FieldCount;
        public override bool HasRows => _rows.HasRows;
        public override bool IsClosed => _rows.IsClosed;
        public override int RecordsAffected => _rows.RecordsAffected;
        public override bool GetBoolean(int ordinal) => _rows.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => _rows.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _rows.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => _rows.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _rows.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => _rows.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => _rows.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => _rows.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => _rows.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => _rows.GetEnumerator();
        public override Type GetFieldType(int ordinal) => _rows.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => _rows.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => _rows.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => _rows.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => _rows.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => _rows.GetInt64(ordinal);
        public override string GetName(int ordinal) => _rows.GetName(ordinal);
        public override int GetOrdinal(string name) => _rows.GetOrdinal(name);
        public override DataTable GetSchemaTable() => _rows.GetSchemaTable();
        public override string GetString(int ordinal) => _rows.GetString(ordinal);
        public override object GetValue(int ordinal) => _rows.GetValue(ordinal);
        public override int GetValues(object[] values) => _rows.GetValues(values);
        public override bool IsDBNull(int ordinal) => _rows.IsDBNull(ordinal);
        public override bool NextResult() => _rows.NextResult();
        public override bool Read() => _rows.Read();
        public override void Close() => _rows.Close();
    }
}
