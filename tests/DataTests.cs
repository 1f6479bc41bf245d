/*
 * Runs the Connection class against a live database through the "ODBC" engine. xUnit builds a new
 * instance for each test, so each test gets its own table, created in the constructor and dropped
 * in Dispose. The tests cover commands with {name} placeholders filled from CreateParameters, the
 * query helpers, row counting, nested open and close, a transaction rolled back, and the exception
 * each misuse raises. Engine descriptions are looked up by name or by connection type and survive
 * binary serialization, and SqlAnyType wraps SqlTypes values so they can be compared.
 */
using System;
using System.Data;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
    /// <summary>
    /// Database access through the "ODBC" engine; SYSADEX_ODBC holds the connection string
    /// (.ci/run points it at the PostgreSQL server on 127.0.0.1).
    /// </summary>
    public class ConnectionTests : IDisposable
    {
        private readonly Connection ioConnection;
        /// <summary>
        /// A random eight-hex-digit suffix keeps tables of different test instances or runs from
        /// clashing.
        /// </summary>
        private readonly string isTable = "people_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ConnectionTests()
        {
            ioConnection = new Connection("ODBC");
            // Without the environment variable the local PostgreSQL connection string is used.
            ioConnection.ConnectionString = Environment.GetEnvironmentVariable("SYSADEX_ODBC")
                ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=sysadex;Uid=sysadex;Pwd=sysadex";
            ioConnection.Open();
            ioConnection.ExecSql("CREATE TABLE " + isTable + " (id integer, name varchar(40), score numeric(6,2))");
        }

        public void Dispose()
        {
            ioConnection.ExecSql("DROP TABLE " + isTable);
            ioConnection.ForceClose();
        }

        [Fact]
        public void RunsParameterisedCommandsAndQueries()
        {
            // Each INSERT must report one affected row; CreateParameters takes name and value in
            // alternating pairs that match the {id}, {name} and {score} placeholders.
            foreach (var row in new object[][] { new object[] { 1, "Ana", 9.5m }, new object[] { 2, "Bia", 7m }, new object[] { 3, "Caio", 8.25m } })
                Assert.Equal(1, ioConnection.ExecSql("INSERT INTO " + isTable + " (id, name, score) VALUES ({id}, {name}, {score})",
                    ioConnection.CreateParameters("id", row[0], "name", row[1], "score", row[2])));

            DataSet set = ioConnection.LoadDataSet("SELECT name FROM " + isTable + " ORDER BY id");
            Assert.Equal(3, set.Tables[0].Rows.Count);
            Assert.Equal("Ana", set.Tables[0].Rows[0]["name"]);

            var first = ioConnection.SelectFirst("SELECT id, name FROM " + isTable + " WHERE name = {name}", ioConnection.CreateParameters("name", "Bia"));
            Assert.Equal(2, Convert.ToInt32(first["id"]));
            Assert.Equal(3, ioConnection.SelectAll("SELECT * FROM " + isTable).Count);
            // Scores above 7.5 are 9.5 and 8.25, so two rows.
            Assert.Equal(2, ioConnection.LoadSql("SELECT id FROM " + isTable + " WHERE score > {min}", ioConnection.CreateParameters("min", 7.5m)).Count);
            // CountSql counts the rows the query would return; here ids 2 and 3, with the ORDER BY
            // kept in the text.
            Assert.Equal(2, ioConnection.CountSql("SELECT id FROM " + isTable + " WHERE id > 1 ORDER BY id"));
            // Lowercase keywords and a placeholder are counted as well: only Caio has id above 1
            // and that name.
            Assert.Equal(1, ioConnection.CountSql("select * from " + isTable + " where name = 'Caio' and id > {min} order by id", ioConnection.CreateParameters("min", 1)));
            // A subquery in the select list still counts the outer rows, ids 2 and 3.
            Assert.Equal(2, ioConnection.CountSql("SELECT id, (SELECT MAX(score) FROM " + isTable + ") AS best FROM " + isTable + " WHERE id > 1"));

            string name;
            // SelectInto puts the first column of the first row into the out variable, typed by
            // that variable, and returns true when a row was found.
            Assert.True(ioConnection.SelectInto("SELECT name FROM " + isTable + " WHERE id = {id}", ioConnection.CreateParameters("id", 3), out name));
            Assert.Equal("Caio", name);
            decimal score;
            Assert.True(ioConnection.SelectInto("SELECT score FROM " + isTable + " WHERE id = 1", out score));
            Assert.Equal(9.5m, score);

            // The literal in single quotes holds a double quote; the {id} placeholder after it
            // must still be converted.
            using (IDataReader reader = ioConnection.OpenSql("SELECT name FROM " + isTable + " WHERE name <> 'it\"s' AND id = {id}", ioConnection.CreateParameters("id", 1)))
            {
                Assert.True(reader.Read());
                Assert.Equal("Ana", reader.GetString(0));
            }
        }

        [Fact]
        public void NestsOpenAndCloseAndRollsBackTransactions()
        {
            // A second Open on the already open connection is matched by this Close, so the
            // connection stays open: opens and closes nest.
            ioConnection.Open();
            ioConnection.Close();
            Assert.Equal(ConnectionState.Open, ioConnection.State);

            ioConnection.BeginTransaction();
            ioConnection.ExecSql("INSERT INTO " + isTable + " (id, name) VALUES (9, 'Temp')");
            Assert.Equal(1, ioConnection.CountSql("SELECT id FROM " + isTable));
            ioConnection.Rollback();
            Assert.Equal(0, ioConnection.CountSql("SELECT id FROM " + isTable));

            // With the transaction rolled back there is none to commit.
            Assert.Throws<ConnectionException>(() => ioConnection.Commit());
            // The connection string cannot be changed while the connection is open.
            Assert.Throws<ConnectionException>(() => ioConnection.ConnectionString = "Server=x");
            // A query with no rows makes SelectInto throw RecordNotFoundException instead of
            // returning false.
            Assert.Throws<RecordNotFoundException>(() => { object o; ioConnection.SelectInto("SELECT id FROM " + isTable, null, out o); });
            var missing = Assert.Throws<ConnectionException>(() => ioConnection.ExecSql("DELETE FROM " + isTable + " WHERE id = {id}", ioConnection.CreateParameters("other", 1)));
            // The message names the placeholder, id, that no given parameter matched.
            Assert.Equal("O parâmetro id não foi informado.", missing.Message);
            // A name without its value, an odd argument count, is refused.
            Assert.Throws<ConnectionException>(() => ioConnection.CreateParameters("id"));
            // The ODBC engine refuses to count this query, which has no FROM clause, with
            // ConnectionException.
            Assert.Throws<ConnectionException>(() => ioConnection.CountSql("SELECT 1"));
        }

        [Fact]
        public void EnginesAreRegisteredByNameAndUnknownOnesRefused()
        {
            // The OleDb engine marks parameters with a positional "?".
            Assert.Equal("?", Connection.GetDBMSInfo("OleDb").ParameterPrefix);
            var stream = new System.IO.MemoryStream();
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Serialize(stream, Connection.GetDBMSInfo("ODBC"));
            stream.Position = 0;
            // The ODBC description is round-tripped through BinaryFormatter; the copy still
            // creates parameters and rewrites "{id}" to the positional "?".
            var copy = (DBMSInfo)formatter.Deserialize(stream);
            IDataParameter[] parameters = { copy.CreateParameter("id", 1) };
            Assert.Equal("id = ?", copy.ConvertSqlParameters("id = {id}", ref parameters));
            // Engines can also be found by the type of their connection class.
            Assert.NotNull(Connection.GetDBMSInfo(typeof(System.Data.SqlClient.SqlConnection)));
            // An engine name that is not registered is refused when the Connection is built.
            Assert.Throws<ConnectionException>(() => new Connection("Oracle"));
        }
    }

    public class SqlAnyTypeTests
    {
        [Fact]
        public void WrapsSqlValuesAndComparesThem()
        {
            var one = new SqlAnyType(new System.Data.SqlTypes.SqlInt32(1));
            var two = new SqlAnyType(new System.Data.SqlTypes.SqlInt32(2));
            Assert.True(((IComparable)one).CompareTo(two) < 0);
            Assert.True(one.Equals(new System.Data.SqlTypes.SqlInt32(1)));
            // A plain int is not a SqlTypes value, so the constructor throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new SqlAnyType(5));
        }
    }
}
