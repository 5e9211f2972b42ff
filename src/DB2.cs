/*
 * Keeps one shared Jet OLE DB connection, opened on a file path by Connect and reached through
 * Handle, and runs text queries, scalars and non-queries on it with an optional transaction.
 * Handle is null until Connect has run. Static helpers turn typed numbers into invariant decimal
 * strings and dates into year-month-day strings for building SQL text.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

namespace mOsp2To3
{
	public class DB2
	{
        // Read from the caller's App.config (appSettings, key AdminPassword), not kept in the assembly.
        public static readonly string AdminPassword = System.Configuration.ConfigurationManager.AppSettings["AdminPassword"];

		public static string Logged = "admin";
		/// <summary>
		/// Leading # digits are optional and 0.0000 forces four decimals, so 12.5 formats as
		/// 12.5000; the short format below gives 12.50.
		/// </summary>
		public static string currencyFormat = "##############0.0000";
        public static string shortCurrencyFormat = "##############0.00";
		private static DB2 thisdb;


		private OleDbConnection db = null;
        private DB2(string name)
        {
            db = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + name);
            db.Open();
        }

        public object QueryScalar(string query, OleDbTransaction t)
        {
            OleDbCommand com = new OleDbCommand(query, db);
            com.Transaction = t;
            return com.ExecuteScalar();
        }

        public DataSet Query(string query)
        {
            return Query(query, null);
        }

        /// <summary>
        /// A null transaction runs the query outside any transaction; any failure, including a
        /// syntax error, is swallowed and returns null, so callers must check the result.
        /// </summary>
        public DataSet Query(string query, OleDbTransaction t)
        {
            try
            {
                OleDbCommand com = new OleDbCommand(query, db);
                com.Transaction = t;

                OleDbDataAdapter da = new OleDbDataAdapter(com);
                DataSet s = new DataSet();
                da.Fill(s);

                return s;
            }
            catch(Exception) { }

            return null;
        }

		public static void Error (Exception e)
		{
			MessageBox.Show("Operacja nie powiodła się: " + e.Message);
		}

        public int Exec(string query)
        {
            return Exec(query, null);
        }

        public int Exec(string query, OleDbTransaction t)
        {
            OleDbCommand com = new OleDbCommand(query, db);
            com.Transaction = t;
            return com.ExecuteNonQuery();
        }

		/// <summary>
		/// Closes the previous connection before opening the new one; if the new file cannot be
		/// opened, the exception from the constructor propagates and thisdb still holds the old,
		/// closed instance.
		/// </summary>
		public static void Connect(string file)
		{
			if (thisdb != null) thisdb.Connection.Close();

			thisdb = new DB2(file);
		}

		/// <summary>
		/// Closes the connection but keeps the instance, so Handle still returns it afterwards.
		/// </summary>
		public static void Close()
		{
			if (thisdb != null) thisdb.Connection.Close();
		}

		public static DB2 Handle
		{
			get { return thisdb; }
		}

        #region Object properies

        public OleDbTransaction BeginTransaction()
        {
            return db.BeginTransaction();
        }

        public OleDbConnection Connection
        {
            get { return db; }
        }

        public OleDbCommand NewCommand(string q)
        {
            OleDbCommand c = new OleDbCommand(q);
            c.Connection = db;

            return c;
        }
        
        #endregion

		/// <summary>
		/// Tries the current culture, then with commas turned into dots, then with dots turned into
		/// commas; if all three fail the result is 0. The value is written with the invariant
		/// culture, so a fractional value uses a dot, e.g. 2.5m gives 2.5.
		/// </summary>
		public static string MakeDbNumberCatchException(string s)
		{
			decimal n = 0;
			bool error = false;

			try { n = Convert.ToDecimal(s); }
			catch (Exception) { error = true; }

			if (error) {
				error = false;
				try { n = Convert.ToDecimal(s.Replace(',', '.')); }
				catch (Exception) { error = true; }

				if (error) {
					try { n = Convert.ToDecimal(s.Replace('.', ',')); }
					catch (Exception) { }
				}
			}

			return n.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
		}
		
		/// <summary>
		/// Same conversion as MakeDbNumberCatchException, but dots are turned into commas first,
		/// and a value that none of the three attempts accepts throws a bare Exception instead of
		/// becoming 0.
		/// </summary>
		public static string MakeDbNumber(string s)
		{
			decimal n = 0;
			bool error = false;

			try { n = Convert.ToDecimal(s); }
			catch (Exception) { error = true; }

			if (error) {
				error = false;
				try { n = Convert.ToDecimal(s.Replace('.', ',')); }
				catch (Exception) { error = true; }

				if (error) {
					try { n = Convert.ToDecimal(s.Replace(',', '.')); }
					catch (Exception) { throw new Exception(); }
				}
			}

			return n.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Month and day are not zero-padded, so month three is written as 3.
		/// </summary>
		public static string ToUDateString(DateTime dt)
		{
			return dt.Year.ToString() + "-" + dt.Month + "-" + dt.Day.ToString();
		}

		public static string ToUDateTimeString(DateTime dt)
		{
			return
				dt.Year.ToString() + "-" +
				dt.Month + "-" +
				dt.Day.ToString() + " " +
				dt.Hour + ":" +
				dt.Minute + ":" +
				dt.Second;
		}

		/// <summary>
		/// Uses slashes and drops the seconds, unlike ToUDateTimeString.
		/// </summary>
		public static string ToUDateTimeStringR(DateTime dt)
		{
			return
				dt.Year.ToString() + "/" +
				dt.Month + "/" +
				dt.Day.ToString() + " " +
				dt.Hour.ToString() + ":" +
				dt.Minute.ToString();
		}

    }
}
