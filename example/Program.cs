/*
 * Reads the whole table through the shared DB2 connection and builds one insert with a placeholder
 * per column from its columns. It then runs that insert once per row against the database that
 * DBTemp opens, all in one transaction that is committed after the last row. The exit code is 2
 * for a wrong argument count, 1 when the table can't be read or the target won't connect, and 0
 * after the commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using mOsp2To3;

namespace Example
{
    /// <summary>
    /// Copies every row of a table of the Access file into the same-named, existing table of the
    /// SQL Server database.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("Example.exe ACCESS_FILE TABLE PROVIDER DATABASE CONNECTION_STRING");
                return 2;
            }
            string tableName = args[1];

            DB2.Connect(args[0]);
            // Query gives null instead of throwing when the select fails, which is what the check
            // below relies on.
            DataSet rows = DB2.Handle.Query("select * from `" + tableName + "`");
            if (rows == null)
            {
                Msg.Show("Nie można odczytać tabeli " + tableName);
                DB2.Close();
                return 1;
            }

            DBTemp target = new DBTemp();
            // Connect shows its own message and gives false on failure, so only the Access side
            // needs closing here.
            if (!target.Connect(args[2], args[3], args[4]))
            {
                DB2.Close();
                return 1;
            }

            DataTable table = rows.Tables[0];
            List<string> columns = new List<string>();
            List<string> values = new List<string>();
            foreach (DataColumn column in table.Columns)
            {
                columns.Add("`" + column.ColumnName + "`");
                // Placeholders follow column ordinals, so columns Id and Nazwa of table T give
                // insert into `T` (`Id`,`Nazwa`) values (@p0,@p1), and each row's parameters reuse
                // those names.
                values.Add("@p" + column.Ordinal);
            }
            string insert = "insert into `" + tableName + "` (" + String.Join(",", columns) + ") values (" + String.Join(",", values) + ")";

            DbTransaction t = target.BeginTransaction();
            foreach (DataRow row in table.Rows)
            {
                List<DbParameter> parameters = new List<DbParameter>();
                foreach (DataColumn column in table.Columns)
                {
                    DbParameter p = target.CreateParameter();
                    p.ParameterName = "@p" + column.Ordinal;
                    p.Value = row[column];
                    parameters.Add(p);
                }
                target.ExecWithParameters(insert, t, parameters);
            }
            t.Commit();

            Msg.Show("Skopiowano wierszy: " + table.Rows.Count);
            DB2.Close();
            target.Close();
            return 0;
        }
    }
}
