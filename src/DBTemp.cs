/*
 * Runs SQL written with backtick names, # delimiters, True/False and CInt against a database
 * reached through an ADO.NET provider factory. Connect picks the provider, opens the connection
 * and reads the table names and schema from INFORMATION_SCHEMA.TABLES. Every query method then
 * passes its text through SetTablesNames, which qualifies those table names with the database and
 * schema prefixes, and then AccessToMsSql, which rewrites the syntax into bracketed T-SQL forms.
 * Connect must succeed before any other call, since Factory and Conn are set only there. A
 * Parameters table holds named string values, among them the database version compared with the
 * assembly version.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Reflection;
namespace mOsp2To3
{
    public class DBTemp
    {
        public DbConnection Conn=null;
        public DbProviderFactory Factory;
        /// <summary>
        /// Prefix placed before the schema and table name, including its trailing dot; Connect
        /// overwrites it with the dbName argument verbatim, so that argument needs the same form,
        /// e.g. [hotel]. gives [hotel].INFORMATION_SCHEMA.TABLES.
        /// </summary>
        private string databaseName = "[hotel].";
        /// <summary>
        /// Schema prefix with its trailing dot, or empty; rebuilt by each successful Connect.
        /// </summary>
        private string dboName = "[dbo].";
        /// <summary>
        /// Table names as stored in the database; SetTablesNames qualifies only these.
        /// </summary>
        private List<string> tables = new List<string>();

        public bool Connect(String dbProvider, String dbName, String connectionString)
        {
            try
            {
                // Closing a previous connection may fail; that is ignored so a new connection can
                // still be made.
                Close();
            }
            catch (Exception)
            {
            }

            try
            {
                // Assigned before the connection opens, so it keeps the new value even when
                // Connect then fails.
                databaseName = dbName;
                Factory = DbProviderFactories.GetFactory(dbProvider);
                Conn = Factory.CreateConnection();
                Conn.ConnectionString = connectionString;
                Conn.Open();

                tables.Clear();
                DbCommand com = Factory.CreateCommand();
                com.CommandText = "select * from " + databaseName + "INFORMATION_SCHEMA.TABLES";
                com.Connection = Conn;
                com.Transaction = null;

                DbDataAdapter da = Factory.CreateDataAdapter();
                da.SelectCommand = com;
                DataSet s = new DataSet();
                da.Fill(s);
                String schema="";
                foreach (DataRow row in s.Tables[0].Rows)
                {
                    
                    tables.Add(row["TABLE_NAME"].ToString());
                    // Only the last row's schema survives the loop, so one schema prefix is used
                    // for every table.
                    schema = row["TABLE_SCHEMA"].ToString();
                }
                // No rows leave schema empty, which gives an empty prefix; otherwise, e.g., dbo
                // becomes [dbo]. with its dot.
                if (schema == null) dboName = ""; 
                else if (schema == "") dboName = ""; 
                else dboName = "[" + schema + "].";
            }
            catch (Exception)
            {
                // Any failure in provider lookup, opening or the schema read is reported to the
                // user and becomes false rather than an exception.
                Msg.Show("Wystąpił problem z połączeniem do bazy danych");
                return false;
            }

            

            return true;
        }
        

        public void Close()
        {
            try
            {
                if (Conn != null)
                    Conn.Close();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Names are qualified before the syntax rewrite, while backticks are still present, which
        /// is why replaceAllPerms also matches backticked names. Errors propagate to the caller.
        /// </summary>
        public int Exec(string query, DbTransaction t)
        {
            query = SetTablesNames(query);
            query = AccessToMsSql(query);
            DbCommand com = Factory.CreateCommand();
            com.CommandText = query;
            com.Connection = Conn;
            com.Transaction = t;
            return com.ExecuteNonQuery();
        }
        public int Exec(string query)
        {
            return Exec(query, null);
        }
        /// <summary>
        /// Unlike DB2.Query, failures are not caught here and reach the caller.
        /// </summary>
        public DataSet Query(string query, DbTransaction t)
        {
            string q = SetTablesNames(query);
            q = AccessToMsSql(q);
            DbCommand com = Factory.CreateCommand();
            com.CommandText = q;
            com.Connection = Conn;
            com.Transaction = t;
            DbDataAdapter da = Factory.CreateDataAdapter();
            da.SelectCommand = com;
            DataSet s = new DataSet();
            da.Fill(s);
            return s;
        }

        /// <summary>
        /// Returns the adapter without filling it; its command already holds the rewritten query,
        /// ready for the caller to Fill.
        /// </summary>
        public DbDataAdapter QueryAdapter(string query, DbTransaction t)
        {
            query = SetTablesNames(query);
            query = AccessToMsSql(query);
            DbCommand com = Factory.CreateCommand();
            com.CommandText = query;
            com.Connection = Conn;
            com.Transaction = t;
            DbDataAdapter da = Factory.CreateDataAdapter();
            da.SelectCommand = com;
            return da;
        }
        public DataSet Query(string query)
        {
            return Query(query, null);
        }
        public object QueryScalar(string query, DbTransaction t)
        {
            query = SetTablesNames(query);
            query = AccessToMsSql(query);
            DbCommand com = Factory.CreateCommand();
            com.CommandText = query;
            com.Connection = Conn;
            com.Transaction = t;
            return com.ExecuteScalar();
        }

        public void ExecInstallScript(String script)
        {
            // A semicolon splits only when followed by newlines or other whitespace, so a final
            // semicolon with nothing after it stays on the last statement.
            string[] statements = Regex.Split(script, @";\n+|;\s+");

            foreach (string statement in statements)
            {
                string l = statement.Trim();
                if (l != "")
                {
                    // Each statement runs separately with no transaction, so statements before a
                    // failing one stay applied and the exception stops the rest.
                    Exec(l);
                }
            }
        }



        public int ExecWithParameters(string query, DbTransaction t,List<DbParameter> parameters)
        {
            query = SetTablesNames(query);
            query = AccessToMsSql(query);
            DbCommand com = Factory.CreateCommand();
            com.CommandText = query;
            com.Connection = Conn;
            com.Transaction = t;
            // Parameters are added in list order, which matters for providers that bind by
            // position.
            foreach (DbParameter p in parameters)
            {
                com.Parameters.Add(p);
            }
            return com.ExecuteNonQuery();
        }
        private static void error(Exception e)
        {
            Msg.Show(e.Message);
        }

        public DbTransaction BeginTransaction()
        {
            return Conn.BeginTransaction();
        }

        public DbParameter CreateParameter()
        {
            return Factory.CreateParameter();
        }
        /// <summary>
        /// Backticks alternate: the first of a pair becomes [ and the next ], so `Rooms` becomes
        /// [Rooms]; the other rewrites are plain substring replacements over the whole text.
        /// </summary>
        public String AccessToMsSql(String query)
        {
            StringBuilder sb = new StringBuilder();

            bool czy_otwarto = false;
            foreach (char c in query)
            {
                if (c == '`')
                {
                    if (!czy_otwarto)
                    {
                        sb.Append('[');
                        czy_otwarto = true;
                    }
                    else
                    {
                        sb.Append(']');
                        czy_otwarto = false;
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }


            // Every # becomes a single quote, so #...# delimiters turn into quoted strings.
            sb.Replace("#", "'");
            // Order matters: these space and comma forms run before the = forms, so a = True
            // becomes a =1 because the space is consumed first, and the later = True rule then
            // finds nothing.
            sb.Replace(" True", "1");
            sb.Replace(",True", ",1");
            sb.Replace(" False", "0");
            sb.Replace(",False", ",0");
            // Quoted boolean text becomes the bare number, e.g. ='True' gives =1.
            sb.Replace("'True'", "1");
            sb.Replace("'False'", "0");

            sb.Replace("=True", "=1");
            sb.Replace("=False", "=0");

            sb.Replace("= True", "= 1");
            sb.Replace("= False", "= 0");

            // delete * from becomes delete followed by two spaces and from; only the all-lower and
            // all-upper spellings are matched.
            sb.Replace("delete *", "delete ");
            sb.Replace("DELETE *", "DELETE ");

            // CInt on IdFaktury becomes CAST(IdFaktury AS INT); the qualified forms below drop the
            // table prefix, leaving a bare IdFaktury.
            sb.Replace("CInt(IdFaktury)", "CAST(IdFaktury AS INT)");
            sb.Replace("cint(IdFaktury)", "CAST(IdFaktury AS INT)");
            sb.Replace("CINT(IdFaktury)", "CAST(IdFaktury AS INT)");


            sb.Replace("CInt(`IdFaktury`)", "CAST(IdFaktury AS INT)");
            sb.Replace("cint(`IdFaktury`)", "CAST(IdFaktury AS INT)");
            sb.Replace("CINT(`IdFaktury`)", "CAST(IdFaktury AS INT)");

            sb.Replace("CInt([sprzedane].IdFaktury)", "CAST(IdFaktury AS INT)");
            sb.Replace("CInt([Sprzedane].IdFaktury)", "CAST(IdFaktury AS INT)");
            sb.Replace("CInt([Sprzedane].[IdFaktury])", "CAST(IdFaktury AS INT)");
            sb.Replace("CInt(sprzedane.[IdFaktury])", "CAST(IdFaktury AS INT)");
            return sb.ToString();
        }
        /// <summary>
        /// Returns the query unchanged when no table names are loaded, e.g. before Connect.
        /// </summary>
        public String SetTablesNames(String query)
        {
            string q = query;
            foreach (string table in tables)
            {
                // A query using only the lowercase name is qualified too.
                if (q.Contains(table) || q.Contains(table.ToLower()))
                    q = replaceAllPerms(q, table);
            }
            return q;
            
        }
	    private string replaceAllPerms(String query, string tableName)
	    {
		    string output = query;
		    // A table named magazyn, in any letter case, is never qualified.
		    if(tableName.ToLower()=="magazyn") return output;

		    // Each pattern needs a delimiter on both sides: a space, comma or parenthesis before,
		    // and a space, comma, parenthesis or dot after. A name inside a longer word or already
		    // in brackets is therefore left alone. Only the stored spelling and its all-lowercase
		    // form are matched, and the output always uses the stored spelling. With prefixes
		    // [hotel]. and [dbo]., from Rooms where becomes from [hotel].[dbo].[Rooms] where.
		    output = output.Replace(" "+tableName+" "      , " "+databaseName+dboName+"["+tableName+"] ")  ;
		    output = output.Replace(" "+tableName.ToLower()+" "      , " "+databaseName+dboName+"["+tableName+"] ")  ;
		    output = output.Replace(" `"+tableName+"` "    , " "+databaseName+dboName+"["+tableName+"] ")  ;
		    output = output.Replace(" `"+tableName.ToLower()+"` "    , " "+databaseName+dboName+"["+tableName+"] ")  ;
		    output = output.Replace(" "+tableName+","      , " "+databaseName+dboName+"["+tableName+"],")  ;
		    output = output.Replace(" "+tableName.ToLower()+","      , " "+databaseName+dboName+"["+tableName+"],")  ;
		    output = output.Replace(" `"+tableName+"`,"    , " "+databaseName+dboName+"["+tableName+"],")  ;
		    output = output.Replace(" `"+tableName.ToLower()+"`,"    , " "+databaseName+dboName+"["+tableName+"],")  ;

		    output = output.Replace(","+tableName+" "      , ","+databaseName+dboName+"["+tableName+"] ")  ;
		    output = output.Replace(","+tableName.ToLower()+" "      , ","+databaseName+dboName+"["+tableName+"] ")  ;
		    output = output.Replace(",`"+tableName+"` "    , ","+databaseName+dboName+"["+tableName+"] ")  ;
		    output = output.Replace(",`"+tableName.ToLower()+"` "    , ","+databaseName+dboName+"["+tableName+"] ")  ;
		    output = output.Replace(","+tableName+","      , ","+databaseName+dboName+"["+tableName+"],")  ;
		    output = output.Replace(","+tableName.ToLower()+","      , ","+databaseName+dboName+"["+tableName+"],")  ;
		    output = output.Replace(",`"+tableName+"`,"    , ","+databaseName+dboName+"["+tableName+"],")  ;
		    output = output.Replace(",`"+tableName.ToLower()+"`,"    , ","+databaseName+dboName+"["+tableName+"],")  ;

		    output = output.Replace("("+tableName+")"      , "("+databaseName+dboName+"["+tableName+"])")  ;
		    output = output.Replace("("+tableName.ToLower()+")"      , "("+databaseName+dboName+"["+tableName+"])")  ;
		    output = output.Replace("(`"+tableName+"`)"    , "("+databaseName+dboName+"["+tableName+"])")  ;
		    output = output.Replace("(`"+tableName.ToLower()+"`)"    , "("+databaseName+dboName+"["+tableName+"])")  ;
		    output = output.Replace("("+tableName+","      , "("+databaseName+dboName+"["+tableName+"],")  ;
		    output = output.Replace("("+tableName.ToLower()+","      , "("+databaseName+dboName+"["+tableName+"],")  ;
		    output = output.Replace("(`"+tableName+"`,"    , "("+databaseName+dboName+"["+tableName+"],")  ;
		    output = output.Replace("(`"+tableName.ToLower()+"`,"    , "("+databaseName+dboName+"["+tableName+"],")  ;
		    output = output.Replace(","+tableName+")"      , ","+databaseName+dboName+"["+tableName+"])")  ;
		    output = output.Replace(","+tableName.ToLower()+")"      , ","+databaseName+dboName+"["+tableName+"])")  ;
		    output = output.Replace(",`"+tableName+"`)"    , ","+databaseName+dboName+"["+tableName+"])")  ;
		    output = output.Replace(",`"+tableName.ToLower()+"`)"    , ","+databaseName+dboName+"["+tableName+"])")  ;

		    // A trailing dot catches column references, e.g. select Rooms.Id becomes select
		    // [hotel].[dbo].[Rooms].Id.
		    output = output.Replace(" "+tableName+"."      , " "+databaseName+dboName+"["+tableName+"].")  ;
		    output = output.Replace(" "+tableName.ToLower()+"."      , " "+databaseName+dboName+"["+tableName+"].")  ;
		    output = output.Replace(" `"+tableName+"`."    , " "+databaseName+dboName+"["+tableName+"].")  ;
		    output = output.Replace(" `"+tableName.ToLower()+"`."    , " "+databaseName+dboName+"["+tableName+"].")  ;
		    output = output.Replace(","+tableName+"."      , ","+databaseName+dboName+"["+tableName+"].")  ;
		    output = output.Replace(","+tableName.ToLower()+"."      , ","+databaseName+dboName+"["+tableName+"].")  ;
		    output = output.Replace(",`"+tableName+"`."    , ","+databaseName+dboName+"["+tableName+"].")  ;
		    output = output.Replace(",`"+tableName.ToLower()+"`."    , ","+databaseName+dboName+"["+tableName+"].")  ;

		    output = output.Replace("("+tableName+"."      , "("+databaseName+dboName+"["+tableName+"].")  ;
		    output = output.Replace("("+tableName.ToLower()+"."      , "("+databaseName+dboName+"["+tableName+"].")  ;
		    output = output.Replace("(`"+tableName+"`."    , "("+databaseName+dboName+"["+tableName+"].")  ;
		    output = output.Replace("(`"+tableName.ToLower()+"`."    , "("+databaseName+dboName+"["+tableName+"].")  ;

		    // A name at the very end has no trailing delimiter, so it is handled separately after
		    // a space or comma, in either case.
		    if(output.Substring(output.Length-tableName.Length-1,tableName.Length+1)==" "+tableName)
			    output = output.Remove(output.Length-tableName.Length,tableName.Length)+databaseName+dboName+"["+tableName+"]";
		    else if(output.Substring(output.Length-tableName.Length-1,tableName.Length+1)=="," + tableName)
			    output = output.Remove(output.Length-tableName.Length,tableName.Length)+databaseName+dboName+"["+tableName+"]";
		    else if(output.Substring(output.Length-tableName.Length-1,tableName.Length+1)==" "+tableName.ToLower()
			    || output.Substring(output.Length-tableName.Length-1,tableName.Length+1)=="," + tableName.ToLower())
			    output = output.Remove(output.Length-tableName.Length,tableName.Length)+databaseName+dboName+"["+tableName+"]";

		    return output;
	    }
	    /// <summary>
	    /// Returns Version.CompareTo of the assembly version against the stored one: positive when
	    /// the program is newer, zero when equal, negative when older. A stored value that Version
	    /// cannot parse throws here.
	    /// </summary>
	    public int CompareProgramVersionToDatabase()
	    {
	        Version programVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
	        string databaseVersion = "1.0.0.0";



            // The empty result GetParameter gives on a missing row or a failure keeps the default above.
            string storedVersion = GetParameter(null, "databaseVersion");
            if (storedVersion != "") databaseVersion = storedVersion;
		    Version dbVersion = new Version(databaseVersion);
		    return programVersion.CompareTo(dbVersion);
	    }
        /// <summary>
        /// Writes through an UPDATE only, so nothing is stored if the Parameters table has no
        /// databaseVersion row.
        /// </summary>
        public void SetDatabaseProgramVersion()
        {
            Version programVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            SetParameter(null, "databaseVersion", programVersion.ToString());
        }
        /// <summary>
        /// If several rows share the name, the last one read wins; a database NULL reads as an
        /// empty string, and any query failure also returns empty.
        /// </summary>
        public String GetParameter(DbTransaction t,String name)
        {
            String output = "";

            try
            {
                DataTable dt = Query("select `Parametr` from `Parameters` where `Nazwa_parametru`='" + EscapeLiteral(name) + "'", t).Tables[0];

                foreach (DataRow row in dt.Rows)
                {
                    output = row["Parametr"].ToString();
                }
            }
            catch (Exception)
            {
            }
            return output;
        }
        public void SetParameter(DbTransaction t,String name,String par)
        {
            // Quotes in both values are doubled before concatenation, e.g. it's is written as
            // it''s; errors propagate to the caller.
            Exec("update `Parameters` set `Parametr`='" + EscapeLiteral(par) + "' where `Nazwa_parametru`='" + EscapeLiteral(name) + "'", t);
        }
        private static string EscapeLiteral(string value)
        {
            // A null value stays null, and string concatenation then puts nothing between the
            // quotes.
            if (value == null) return value;
            return value.Replace("'", "''");
        }
    }
}
