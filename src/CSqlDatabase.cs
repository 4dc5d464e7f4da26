/*
 * Wraps one SqlConnection to SQL Server: it connects on demand, runs text commands and stored
 * procedures, fills DataTable and DataSet objects, and hands out transactions. Every query and
 * execute method takes the same path: check its inputs, connect with the stored connectionString
 * if the connection is not open, build a parameter log, then make up to two attempts, where a
 * SqlException leads to Reconnect and one retry. An optional check delegate judges each run, and
 * its CValueMessage becomes the result. The connection field and connectionString are shared by
 * every call, and no method takes a lock.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

//功能：数据库操作代码，用于对SQL数据库进行连接、关闭和查询等操作。

namespace SystemCore
{
    //数据库操作类：用于对SQL数据库进行连接、关闭和查询等操作。
    public class CSqlDatabase : IDisposable
    {
        //检查SQL语句执行结果的代理，同时可以进行一些自定义的操作，如检查数据库值、执行SQL语句改变数据库或逻辑数据等。可返回、存储特殊参数。
        public delegate CValueMessage<bool> CheckExecuteSqlResult(string sql, SqlParameter[] parameters, int effectRows, object privateParameter);

        //检查存储过程执行结果的代理，同时可以进行一些自定义的操作，如检查数据库值、执行SQL语句改变数据库或逻辑数据等。可返回、存储特殊参数。
        public delegate CValueMessage<bool> CheckExecuteStoredProcedureResult(string storedProcedure, SqlParameter[] parameters, int effectRows, object privateParameter);

        //检查SQL绑定数据集操作的代理：返回false则会停止后续操作，但前面已经执行完的SQL将不会回滚。可返回、存储特殊参数。
        public delegate CValueMessage<bool> CheckSelectDataSetSqlResult(string sql, DataSet dataSet, SqlParameter[] parameters, int effectRows, object privateParameter);

        //检查存储过程绑定数据集操作的代理：返回false则会停止后续操作，但前面已经执行完的SQL将不会回滚。可返回、存储特殊参数。
        public delegate CValueMessage<bool> CheckSelectDataSetStoredProcedureResult(string storedProcedure, SqlParameter[] parameters, DataSet dataSet, int effectRows, object privateParameter);

        //检查SQL绑定数据表操作的代理：返回false则会停止后续操作，但前面已经执行完的SQL将不会回滚。可返回、存储特殊参数。
        public delegate CValueMessage<bool> CheckSelectDataTableSqlResult(string sql, DataTable dataTable, SqlParameter[] parameters, int effectRows, object privateParameter);

        //检查存储过程绑定数据表操作的代理：返回false则会停止后续操作，但前面已经执行完的SQL将不会回滚。可返回、存储特殊参数。
        public delegate CValueMessage<bool> CheckSelectDataTableStoredProcedureResult(string storedProcedure, SqlParameter[] parameters, DataTable dataTable, int effectRows, object privateParameter);

        //SQL数据库格式的连接串。
        private string connectionString = string.Empty;

        //重新连接前的等待重连时间：单位是毫秒级别。
        public uint ReconnectInterval { get; set; } = 1000;

        //重新连接的最大重试次数：0是不重试。
        public uint MaxReconnectCount { get; set; } = 3;

        //设置或获取SQL数据库格式的连接串。
        public string ConnectionString
        {
            get { return connectionString; }
            // Null is stored as an empty string, so Connect's empty check rejects it later.
            // Setting this does not touch an open connection: the auto-connect paths read it only
            // once IsConnected is false, and Connect reads it only when it is passed in
            // explicitly.
            set { connectionString = value == null ? string.Empty : value; }
        }

        //获取用于日志的连接串：隐藏密码。
        private string LogConnectionString
        {
            get
            {
                try
                {
                    // Parsing through SqlConnectionStringBuilder finds the password under any key
                    // spelling the builder accepts, and the text returned is the builder's rebuilt
                    // string rather than the original one.
                    SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);

                    if (!string.IsNullOrEmpty(builder.Password))
                    {
                        builder.Password = "******";
                    }

                    return builder.ConnectionString;
                }
                catch (Exception)
                {
                    // A string the builder cannot parse gives an empty log text, so a log call
                    // never throws here, even for a malformed string that Connect has just stored.
                    return string.Empty;
                }
            }
        }

        //返回数据库是否已经连接。
        public bool IsConnected
        {
            get
            {
                if (connection == null)
                {
                    return false;
                }

                // A closed, broken or connecting connection counts as not connected, and every
                // query method then calls Connect again before running.
                return connection.State == ConnectionState.Open;
            }
        }

        //SQL数据库的连接。
        private SqlConnection connection = null;

        //获取SQL数据库的连接。
        protected SqlConnection Connection
        {
            get { return connection; }
        }

        //连接SQL数据库：如果之前已经连接且连接串不变，则不会再连接。
        public bool Connect(string sqlConnectionString)
        {
            // An open connection is reused only when the string is identical; a different string
            // or a dropped connection falls through to a full reconnect.
            if (IsConnected && sqlConnectionString == connectionString)
            {
                return true;
            }

            // The old connection is dropped before the new string is checked, so even a rejected
            // call leaves the instance disconnected.
            Disconnect();

            // A rejected string is not stored, so connectionString keeps its previous value for
            // later auto-connects and for Reconnect.
            if (string.IsNullOrEmpty(sqlConnectionString))
            {
                CLog.Error("Invalid sqlConnectionString for Connect().");
                return false;
            }

            // The string is stored before the open, so a failed open can still be logged and later
            // retried by Reconnect with the same string.
            connectionString = sqlConnectionString;

            try
            {
                connection = new SqlConnection(connectionString);

                connection.Open();

                if (connection.State == ConnectionState.Open)
                {
                    CLog.Info("Open SqlConnection by connectionString={0}.", LogConnectionString);
                    return true;
                }

                CLog.Error("Open SqlConnection failed by connectionString={0}.", LogConnectionString);
            }
            catch (Exception exception)
            {
                CLog.Error("Open SqlConnection failed by connectionString={0}.", exception, LogConnectionString);
            }

            // Reached only on failure. It disposes the half-created SqlConnection and sets the
            // field to null, so IsConnected reads false.
            Disconnect();
            return false;
        }

        //重新连接SQL数据库。
        private bool Reconnect()
        {
            // A SqlException on a connection that is still open ends here with true, so the caller
            // retries the statement once without reconnecting.
            if (IsConnected)
            {
                return true;
            }

            // Each attempt sleeps first and then calls Connect. With the defaults of 3 attempts at
            // 1000 ms, a failing reconnect blocks the caller for at least 3000 ms plus the open
            // times. A MaxReconnectCount of 0 skips the loop and returns false at once.
            for (uint i = 0; i < MaxReconnectCount; i++)
            {
                Thread.Sleep((int)ReconnectInterval);

                if (Connect(connectionString))
                {
                    return true;
                }
            }

            return false;
        }

        //释放数据库对象。
        public virtual void Dispose()
        {
            // Only the connection is released; the instance can still Connect again afterwards.
            Disconnect();
        }

        //关闭SQL数据库连接。
        public void Disconnect()
        {
            if (connection == null)
            {
                return;
            }

            try
            {
                // Only an open connection is closed and logged; a connection in any other state
                // goes straight to Dispose.
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();

                    CLog.Info("Close SqlConnection by connectionString={0}.", LogConnectionString);
                }

                connection.Dispose();

                CLog.Info("Dispose SqlConnection by connectionString={0}.", LogConnectionString);
            }
            catch (Exception exception)
            {
                CLog.Error("Dispose SqlConnection failed by connectionString={0}.", exception, LogConnectionString);
            }

            // Cleared even when Close or Dispose threw, so the next Connect builds a new
            // SqlConnection, and calls made after the field is null return early.
            connection = null;
        }

        //检查发生的异常，可以自动重连SQL数据库。返回是否需要重试操作。
        private bool CheckExceptionAndReopen(Exception e)
        {
            // Only a SqlException can cause a retry. Any other exception, such as one thrown by a
            // check delegate, ends the attempt loop. The && short-circuits, so Reconnect and its
            // sleeps run only for a SqlException.
            return e is SqlException && Reconnect();
        }

        // Drops the rows after the first rowCount rows of the table.
        private static void RemoveRowsAfter(DataTable dataTable, int rowCount)
        {
            // Removes from the end, so the first rowCount rows keep their order. For example, 5
            // rows before the select and 3 added by a failed fill give 8, and three RemoveAt calls
            // bring the table back to 5. A table at or below rowCount is left alone.
            while (dataTable.Rows.Count > rowCount)
            {
                dataTable.Rows.RemoveAt(dataTable.Rows.Count - 1);
            }
        }

        // Drops the rows after the first rowCounts[i] rows of each table i; a table added since
        // keeps none.
        private static void RemoveRowsAfter(DataSet dataSet, int[] rowCounts)
        {
            // Counts are matched by table index. For example, counts {2} against tables of 4 and 3
            // rows leave 2 rows in the first table and none in the second, added one; the added
            // table itself stays in the set.
            for (int i = 0; i < dataSet.Tables.Count; i++)
            {
                RemoveRowsAfter(dataSet.Tables[i], i < rowCounts.Length ? rowCounts[i] : 0);
            }
        }

        //获取SqlParameter类型的参数，数据库的参数。
        public static SqlParameter GetSqlParameter<TValue>(string name, SqlDbType type, TValue value, uint size = 0, ParameterDirection direction = ParameterDirection.Input)
        {
            // A missing name returns null after logging rather than throwing, so the result must
            // be checked before it goes into a parameter array.
            if (string.IsNullOrEmpty(name))
            {
                CLog.Error("Invalid name when type={0}, size={1}, value={2}, direction={3} for GetSqlParameter().", type, size, value, direction);
                return null;
            }

            try
            {
                // A size of 0 leaves sizing to SqlParameter; a positive size, such as 50 for an
                // NVarChar, is passed as the declared length.
                SqlParameter parameter = size > 0 ? new SqlParameter(name, type, (int)size) : new SqlParameter(name, type);
                parameter.Direction = direction;
                parameter.Value = value;

                return parameter;
            }
            catch (Exception e)
            {
                // Any exception from the constructor or the setters is logged with all inputs and
                // turned into a null result.
                CLog.Error("Get SqlParameter failed by name={0}, type={1}, size={2}, value={3}, direction={4}.", e, name, type, size, value, direction);
                return null;
            }
        }

        //获取SqlParameter类型的参数日志，通常是SqlParameter[]类型，并不用于数据库操作。
        public static string GetParameterLog(SqlParameter[] parameters, bool checkOutputDirection = false, bool isResult = false, bool isDeclare = false)
        {
            // Builds two texts in one walk over the array: a comma-separated name = value list and
            // a space-separated DECLARE list; isDeclare picks which one is returned. For example,
            // with @id Int input 5, @name NVarChar input a, and @total Int output, the default
            // call gives @id = 5, @name = 'a', @total = and its current value.
            // checkOutputDirection gives @id = 5, @name = 'a', @total = @total OUTPUT, and adding
            // isDeclare gives DECLARE @total Int.
            string parameterValueHead = string.Empty;
            string declareParametersLog = string.Empty;
            string useParametersLog = string.Empty;

            // A null array gives an empty text, which the log helpers below turn into no suffix at
            // all.
            if (parameters == null)
            {
                return string.Empty;
            }

            for (int i = 0; i < parameters.Length; i++)
            {
                SqlParameter parameter = parameters[i];
                if (parameter == null)
                {
                    continue;
                }

                // Result mode keeps only the non-input directions, whose values are read after the
                // command has run.
                if (isResult && parameter.Direction == ParameterDirection.Input)
                {
                    continue;
                }

                // Only the six character types get single quotes around the value; numbers, dates
                // and other types print bare. The quote is chosen again for each parameter.
                if (parameter.SqlDbType == SqlDbType.Char || parameter.SqlDbType == SqlDbType.NChar ||
                    parameter.SqlDbType == SqlDbType.VarChar || parameter.SqlDbType == SqlDbType.NVarChar ||
                    parameter.SqlDbType == SqlDbType.Text || parameter.SqlDbType == SqlDbType.NText)
                {
                    parameterValueHead = "'";
                }
                else
                {
                    parameterValueHead = string.Empty;
                }

                // A separator is added before an entry only once the text is non-empty, so neither
                // list starts with one.
                if (!string.IsNullOrEmpty(declareParametersLog))
                {
                    declareParametersLog += " ";
                }

                if (!string.IsNullOrEmpty(useParametersLog))
                {
                    useParametersLog += ", ";
                }

                // An output or input-output parameter is logged by reference, as a T-SQL script
                // would pass it, and its value is not printed. Result mode skips this branch, so
                // there it prints the actual value.
                if (checkOutputDirection && (parameter.Direction == ParameterDirection.Output || parameter.Direction == ParameterDirection.InputOutput) && !isResult)
                {
                    // The type name comes from SqlDbType.ToString, such as Int or NVarChar, with
                    // the Size appended in parentheses when it is positive, for example DECLARE
                    // @total NVarChar(20).
                    declareParametersLog += "DECLARE " + parameter.ParameterName + " " + parameter.SqlDbType.ToString();

                    if (parameter.Size > 0)
                    {
                        declareParametersLog += "(" + parameter.Size.ToString() + ")";
                    }

                    useParametersLog += parameter.ParameterName + " = " + parameter.ParameterName + " OUTPUT";

                    continue;
                }

                // A C# null prints as NULL; any other value prints through ToString.
                if (parameter.Value == null)
                {
                    useParametersLog += parameter.ParameterName + " = NULL";
                }
                else
                {
                    useParametersLog += parameter.ParameterName + " = " + parameterValueHead + parameter.Value.ToString() + parameterValueHead;
                }
            }

            // Both texts are built on every call, but only one is returned.
            return isDeclare ? declareParametersLog : useParametersLog;
        }

        //获取执行SQL的日志。
        private static string GetExecuteSqlLog(SqlParameter[] parameters)
        {
            // Uses the default mode, so output parameters show their current values rather than
            // OUTPUT markers.
            string sqlLog = GetParameterLog(parameters);

            // An empty list adds nothing. Otherwise the text starts on a new indented line, for
            // example \r\n   SqlParameter is: @id = 5.
            sqlLog = (string.IsNullOrEmpty(sqlLog)) ? string.Empty : "\r\n   SqlParameter is: " + sqlLog + ".";

            return sqlLog;
        }

        //获取执行存储过程的日志。
        private static string GetExecuteStoredProcedureLog(string storedProcedure, SqlParameter[] parameters)
        {
            // Declare mode comes first so that the EXEC line can refer to the declared variables.
            // For example: StoredProcedure is: DECLARE @total Int EXEC GetTotal @id = 5, @total =
            // @total OUTPUT.
            string storedProcedureLog = GetParameterLog(parameters, true, false, true);
            // Unlike the SQL log, this header is present even with no parameters. The space after
            // the declarations is added only when there are some, so with none the text reads
            // StoredProcedure is: EXEC and then the name.
            storedProcedureLog = "\r\n   StoredProcedure is: " + storedProcedureLog + (string.IsNullOrEmpty(storedProcedureLog) ? string.Empty : " ");
            storedProcedureLog += "EXEC " + storedProcedure + " " + GetParameterLog(parameters, true) + ".";

            return storedProcedureLog;
        }

        //获取执行SQL的结果日志：只适用于非空参数数组。
        private static string GetResultLog(SqlParameter[] parameters)
        {
            // Called after the command has run, so output and return values hold what the server
            // set. A null array, or one with only input parameters, gives an empty string and no
            // Result line.
            string resultLog = GetParameterLog(parameters, false, true, false);
            resultLog = (string.IsNullOrEmpty(resultLog)) ? string.Empty : "\r\n   Result is: " + resultLog + ".";

            return resultLog;
        }

        //开启一个SQL事务处理：需要连接状态，如果未连接则会尝试连接。需随后关闭连接释放。
        public SqlTransaction BeginTransaction()
        {
            // Connects with the stored connectionString when the connection is not open. Any
            // failure returns null, and ExecuteSql and ExecuteStoredProcedure then run their
            // statement with no transaction.
            if (!IsConnected && !Connect(connectionString))
            {
                CLog.Error("Invalid SqlConnection for BeginTransaction().");
                return null;
            }

            try
            {
                // The transaction is tied to the connection open at this moment. The caller
                // finishes it with CommitTransaction or RollbackTransaction and then
                // EndTransaction.
                SqlTransaction transaction = connection.BeginTransaction();

                // The hash code serves only as an identifier that pairs this log line with the
                // later commit, rollback and dispose lines.
                CLog.Trace("Create SqlTransaction={0}.", transaction.GetHashCode());

                return transaction;
            }
            catch (Exception e)
            {
                CLog.Error("Create SqlTransaction failed.", e);
                return null;
            }
        }

        //提交一个SQL事务处理。
        public bool CommitTransaction(SqlTransaction transaction)
        {
            if (transaction == null)
            {
                CLog.Error("Invalid SqlConnection for CommitTransaction().");
                return false;
            }

            try
            {
                // Commit throws if the transaction was already committed or rolled back, or if its
                // connection is broken; that is logged and returned as false.
                transaction.Commit();

                CLog.Trace("Commit SqlTransaction={0}.", transaction.GetHashCode());

                return true;
            }
            catch (Exception e)
            {
                CLog.Error("Commit SqlTransaction={0} failed.", e, transaction.GetHashCode());
                return false;
            }
        }

        //回滚一个SQL事务处理。
        public bool RollbackTransaction(SqlTransaction transaction)
        {
            if (transaction == null)
            {
                CLog.Error("Invalid SqlConnection for RollbackTransaction().");
                return false;
            }

            try
            {
                // A rollback that throws, for example on a transaction already completed, is
                // logged and reported as false instead of being rethrown.
                transaction.Rollback();

                CLog.Trace("Rollback SqlTransaction={0}.", transaction.GetHashCode());

                return true;
            }
            catch (Exception e)
            {
                CLog.Error("Rollback SqlTransaction={0} failed.", e, transaction.GetHashCode());
                return false;
            }
        }

        //结束一个SQL事务处理：无论有无回滚和提交，都必须进行事务处理的释放。
        public bool EndTransaction(SqlTransaction transaction)
        {
            if (transaction == null)
            {
                CLog.Error("Invalid SqlConnection for EndTransaction().");
                return false;
            }

            try
            {
                // Dispose releases the transaction whether it was committed or rolled back;
                // disposing one still pending rolls it back.
                transaction.Dispose();

                CLog.Trace("Dispose SqlTransaction={0}.", transaction.GetHashCode());

                return true;
            }
            catch (Exception e)
            {
                CLog.Error("Dispose SqlTransaction={0} failed.", e, transaction.GetHashCode());
                return false;
            }
        }

        //执行SQL语句绑定数据表，需要连接状态：如果未连接则会尝试连接，可以释放。
        public CValueMessage<bool> SelectDataTableSql(string sql, DataTable dataTable, SqlParameter[] parameters = null, CheckSelectDataTableSqlResult checkSelectDataTableSqlResult = null, object privateParameter = null, bool clearOldData = true)
        {
            // The result is returned unchanged on every early exit, so only a successful fill or
            // the check delegate sets its Value to true.
            CValueMessage<bool> select = new CValueMessage<bool>();

            if (dataTable == null)
            {
                CLog.Error("Invalid dataTable when SQL={0} for SelectDataTableSql().", sql);
                return select;
            }

            // Clearing happens before the SQL and connection checks, so a call that is rejected
            // below has already emptied the table.
            if (clearOldData)
            {
                try
                {
                    dataTable.Clear();
                }
                catch (Exception e)
                {
                    CLog.Error("Clear dataTable failed for SQL={0}.", e, sql);
                    return select;
                }
            }

            if (string.IsNullOrEmpty(sql))
            {
                CLog.Error("Invalid SQL for SelectDataTableSql().");
                return select;
            }

            // Auto-connects with the stored connectionString; Connect itself logs why an open
            // failed.
            if (!IsConnected && !Connect(connectionString))
            {
                CLog.Error("Invalid SqlConnection when SQL={0} for SelectDataTableSql().", sql);
                return select;
            }

            // Built once, before the loop, so both attempts share the same parameter log.
            string sqlLog = GetExecuteSqlLog(parameters);

            // The rows held before the select, which a retry keeps, and no more.
            int oldRowCount = dataTable.Rows.Count;

            // At most two attempts. The second runs only when the first threw a SqlException and
            // CheckExceptionAndReopen returned true.
            for (uint tryCount = 0; tryCount < 2; tryCount++)
            {
                // A new command and adapter are made for each attempt, so a retry uses the
                // connection object that Reconnect has just created.
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection = connection;

                    using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter())
                    {
                        sqlDataAdapter.SelectCommand = command;

                        command.CommandType = CommandType.Text;
                        command.CommandText = sql;

                        try
                        {
                            if (parameters != null)
                            {
                                // AddRange attaches the caller's own SqlParameter objects, and a
                                // parameter can belong to only one command's collection at a time.
                                // For this reason both exit paths below clear the collection.
                                command.Parameters.AddRange(parameters);
                            }

                            // The connection is already open, so Fill leaves it open. Fill appends
                            // rows to dataTable and returns the number of rows added or refreshed,
                            // which is passed on as effectRows.
                            int effectRows = sqlDataAdapter.Fill(dataTable);

                            if (checkSelectDataTableSqlResult == null)
                            {
                                select.Value = true;
                            }
                            else
                            {
                                // The delegate's CValueMessage replaces the local one, so its
                                // Value and any message it carries become the caller's result. A
                                // false return does not remove the rows already filled.
                                select = checkSelectDataTableSqlResult(sql, dataTable, parameters, effectRows, privateParameter);
                            }

                            string resultLog = GetResultLog(parameters);

                            if (select.Value)
                            {
                                CLog.Trace(string.Format("Select dataTable and get dataTable.Rows.Count={0}, effectRows={1} by SQL={2}.", dataTable.Rows.Count, effectRows, sql) + sqlLog + resultLog);
                            }
                            else
                            {
                                CLog.Error(string.Format("Select invalid dataTable by SQL={0}.", sql) + sqlLog + resultLog);
                            }

                            // Frees the caller's parameters so that they can be added to another
                            // command, including one in a later call.
                            command.Parameters.Clear();

                            break;
                        }
                        catch (Exception exception)
                        {
                            command.Parameters.Clear();

                            // A tryCount above 0 means the retry itself failed, so no third
                            // attempt is made. On the first failure, a non-SqlException or a
                            // failed reconnect also stops here, and the result keeps its initial
                            // Value.
                            if (tryCount > 0 || !CheckExceptionAndReopen(exception))
                            {
                                CLog.Error(string.Format("Select dataTable failed by SQL={0}.", sql) + sqlLog, exception);
                                break;
                            }
                            // Rows that the failed attempt added are dropped, so the retry adds them once.
                            RemoveRowsAfter(dataTable, oldRowCount);
                        }
                    }
                }
            }

            // Returns the delegate's result, the one set by a successful fill, or the untouched
            // one from a failed run.
            return select;
        }

        //执行SQL语句绑定新的数据表，需要连接状态：如果未连接则会尝试连接，可以释放。
        public DataTable SelectDataTableSql(string sql, SqlParameter[] parameters = null, CheckSelectDataTableSqlResult checkSelectDataTableSqlResult = null, object privateParameter = null)
        {
            DataTable dataTable = new DataTable();

            // A false result, whether from a failure or from the check delegate, returns null and
            // discards the delegate's message.
            return SelectDataTableSql(sql, dataTable, parameters, checkSelectDataTableSqlResult, privateParameter).Value ? dataTable : null;
        }

        //执行SQL语句绑定数据集，需要连接状态：如果未连接则会尝试连接，可以释放。
        public CValueMessage<bool> SelectDataSetSql(string sql, DataSet dataSet, SqlParameter[] parameters = null, CheckSelectDataSetSqlResult checkSelectDataSetSqlResult = null, object privateParameter = null, bool clearOldData = true)
        {
            CValueMessage<bool> select = new CValueMessage<bool>();

            if (dataSet == null)
            {
                CLog.Error("Invalid dataSet when SQL={0} for SelectDataSetSql().", sql);
                return select;
            }

            // DataSet.Clear empties the rows but keeps the tables, so every existing table then
            // counts 0 rows and a retry trims each table back to empty. With clearOldData false,
            // new rows are appended, and a retry keeps the old rows.
            if (clearOldData)
            {
                try
                {
                    dataSet.Clear();
                }
                catch (Exception e)
                {
                    CLog.Error("Clear dataSet failed for SQL={0}.", e, sql);
                    return select;
                }
            }

            if (string.IsNullOrEmpty(sql))
            {
                CLog.Error("Invalid SQL for SelectDataSetSql().");
                return select;
            }

            if (!IsConnected && !Connect(connectionString))
            {
                CLog.Error("Invalid SqlConnection when SQL={0} for SelectDataSetSql().", sql);
                return select;
            }

            // Built once, before the loop, as in SelectDataTableSql.
            string sqlLog = GetExecuteSqlLog(parameters);

            // The rows each table held before the select, which a retry keeps, and no more.
            int[] oldRowCounts = dataSet.Tables.Cast<DataTable>().Select(oldTable => oldTable.Rows.Count).ToArray();

            // The same two-attempt pattern as SelectDataTableSql, with row counts kept for each
            // table.
            for (uint tryCount = 0; tryCount < 2; tryCount++)
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection = connection;

                    using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter())
                    {
                        sqlDataAdapter.SelectCommand = command;

                        command.CommandType = CommandType.Text;
                        command.CommandText = sql;

                        try
                        {
                            if (parameters != null)
                            {
                                command.Parameters.AddRange(parameters);
                            }

                            // A batch that returns several result sets fills several tables.
                            // effectRows is the adapter's row total, and the success log reports
                            // Tables.Count rather than rows.
                            int effectRows = sqlDataAdapter.Fill(dataSet);

                            if (checkSelectDataSetSqlResult == null)
                            {
                                select.Value = true;
                            }
                            else
                            {
                                // The SQL data-set delegate takes the data set before the
                                // parameters, while the stored-procedure delegates take it after.
                                select = checkSelectDataSetSqlResult(sql, dataSet, parameters, effectRows, privateParameter);
                            }

                            string resultLog = GetResultLog(parameters);

                            if (select.Value)
                            {
                                CLog.Trace(string.Format("Select dataSet and get dataSet.Tables.Count={0}, effectRows={1} by SQL={2}.", dataSet.Tables.Count, effectRows, sql) + sqlLog + resultLog);
                            }
                            else
                            {
                                CLog.Error(string.Format("Select invalid dataSet by SQL={0}.", sql) + sqlLog + resultLog);
                            }

                            command.Parameters.Clear();

                            break;
                        }
                        catch (Exception exception)
                        {
                            command.Parameters.Clear();

                            // Before the retry, rows are trimmed back to the counts taken before
                            // the loop. Tables added by the failed attempt stay in the set but are
                            // emptied.
                            if (tryCount > 0 || !CheckExceptionAndReopen(exception))
                            {
                                CLog.Error(string.Format("Select dataSet failed by SQL={0}.", sql) + sqlLog, exception);
                                break;
                            }
                            // Rows that the failed attempt added are dropped, so the retry adds them once.
                            RemoveRowsAfter(dataSet, oldRowCounts);
                        }
                    }
                }
            }

            return select;
        }

        //执行SQL语句绑定新的数据集，需要连接状态：如果未连接则会尝试连接，可以释放。
        public DataSet SelectDataSetSql(string sql, SqlParameter[] parameters = null, CheckSelectDataSetSqlResult checkSelectDataSetSqlResult = null, object privateParameter = null)
        {
            DataSet dataSet = new DataSet();

            // Returns null whenever Value is false, as the table overload does.
            return SelectDataSetSql(sql, dataSet, parameters, checkSelectDataSetSqlResult, privateParameter).Value ? dataSet : null;
        }

        //执行SQL语句，需要连接状态：如果未连接则会尝试连接，可以释放。
        public CValueMessage<bool> ExecuteSql(string sql, SqlParameter[] parameters = null, SqlTransaction transaction = null, CheckExecuteSqlResult checkExecuteSqlResult = null, object privateParameter = null)
        {
            CValueMessage<bool> execute = new CValueMessage<bool>();

            if (string.IsNullOrEmpty(sql))
            {
                CLog.Error("Invalid SQL for ExecuteSql().");
                return execute;
            }

            if (!IsConnected && !Connect(connectionString))
            {
                CLog.Error("Invalid SqlConnection when SQL={0} for ExecuteSql().", sql);
                return execute;
            }

            string sqlLog = GetExecuteSqlLog(parameters);

            for (uint tryCount = 0; tryCount < 2; tryCount++)
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    SqlTransaction exeTransaction = null;

                    // With a caller transaction, nothing here commits, rolls back or disposes it;
                    // the caller finishes it. Without one, this attempt opens its own transaction
                    // so the check delegate can veto the change.
                    if (transaction == null)
                    {
                        exeTransaction = BeginTransaction();
                    }

                    command.Connection = connection;
                    // With no caller transaction and a failed BeginTransaction this is null, and
                    // the statement runs outside any transaction, with nothing to commit or roll
                    // back.
                    command.Transaction = transaction ?? exeTransaction;
                    command.CommandType = CommandType.Text;
                    command.CommandText = sql;

                    try
                    {
                        if (parameters != null)
                        {
                            command.Parameters.AddRange(parameters);
                        }

                        // ExecuteNonQuery returns the affected row count, or -1 for statements
                        // such as DDL, or when NOCOUNT is on.
                        int effectRow = command.ExecuteNonQuery();

                        if (checkExecuteSqlResult == null)
                        {
                            execute.Value = true;
                        }
                        else
                        {
                            // The delegate sees the affected count and can run its own checks; a
                            // false Value rolls back the private transaction below.
                            execute = checkExecuteSqlResult(sql, parameters, effectRow, privateParameter);
                        }

                        string resultLog = GetResultLog(parameters);

                        if (execute.Value)
                        {
                            if (exeTransaction != null)
                            {
                                // Commit comes only after the check passes. For example, a
                                // delegate that expects effectRow == 1 and sees 0 returns false,
                                // and the change is rolled back.
                                exeTransaction.Commit();
                            }

                            CLog.Trace(string.Format("Execute SQL={0} and effect rows={1}.", sql, effectRow) + sqlLog + resultLog);
                        }
                        else
                        {
                            if (exeTransaction != null)
                            {
                                exeTransaction.Rollback();
                            }

                            CLog.Error(string.Format("Execute SQL={0} failed.", sql) + sqlLog + resultLog);
                        }

                        command.Parameters.Clear();

                        if (exeTransaction != null)
                        {
                            // Disposes the private transaction after its commit or rollback, so
                            // neither path leaves it open.
                            EndTransaction(exeTransaction);
                        }

                        break;
                    }
                    catch (Exception exception)
                    {
                        command.Parameters.Clear();

                        // A failed command or a throwing delegate rolls back the private
                        // transaction. A rollback error, such as on a transaction the server has
                        // already ended, is logged, and the dispose still runs.
                        if (exeTransaction != null)
                        {
                            try
                            {
                                exeTransaction.Rollback();
                            }
                            catch (Exception e)
                            {
                                CLog.Error(string.Format("Rollback SQL={0} failed.", sql) + sqlLog, e);
                            }

                            EndTransaction(exeTransaction);
                        }

                        // A retry begins a new private transaction on the next pass; a caller
                        // transaction is reused as it was passed.
                        if (tryCount > 0 || !CheckExceptionAndReopen(exception))
                        {
                            CLog.Error(string.Format("Execute SQL={0} failed.", sql) + sqlLog, exception);
                            break;
                        }
                    }
                }
            }

            return execute;
        }

        //执行存储过程绑定数据表，需要连接状态：如果未连接则会尝试连接，可以释放。
        public CValueMessage<bool> SelectDataTableStoredProcedure(string storedProcedure, SqlParameter[] parameters, DataTable dataTable, CheckSelectDataTableStoredProcedureResult checkSelectDataTableStoredProcedureResult = null, object privateParameter = null, bool clearOldData = true)
        {
            CValueMessage<bool> select = new CValueMessage<bool>();

            if (dataTable == null)
            {
                CLog.Error("Invalid dataTable when storedProcedure={0} for SelectDataTableStoredProcedure().", storedProcedure);
                return select;
            }

            if (clearOldData)
            {
                try
                {
                    dataTable.Clear();
                }
                catch (Exception e)
                {
                    CLog.Error("Clear dataTable failed for storedProcedure={0}.", e, storedProcedure);
                    return select;
                }
            }

            if (string.IsNullOrEmpty(storedProcedure))
            {
                CLog.Error("Invalid storedProcedure for SelectDataTableStoredProcedure().");
                return select;
            }

            if (!IsConnected && !Connect(connectionString))
            {
                CLog.Error("Invalid SqlConnection when storedProcedure={0} for SelectDataTableStoredProcedure().", storedProcedure);
                return select;
            }

            // Built once, before execution, so output parameters appear as DECLARE and OUTPUT
            // markers rather than as values.
            string storedProcedureLog = GetExecuteStoredProcedureLog(storedProcedure, parameters);

            // The rows held before the select, which a retry keeps, and no more.
            int oldRowCount = dataTable.Rows.Count;

            for (uint tryCount = 0; tryCount < 2; tryCount++)
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection = connection;

                    using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter())
                    {
                        sqlDataAdapter.SelectCommand = command;

                        // With CommandType.StoredProcedure, CommandText is the procedure name, and
                        // the parameters bind by name, including output and return-value ones.
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = storedProcedure;

                        try
                        {
                            if (parameters != null)
                            {
                                command.Parameters.AddRange(parameters);
                            }

                            int effectRows = sqlDataAdapter.Fill(dataTable);

                            if (checkSelectDataTableStoredProcedureResult == null)
                            {
                                select.Value = true;
                            }
                            else
                            {
                                // Here the delegate gets the parameters before the table, the
                                // reverse of the SQL table delegate.
                                select = checkSelectDataTableStoredProcedureResult(storedProcedure, parameters, dataTable, effectRows, privateParameter);
                            }

                            string resultLog = GetResultLog(parameters);

                            if (select.Value)
                            {
                                CLog.Trace(string.Format("Select dataTable and get dataTable.Rows.Count={0}, effectedRows={1} by storedProcedure={2}.", dataTable.Rows.Count, effectRows, storedProcedure) + storedProcedureLog + resultLog);
                            }
                            else
                            {
                                CLog.Error(string.Format("Select invalid dataTable by storedProcedure={0}.", storedProcedure) + storedProcedureLog + resultLog);
                            }

                            command.Parameters.Clear();

                            break;
                        }
                        catch (Exception exception)
                        {
                            command.Parameters.Clear();

                            if (tryCount > 0 || !CheckExceptionAndReopen(exception))
                            {
                                CLog.Error(string.Format("Select dataTable failed by storedProcedure={0}.", storedProcedure) + storedProcedureLog, exception);
                                break;
                            }
                            // Rows that the failed attempt added are dropped, so the retry adds them once.
                            RemoveRowsAfter(dataTable, oldRowCount);
                        }
                    }
                }
            }

            return select;
        }

        //执行存储过程绑定新的数据表，需要连接状态：如果未连接则会尝试连接，可以释放。
        public DataTable SelectDataTableStoredProcedure(string storedProcedure, SqlParameter[] parameters, CheckSelectDataTableStoredProcedureResult checkSelectDataTableStoredProcedureResult = null, object privateParameter = null)
        {
            DataTable dataTable = new DataTable();

            // Returns null when Value is false, so output parameter values must be read from the
            // caller's own array.
            return SelectDataTableStoredProcedure(storedProcedure, parameters, dataTable, checkSelectDataTableStoredProcedureResult, privateParameter).Value ? dataTable : null;
        }

        //执行存储过程绑定数据集，需要连接状态：如果未连接则会尝试连接，可以释放。
        public CValueMessage<bool> SelectDataSetStoredProcedure(string storedProcedure, SqlParameter[] parameters, DataSet dataSet, CheckSelectDataSetStoredProcedureResult checkSelectDataSetStoredProcedureResult = null, object privateParameter = null, bool clearOldData = true)
        {
            CValueMessage<bool> select = new CValueMessage<bool>();

            if (dataSet == null)
            {
                CLog.Error("Invalid dataSet when storedProcedure={0} for SelectDataSetStoredProcedure().", storedProcedure);
                return select;
            }

            if (clearOldData)
            {
                try
                {
                    dataSet.Clear();
                }
                catch (Exception e)
                {
                    CLog.Error("Clear dataSet failed for storedProcedure={0}.", e, storedProcedure);
                    return select;
                }
            }

            if (string.IsNullOrEmpty(storedProcedure))
            {
                CLog.Error("Invalid storedProcedure for SelectDataSetStoredProcedure().");
                return select;
            }

            if (!IsConnected && !Connect(connectionString))
            {
                CLog.Error("Invalid SqlConnection when storedProcedure={0} for SelectDataSetStoredProcedure().", storedProcedure);
                return select;
            }

            string storedProcedureLog = GetExecuteStoredProcedureLog(storedProcedure, parameters);

            // The rows each table held before the select, which a retry keeps, and no more.
            int[] oldRowCounts = dataSet.Tables.Cast<DataTable>().Select(oldTable => oldTable.Rows.Count).ToArray();

            for (uint tryCount = 0; tryCount < 2; tryCount++)
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection = connection;

                    using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter())
                    {
                        sqlDataAdapter.SelectCommand = command;

                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = storedProcedure;

                        try
                        {
                            if (parameters != null)
                            {
                                command.Parameters.AddRange(parameters);
                            }

                            // Each result set of the procedure fills a table in order; effectRows
                            // is the adapter's row total.
                            int effectRows = sqlDataAdapter.Fill(dataSet);

                            if (checkSelectDataSetStoredProcedureResult == null)
                            {
                                select.Value = true;
                            }
                            else
                            {
                                // The delegate's CValueMessage becomes the result; a false Value
                                // keeps the filled tables, but the overload that creates the set
                                // returns null.
                                select = checkSelectDataSetStoredProcedureResult(storedProcedure, parameters, dataSet, effectRows, privateParameter);
                            }

                            string resultLog = GetResultLog(parameters);

                            if (select.Value)
                            {
                                CLog.Trace(string.Format("Select dataSet and get dataSet.Tables.Count={0}, effectedRows={1} by storedProcedure={2}.", dataSet.Tables.Count, effectRows, storedProcedure) + storedProcedureLog + resultLog);
                            }
                            else
                            {
                                CLog.Error(string.Format("Select invalid dataSet by storedProcedure={0}.", storedProcedure) + storedProcedureLog + resultLog);
                            }

                            command.Parameters.Clear();

                            break;
                        }
                        catch (Exception exception)
                        {
                            command.Parameters.Clear();

                            if (tryCount > 0 || !CheckExceptionAndReopen(exception))
                            {
                                CLog.Error(string.Format("Select dataSet failed by storedProcedure={0}.", storedProcedure) + storedProcedureLog, exception);
                                break;
                            }
                            // Rows that the failed attempt added are dropped, so the retry adds them once.
                            RemoveRowsAfter(dataSet, oldRowCounts);
                        }
                    }
                }
            }

            return select;
        }

        //执行存储过程绑定新的数据集，需要连接状态：如果未连接则会尝试连接，可以释放。
        public DataSet SelectDataSetStoredProcedure(string storedProcedure, SqlParameter[] parameters, CheckSelectDataSetStoredProcedureResult checkSelectDataSetStoredProcedureResult = null, object privateParameter = null)
        {
            DataSet dataSet = new DataSet();

            // The new set is dropped and null returned whenever Value is false.
            return SelectDataSetStoredProcedure(storedProcedure, parameters, dataSet, checkSelectDataSetStoredProcedureResult, privateParameter).Value ? dataSet : null;
        }

        //执行存储过程，需要连接状态：如果未连接则会尝试连接，可以释放。
        public CValueMessage<bool> ExecuteStoredProcedure(string storedProcedure, SqlParameter[] parameters, SqlTransaction transaction = null, CheckExecuteStoredProcedureResult checkExecuteStoredProcedureResult = null, object privateParameter = null)
        {
            CValueMessage<bool> execute = new CValueMessage<bool>();

            if (string.IsNullOrEmpty(storedProcedure))
            {
                CLog.Error("Invalid storedProcedure for ExecuteStoredProcedure().");
                return execute;
            }

            if (!IsConnected && !Connect(connectionString))
            {
                CLog.Error("Invalid SqlConnection when storedProcedure={0} for ExecuteStoredProcedure().", storedProcedure);
                return execute;
            }

            // The stored-procedure log is built before the call, so it shows DECLARE and OUTPUT
            // markers, while the Result line added later shows the output values.
            string storedProcedureLog = GetExecuteStoredProcedureLog(storedProcedure, parameters);

            for (uint tryCount = 0; tryCount < 2; tryCount++)
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    SqlTransaction exeTransaction = null;

                    // As in ExecuteSql, each attempt without a caller transaction opens its own,
                    // which is committed only when the check passes.
                    if (transaction == null)
                    {
                        exeTransaction = BeginTransaction();
                    }

                    command.Connection = connection;
                    command.Transaction = transaction ?? exeTransaction;
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = storedProcedure;

                    try
                    {
                        if (parameters != null)
                        {
                            command.Parameters.AddRange(parameters);
                        }

                        // Output and return-value parameters are filled once this call completes,
                        // so the delegate and GetResultLog can read them.
                        int effectRow = command.ExecuteNonQuery();

                        if (checkExecuteStoredProcedureResult == null)
                        {
                            execute.Value = true;
                        }
                        else
                        {
                            // The delegate can read output parameters from the same array it
                            // receives, for example a status code the procedure set.
                            execute = checkExecuteStoredProcedureResult(storedProcedure, parameters, effectRow, privateParameter);
                        }

                        string resultLog = GetResultLog(parameters);

                        if (execute.Value)
                        {
                            if (exeTransaction != null)
                            {
                                exeTransaction.Commit();
                            }

                            CLog.Trace(string.Format("Execute storedProcedure={0} and effect rows={1}.", storedProcedure, effectRow) + storedProcedureLog + resultLog);
                        }
                        else
                        {
                            if (exeTransaction != null)
                            {
                                exeTransaction.Rollback();
                            }

                            CLog.Error(string.Format("Execute storedProcedure={0} failed.", storedProcedure) + storedProcedureLog + resultLog);
                        }

                        command.Parameters.Clear();

                        if (exeTransaction != null)
                        {
                            EndTransaction(exeTransaction);
                        }

                        break;
                    }
                    catch (Exception exception)
                    {
                        command.Parameters.Clear();

                        if (exeTransaction != null)
                        {
                            try
                            {
                                // A rollback error is logged without stopping the dispose and the
                                // retry decision that follow.
                                exeTransaction.Rollback();
                            }
                            catch (Exception e)
                            {
                                CLog.Error(string.Format("Rollback storedProcedure={0} failed.", storedProcedure) + storedProcedureLog, e);
                            }

                            EndTransaction(exeTransaction);
                        }

                        // Only one retry, and only after a SqlException with a successful
                        // reconnect; the second failure is logged and ends the loop.
                        if (tryCount > 0 || !CheckExceptionAndReopen(exception))
                        {
                            CLog.Error(string.Format("Execute storedProcedure={0} failed.", storedProcedure) + storedProcedureLog, exception);
                            break;
                        }
                    }
                }
            }

            return execute;
        }
    }
}
