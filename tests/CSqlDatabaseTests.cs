/*
 * Exercises CSqlDatabase against the SQL Server named by SQLSERVER_CONNECTION. Each test instance
 * connects its own CSqlDatabase, creates a uniquely named table in the constructor, and disposes
 * the connection in Dispose. The tests cover plain and parameterized statements, caller-held
 * transactions, stored procedures with output parameters, parameter log text, failure results, and
 * reconnects. For the reconnect tests the private Relay class passes TCP traffic between the
 * library and the server, so a test can drop the session or cut a reply partway through.
 * LogCapture is drained before a failing call, so the later log check sees only that call's
 * messages.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SystemCore.Tests
{
    /// <summary>
    /// CSqlDatabase against the SQL Server stand-in (stubs/sqlserver) that test.sh starts and names in
    /// SQLSERVER_CONNECTION.
    /// </summary>
    public class CSqlDatabaseTests : IDisposable
    {
        /// <summary>
        /// Read once for the type; it is null when the tests are not run through test.sh, and the
        /// constructor's first assert reports that case.
        /// </summary>
        private static readonly string connectionString = Environment.GetEnvironmentVariable("SQLSERVER_CONNECTION");
        /// <summary>
        /// A short reconnect interval keeps the retry waits in the failure tests brief.
        /// </summary>
        private readonly CSqlDatabase db = new CSqlDatabase { ReconnectInterval = 50 };
        /// <summary>
        /// The first 8 hex characters of a GUID give each test instance its own 9-character table
        /// name, so tests sharing the database never see each other's rows.
        /// </summary>
        private readonly string table = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public CSqlDatabaseTests()
        {
            // The guard runs before Connect, so a missing variable shows the hint instead of a
            // connection error.
            Assert.False(string.IsNullOrEmpty(connectionString), "Run the tests through test.sh, which starts the SQL Server stand-in.");
            Assert.True(db.Connect(connectionString));
            // ExecuteSql answers with a CValueMessage<bool>, and Value is the success flag that
            // every test asserts.
            Assert.True(db.ExecuteSql("CREATE TABLE " + table + " (id INT, name NVARCHAR(50), price FLOAT)").Value);
        }

        public void Dispose()
        {
            db.Dispose();
        }

        private static SqlParameter[] Row(int id, string name, double price)
        {
            return new[]
            {
                CSqlDatabase.GetSqlParameter("@id", SqlDbType.Int, id),
                CSqlDatabase.GetSqlParameter("@name", SqlDbType.NVarChar, name, 50),
                CSqlDatabase.GetSqlParameter("@price", SqlDbType.Float, price),
            };
        }

        private int Count()
        {
            // COUNT(*) comes back as a single cell that is converted here, so Count does not
            // depend on the boxed type the reader produces.
            return Convert.ToInt32(db.SelectDataTableSql("SELECT COUNT(*) FROM " + table).Rows[0][0]);
        }

        [Fact]
        public void RowsAreWrittenAndSelected()
        {
            Assert.True(db.IsConnected);
            // A second Connect on an instance that is already connected must still report true.
            Assert.True(db.Connect(connectionString));
            Assert.True(db.ExecuteSql("INSERT INTO " + table + " VALUES (@id, @name, @price)", Row(1, "pen", 1.5)).Value);
            Assert.True(db.ExecuteSql("INSERT INTO " + table + " VALUES (@id, @name, @price)", Row(2, "ink", 3)).Value);

            DataTable rows = db.SelectDataTableSql("SELECT id, name, price FROM " + table + " WHERE price > @min ORDER BY id",
                new[] { CSqlDatabase.GetSqlParameter("@min", SqlDbType.Float, 1.0) });
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal(typeof(int), rows.Columns["id"].DataType);
            // ItemArray equality checks CLR types as well as values: the int 3 passed for price
            // comes back as the double 3.0 because the column is FLOAT.
            Assert.Equal(new object[] { 2, "ink", 3.0 }, rows.Rows[1].ItemArray);

            // Two statements in one batch produce two tables in batch order, and @id applies only
            // to the first statement.
            DataSet both = db.SelectDataSetSql("SELECT name FROM " + table + " WHERE id = @id; SELECT COUNT(*) AS n FROM " + table,
                new[] { CSqlDatabase.GetSqlParameter("@id", SqlDbType.Int, 1) });
            Assert.Equal(2, both.Tables.Count);
            Assert.Equal("pen", both.Tables[0].Rows[0]["name"]);
            Assert.Equal(2, both.Tables[1].Rows[0]["n"]);

            // The check delegate sees the affected rows; false rolls the statement back.
            int seen = -1;
            // The two nulls leave parameters and transaction unset. The delegate's CValueMessage
            // becomes the call's result, message included. Count then shows that both rows
            // survived the refused DELETE.
            CValueMessage<bool> refused = db.ExecuteSql("DELETE FROM " + table, null, null,
                (sql, parameters, effectRows, state) => { seen = effectRows; return new CValueMessage<bool> { Value = false, Message = "kept" }; });
            Assert.False(refused.Value);
            Assert.Equal("kept", refused.Message);
            Assert.Equal(2, seen);
            Assert.Equal(2, Count());
        }

        [Fact]
        public void CallerTransactionsCommitAndRollBack()
        {
            // The caller owns this transaction: ExecuteSql takes it as the third argument, the
            // caller commits or rolls it back, and EndTransaction closes it.
            SqlTransaction kept = db.BeginTransaction();
            Assert.True(db.ExecuteSql("INSERT INTO " + table + " VALUES (@id, @name, @price)", Row(1, "a", 1), kept).Value);
            Assert.True(db.CommitTransaction(kept));
            Assert.True(db.EndTransaction(kept));
            Assert.Equal(1, Count());

            SqlTransaction dropped = db.BeginTransaction();
            Assert.True(db.ExecuteSql("INSERT INTO " + table + " VALUES (@id, @name, @price)", Row(2, "b", 2), dropped).Value);
            // Deleting the committed row 1 happens inside the rolled-back transaction too. The
            // rollback undoes both the insert of row 2 and this delete, so the count stays at
            // exactly 1.
            Assert.True(db.ExecuteSql("DELETE FROM " + table + " WHERE id = 1", null, dropped).Value);
            Assert.True(db.RollbackTransaction(dropped));
            Assert.True(db.EndTransaction(dropped));
            Assert.Equal(1, Count());

            // A null transaction gets false from all three calls instead of an exception.
            Assert.False(db.CommitTransaction(null));
            Assert.False(db.RollbackTransaction(null));
            Assert.False(db.EndTransaction(null));
        }

        [Fact]
        public void StoredProceduresWithOutputParameters()
        {
            // The procedure name is built from the table name, so it is unique for each test
            // instance as well.
            string procedure = "p" + table;
            // The body returns two result sets (names, then the total) and also sets @total as an
            // output parameter, so every call style can be checked against the same procedure.
            Assert.True(db.ExecuteSql("CREATE PROCEDURE " + procedure + " @min FLOAT, @total INT OUTPUT AS " +
                "SELECT name FROM " + table + " WHERE price >= @min ORDER BY name; " +
                "SELECT @total = COUNT(*) FROM " + table + " WHERE price >= @min; " +
                "SELECT @total AS total").Value);
            // These inserts are not asserted; the procedure calls below depend on the two prices 1
            // and 9.
            db.ExecuteSql("INSERT INTO " + table + " VALUES (@id, @name, @price)", Row(1, "cheap", 1));
            db.ExecuteSql("INSERT INTO " + table + " VALUES (@id, @name, @price)", Row(2, "dear", 9));

            // A fresh array for each call means each assert on call[1].Value reads the output of
            // its own call.
            Func<SqlParameter[]> parameters = () => new[]
            {
                CSqlDatabase.GetSqlParameter("@min", SqlDbType.Float, 0.5),
                CSqlDatabase.GetSqlParameter("@total", SqlDbType.Int, 0, 0, ParameterDirection.Output),
            };
            SqlParameter[] call = parameters();
            Assert.True(db.ExecuteStoredProcedure(procedure, call).Value);
            // Both rows have a price of at least 0.5, so the output parameter holds 2.
            Assert.Equal(2, call[1].Value);

            call = parameters();
            DataTable names = db.SelectDataTableStoredProcedure(procedure, call);
            Assert.Equal(new[] { "cheap", "dear" }, names.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.Equal(2, call[1].Value);

            call = parameters();
            // Raising @min to 5.0 leaves only "dear" (price 9), so both the second result table
            // and the output parameter report 1.
            call[0].Value = 5.0;
            DataSet sets = db.SelectDataSetStoredProcedure(procedure, call);
            Assert.Equal(2, sets.Tables.Count);
            Assert.Equal(1, sets.Tables[1].Rows[0]["total"]);
            Assert.Equal(1, call[1].Value);

            // Draining the log first means TookError sees only the error from the missing
            // procedure.
            LogCapture.Take();
            Assert.False(db.ExecuteStoredProcedure("missing_procedure", parameters()).Value);
            Assert.True(LogCapture.TookError());
        }

        [Fact]
        public void ParameterLogsForUseAndDeclare()
        {
            // The array holds a null entry, a null value and an output parameter, to check how
            // each one appears in the log text.
            SqlParameter[] parameters =
            {
                CSqlDatabase.GetSqlParameter("@name", SqlDbType.NVarChar, "x", 20),
                null,
                CSqlDatabase.GetSqlParameter<object>("@id", SqlDbType.Int, null),
                CSqlDatabase.GetSqlParameter("@out", SqlDbType.NVarChar, "", 10, ParameterDirection.Output),
            };
            // By default every parameter is written as name = quoted value, a null value as NULL,
            // and the null entry is skipped.
            Assert.Equal("@name = 'x', @id = NULL, @out = ''", CSqlDatabase.GetParameterLog(parameters));
            // With the second argument true, output parameters are written in call form, as @out =
            // @out OUTPUT.
            Assert.Equal("@name = 'x', @id = NULL, @out = @out OUTPUT", CSqlDatabase.GetParameterLog(parameters, true));
            // With the fourth argument true, only the output parameters produce DECLARE text, with
            // type and size such as NVarChar(10).
            Assert.Equal("DECLARE @out NVarChar(10)", CSqlDatabase.GetParameterLog(parameters, true, false, true));
            // With the third argument true, only output parameters are listed.
            Assert.Equal("@out = ''", CSqlDatabase.GetParameterLog(parameters, false, true));
            Assert.Equal(string.Empty, CSqlDatabase.GetParameterLog(null));
            // An empty parameter name yields null instead of a parameter.
            Assert.Null(CSqlDatabase.GetSqlParameter("", SqlDbType.Int, 1));
        }

        [Fact]
        public void BadStatementsAreAnsweredWithFalse()
        {
            LogCapture.Take();
            // A failing statement yields false and an ERROR line that carries the SQL text and the
            // exception type.
            Assert.False(db.ExecuteSql("INSERT INTO no_such_table VALUES (1)").Value);
            string[] logged = LogCapture.Take();
            Assert.Contains(logged, m => m.StartsWith("ERROR Execute SQL=INSERT INTO no_such_table") && m.Contains("SqlException"));
            // Select failures yield null instead of throwing, for a missing table and for
            // malformed SQL alike.
            Assert.Null(db.SelectDataTableSql("SELECT * FROM no_such_table"));
            Assert.Null(db.SelectDataSetSql("SELEC 1"));
            // Empty SQL and an empty procedure name are refused the same way.
            Assert.False(db.ExecuteSql("").Value);
            Assert.Null(db.SelectDataTableStoredProcedure("", null));
            // SQL errors leave the connection open, so they are not treated as a lost connection.
            Assert.True(db.IsConnected);
        }

        [Fact]
        public void NothingListeningGivesFalse()
        {
            // FreePort returns a port that was just released, so nothing is listening there;
            // ConnectTimeout of 2 limits each attempt.
            var builder = new SqlConnectionStringBuilder(connectionString) { DataSource = "127.0.0.1," + FreePort(), ConnectTimeout = 2 };
            // Two reconnects 10 apart keep this failure path quick.
            var dead = new CSqlDatabase { MaxReconnectCount = 2, ReconnectInterval = 10 };
            LogCapture.Take();
            Assert.False(dead.Connect(builder.ConnectionString));
            Assert.False(dead.IsConnected);
            Assert.Null(dead.BeginTransaction());
            Assert.False(dead.ExecuteSql("SELECT 1").Value);
            // The failed-open log line must not contain the text Password=x.
            Assert.Contains(LogCapture.Take(), m => m.StartsWith("ERROR Open SqlConnection failed") && !m.Contains("Password=x"));
            Assert.False(dead.Connect(""));
        }

        /// <summary>
        /// A relay of the test's own between the library and the stand-in; it can cut the stand-in's
        /// next reply once, after a number of bytes.
        /// </summary>
        private sealed class Relay
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which the constructor reads back after
            /// Start.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Both sockets of every relayed pair are kept so Stop can close them. A concurrent bag
            /// is used because the accept thread adds sockets while Stop may be enumerating them.
            /// </summary>
            private readonly System.Collections.Concurrent.ConcurrentBag<TcpClient> sockets = new System.Collections.Concurrent.ConcurrentBag<TcpClient>();
            /// <summary>
            /// -1 means no cut is pending; otherwise it holds the reply bytes still allowed
            /// through.
            /// </summary>
            private int cutAfter = -1;

            public Relay(SqlConnectionStringBuilder target)
            {
                // The target's DataSource must be in "host,port" form, because the port part is
                // parsed with int.Parse.
                string[] hostPort = target.DataSource.Split(',');
                listener.Start();
                // For each connection from the library, the accept loop opens a new connection to
                // the server and starts one copy thread per direction. Stop makes AcceptTcpClient
                // throw, and the catch ends the loop.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            TcpClient client = listener.AcceptTcpClient();
                            var server = new TcpClient(hostPort[0], int.Parse(hostPort[1]));
                            sockets.Add(client);
                            sockets.Add(server);
                            // Library-to-server traffic is copied unchanged; only server replies
                            // pass through Pump, where they can be cut.
                            new Thread(() => { try { client.GetStream().CopyTo(server.GetStream()); } catch (Exception) { } }) { IsBackground = true }.Start();
                            new Thread(() => Pump(server, client)) { IsBackground = true }.Start();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
                // The caller's builder is rewritten to point at the relay, so a Connect with its
                // connection string goes through the relay.
                target.DataSource = "127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port;
                // Turning pooling off makes each Connect open a new TCP connection through the
                // relay instead of reusing a pooled one.
                target.Pooling = false;
                target.ConnectTimeout = 2;
            }

            /// <summary>The stand-in's next reply stops after this many bytes, and both sides are closed.</summary>
            public void CutNextReplyAfter(int bytes)
            {
                cutAfter = bytes;
            }

            /// <summary>
            /// Example with cutAfter 20000 and 4096-byte reads: four reads pass 16384 bytes and
            /// leave 3616. The fifth read exceeds 3616, so only 3616 bytes are forwarded, the cut
            /// resets to -1, and both sockets close. A read exactly equal to the remaining count
            /// goes through whole, and the next read is then cut at 0 bytes.
            /// </summary>
            private void Pump(TcpClient server, TcpClient client)
            {
                var buffer = new byte[4096];
                try
                {
                    int read;
                    while ((read = server.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (cutAfter >= 0 && read > cutAfter)
                        {
                            client.GetStream().Write(buffer, 0, cutAfter);
                            cutAfter = -1;
                            client.Close();
                            server.Close();
                            return;
                        }
                        if (cutAfter >= 0)
                            cutAfter -= read;
                        client.GetStream().Write(buffer, 0, read);
                    }
                }
                catch (Exception) { }
            }

            public void Stop()
            {
                // Stopping the listener ends the accept loop, and closing every relayed socket
                // breaks any live session.
                listener.Stop();
                foreach (TcpClient socket in sockets)
                    socket.Close();
            }
        }

        [Fact]
        public void ReconnectGivesUpAfterMaxReconnectCount()
        {
            // Closed mid-session.
            var target = new SqlConnectionStringBuilder(connectionString);
            // The relay must be created before Connect, because it rewrites target's DataSource.
            var relay = new Relay(target);
            var relayed = new CSqlDatabase { MaxReconnectCount = 3, ReconnectInterval = 200 };
            Assert.True(relayed.Connect(target.ConnectionString));
            Assert.NotNull(relayed.SelectDataTableSql("SELECT 1 AS one"));

            // After Stop, the session is gone and new connections are refused, so every reconnect
            // attempt fails.
            relay.Stop();
            var watch = Stopwatch.StartNew();
            Assert.Null(relayed.SelectDataTableSql("SELECT 1 AS one"));
            // With MaxReconnectCount 3 and ReconnectInterval 200, the failed select must spend at
            // least 3 * 200 = 600 ms before giving up.
            Assert.True(watch.ElapsedMilliseconds >= 3 * 200, "waited " + watch.ElapsedMilliseconds + " ms");
            Assert.False(relayed.IsConnected);
        }

        [Fact]
        public void ReconnectAfterAPartReadFillsTheRowsOnce()
        {
            // Inserting 2000 rows makes the SELECT reply larger than the 20000 bytes at which the
            // relay cuts it.
            Assert.True(db.ExecuteSql("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 2000) " +
                "INSERT INTO " + table + " SELECT i, 'name ' || i, i FROM n").Value);
            var target = new SqlConnectionStringBuilder(connectionString);
            var relay = new Relay(target);
            var relayed = new CSqlDatabase { MaxReconnectCount = 3, ReconnectInterval = 50 };
            Assert.True(relayed.Connect(target.ConnectionString));

            var rows = new DataTable();
            // The cut hits the SELECT's reply, so the library has to reconnect and read again. A
            // count of exactly 2000 shows that rows from the partial read were not kept next to
            // the repeated ones.
            relay.CutNextReplyAfter(20000);
            // This overload fills a DataTable supplied by the caller and answers with a success
            // flag.
            Assert.True(relayed.SelectDataTableSql("SELECT id, name, price FROM " + table, rows).Value);
            Assert.Equal(2000, rows.Rows.Count);
            var set = new DataSet();
            relay.CutNextReplyAfter(20000);
            Assert.True(relayed.SelectDataSetSql("SELECT id, name, price FROM " + table, set).Value);
            Assert.Equal(2000, set.Tables[0].Rows.Count);
            relay.Stop();
        }

        /// <summary>
        /// The port is bound, read and released again, so it is free when returned but not
        /// reserved.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
