/*
 * Exercise the shared DB2 connection over temporary files. Committed inserts are read back through
 * Query and QueryScalar, while a rolled-back insert leaves no row. Query gives null for a missing
 * table, and a second Connect leaves the earlier handle unusable. Dispose closes the shared
 * connection before deleting both files.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace mOsp2To3.Tests
{
    /// <summary>
    /// On Linux the Access file is a SQLite file (stubs/OleDb.cs). The stand-in's OleDb types share
    /// their names with System.Data's, so the tests hold them in var.
    /// </summary>
    public class DB2Tests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();
        private readonly string other = Path.GetTempFileName();

        public void Dispose()
        {
            DB2.Close();
            File.Delete(file);
            File.Delete(other);
        }

        [Fact]
        public void CommittedRowsAreReadBackAndRolledBackRowsAreGone()
        {
            DB2.Connect(file);
            DB2.Handle.Exec("create table `Pokoje` (`Id` integer, `Nazwa` text)");
            var t = DB2.Handle.BeginTransaction();
            // Exec gives the affected-row count, so one statement that inserts two rows gives 2.
            Assert.Equal(2, DB2.Handle.Exec("insert into `Pokoje` values (1, 'A'), (2, 'B')", t));
            t.Commit();
            var r = DB2.Handle.BeginTransaction();
            DB2.Handle.Exec("insert into `Pokoje` values (3, 'C')", r);
            r.Rollback();

            DataSet s = DB2.Handle.Query("select `Nazwa` from `Pokoje` order by `Id`");
            Assert.Equal(2, s.Tables[0].Rows.Count);
            Assert.Equal("B", s.Tables[0].Rows[1]["Nazwa"]);
            // SQLite returns count(*) as a long, hence 2L rather than 2.
            Assert.Equal(2L, DB2.Handle.QueryScalar("select count(*) from `Pokoje`", null));
        }

        [Fact]
        public void FailedQueryGivesNullAndConnectReplacesTheSharedConnection()
        {
            DB2.Connect(file);
            Assert.Null(DB2.Handle.Query("select * from `Brak`"));
            DB2 first = DB2.Handle;

            DB2.Connect(other);
            // After Connect with the other file, the old handle throws on use, so Connect does not
            // leave the previous connection working.
            Assert.ThrowsAny<Exception>(() => first.Exec("create table `A` (`x` integer)"));
            DB2.Handle.Exec("create table `B` (`x` integer)");
            var c = DB2.Handle.NewCommand("select count(*) from `B`");
            Assert.Equal(0L, c.ExecuteScalar());
        }
    }
}
