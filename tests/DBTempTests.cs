using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace mOsp2To3.Tests
{
    /// <summary>
    /// SQL Server is the stand-in of stubs/SqlServer.cs, registered in App.config as
    /// Stubs.SqlServer over a temporary SQLite file.
    /// </summary>
    public class DBTempTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();
        private readonly DBTemp db = new DBTemp();

        public void Dispose()
        {
            db.Close();
            File.Delete(file);
        }

        /// <summary>
        /// Runs the install script, then connects again so that the new tables are known.
        /// </summary>
        private void Install(string script)
        {
            Assert.True(db.Connect("Stubs.SqlServer", "[hotel].", "Data Source=" + file));
            db.ExecInstallScript(script);
            Assert.True(db.Connect("Stubs.SqlServer", "[hotel].", "Data Source=" + file));
        }

        [Fact]
        public void InstallScriptRunsEachStatementAndConnectReadsTheTables()
        {
            // The script mixes blank lines with an empty statement between semicolons, and both
            // inserts still land, giving a count of 2.
            Install("create table Pokoje (Id integer);\n\ninsert into Pokoje values (1);  ;\ninsert into Pokoje values (2)");

            Assert.Equal(2L, db.QueryScalar("select count(*) from Pokoje", null));
            Assert.Equal("select * from [hotel].[main].[Pokoje]", db.SetTablesNames("select * from Pokoje"));
        }

        [Fact]
        public void ConnectFailureShowsMessageAndGivesFalse()
        {
            string text;
            bool connected = true;
            HelperTests.Answer(() =>
            {
                // The directory does not exist, so opening the SQLite file fails. Connect shows
                // the message box, which Answer closes with OK, and gives false.
                connected = db.Connect("Stubs.SqlServer", "[hotel].", "Data Source=/brak/katalogu/baza.db");
                return DialogResult.None;
            }, DialogResult.OK, out text);

            Assert.False(connected);
            Assert.Equal("Wystąpił problem z połączeniem do bazy danych", text);
        }

        [Fact]
        public void AccessSqlRunsInTransaction()
        {
            Install("create table Faktury (Id integer, Zaplacona integer, Data text, IdFaktury text)");
            DbTransaction t = db.BeginTransaction();
            db.Exec("insert into `Faktury` values (1,True,#2026-3-7#,'9')", t);
            db.Exec("insert into Faktury values (2, False, #2026-3-8#, '10')", t);
            DbParameter id = db.CreateParameter();
            id.ParameterName = "@id";
            id.Value = 3;
            DbParameter number = db.CreateParameter();
            number.ParameterName = "@nr";
            number.Value = "11";
            Assert.Equal(1, db.ExecWithParameters("insert into Faktury values (@id, True, #2026-3-7#, @nr)", t, new List<DbParameter> { id, number }));
            // delete * is Access syntax that becomes delete from, and only row 2 has Zaplacona
            // False, so exactly 1 row goes.
            Assert.Equal(1, db.Exec("delete * from Faktury where Zaplacona=False", t));
            t.Commit();

            DataSet s = db.Query("select `Id` from `Faktury` where Data = #2026-3-7# order by Id");
            Assert.Equal(2, s.Tables[0].Rows.Count);
            // CInt becomes CAST(... AS INT), so the text ids 9 and 11 compare as numbers and the
            // maximum is 11, where a text maximum would be 9.
            Assert.Equal(11L, db.QueryScalar("select max(CInt(IdFaktury)) from Faktury", null));
            DataSet a = new DataSet();
            db.QueryAdapter("select * from Faktury where Zaplacona= True", null).Fill(a);
            Assert.Equal(2, a.Tables[0].Rows.Count);
        }

        [Fact]
        public void TranslationRules()
        {
            Install("create table Pokoje (Id integer);\ncreate table Goscie (Id integer);\ncreate table Magazyn (Id integer)");
            string p = "[hotel].[main].[Pokoje]";
            string g = "[hotel].[main].[Goscie]";

            Assert.Equal("select * from " + p + "," + g, db.SetTablesNames("select * from Pokoje,Goscie"));
            Assert.Equal("select " + p + ".Id from " + p + " where Id=1", db.SetTablesNames("select pokoje.Id from pokoje where Id=1"));
            Assert.Equal("select count(*) from (" + p + ")", db.SetTablesNames("select count(*) from (`Pokoje`)"));
            Assert.Equal("select * from " + g + "," + p, db.SetTablesNames("select * from goscie,pokoje"));
            Assert.Equal("select * from Magazyn", db.SetTablesNames("select * from Magazyn"));
            Assert.Equal("select * from PokojeTypy", db.SetTablesNames("select * from PokojeTypy"));

            // AccessToMsSql qualifies no tables. Backticks become brackets, True and False become
            // 1 and 0 even inside quotes, and a #-delimited value becomes a quoted string.
            Assert.Equal("select [Id] from T where A=1 and B=0 and C=1 and D='2026-3-7'",
                db.AccessToMsSql("select `Id` from T where A=True and B= False and C='True' and D=#2026-3-7#"));
            // delete * becomes delete with a doubled space, and CInt(x) becomes CAST(x AS INT).
            Assert.Equal("delete  from T where Id=CAST(IdFaktury AS INT)", db.AccessToMsSql("delete * from T where Id=CInt(IdFaktury)"));
        }

        [Fact]
        public void ParametersAreReadAndUpdatedOnly()
        {
            Install("create table Parameters (Nazwa_parametru text, Parametr text);\ninsert into Parameters values ('firma', 'x')");

            db.SetParameter(null, "firma", "O'Brien");
            Assert.Equal("O'Brien", db.GetParameter(null, "firma"));
            // A missing name reads as an empty string, and setting it inserts nothing, so the
            // count stays 1.
            Assert.Equal("", db.GetParameter(null, "brak"));
            db.SetParameter(null, "brak", "1");
            Assert.Equal(1L, db.QueryScalar("select count(*) from Parameters", null));
        }

        [Fact]
        public void ProgramVersionIsComparedWithTheStoredOne()
        {
            Install("create table Parameters (Nazwa_parametru text, Parametr text);\ninsert into Parameters values ('databaseVersion', '0.9')");

            // The test expects the assembly version to be above the stored 0.9, so the result is
            // positive. SetDatabaseProgramVersion then stores the current version, and the
            // comparison gives 0.
            Assert.True(db.CompareProgramVersionToDatabase() > 0);
            db.SetDatabaseProgramVersion();
            Assert.Equal(0, db.CompareProgramVersionToDatabase());
            db.Exec("delete * from Parameters");
            // With no stored row, the program version is compared with 1.0.0.0.
            Assert.Equal(typeof(DBTemp).Assembly.GetName().Version.CompareTo(new Version("1.0.0.0")), db.CompareProgramVersionToDatabase());
        }
    }
}
