/*
 * Wraps ADO.NET calls to stored procedures. Each call opens its own connection from the stored
 * connection string and builds a StoredProcedure command whose parameters come from a flat
 * name/value array. It then executes the command and disposes everything before returning. Read,
 * ReadList and ReadListAsync turn rows into objects through a caller's callback, and
 * GetScalarAsync returns one value. The Insert overloads, Update and Delete execute without
 * reading rows, and one Insert also reads back an in/out integer parameter. The installer and
 * protection helpers it creates receive the same connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using TimeClockServiceManager.Model;
using TimeClockServiceManager.Protector;

namespace TimeClockServiceManager.Data
{
    public class Db
    {
        private readonly string _ConnectionString;

        public Db(string connectionString)
        {
            _ConnectionString = connectionString;
        }
      
        /// <summary>
        /// sql is a stored procedure name, not SQL text. Only the first row of the first result set
        /// is passed to make; with no rows the result is default(T), for example null for a class.
        /// </summary>
        public T Read<T>(string sql, Func<IDataReader, T> make, object[] parms = null)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);

                connection.Open();
                var item = default(T);             
                var reader = command.ExecuteReader();               
                if (reader.Read())
                {
                    item = make(reader);
                }

                return item;
            }
        }

        /// <summary>
        /// Unlike Read, this walks every result set the procedure returns and calls make once per
        /// row in order. No rows gives an empty list, not null.
        /// </summary>
        public List<T> ReadList<T>(string sql, Func<IDataReader, T> make, params object[] parms)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);

                connection.Open();
                var list = new List<T>();
                var reader = command.ExecuteReader();
                do
                {
                    while (reader.Read())
                    {
                        list.Add(make(reader));
                    }
                } while (reader.NextResult());

                return list;
            }
        }

        /// <summary>
        /// The callback receives the list itself, so it may add one item per row, several, or none
        /// to skip a row.
        /// </summary>
        public async Task<List<T>> ReadListAsync<T>(string sql, Action<IDataReader, List<T>> addToList, object[] parms = null)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);

                connection.Open();
                var list = new List<T>();
                using (var reader = await command.ExecuteReaderAsync())
                {
                    do
                    {
                        while (await reader.ReadAsync())
                        {
                            addToList(reader, list);
                        }
                    } while (await reader.NextResultAsync());
                }               
                return list;
            }
        }
        /// <summary>
        /// Returns the first column of the first row; with no rows ExecuteScalar yields null, and a
        /// SQL NULL comes back as DBNull.Value.
        /// </summary>
        public async Task<object> GetScalarAsync(string sql, object[] parms = null)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);

                await connection.OpenAsync();
                return await command.ExecuteScalarAsync();
            }
        }

        /// <summary>
        /// outputParam names an InputOutput int parameter and gives its starting value. After
        /// execution the ref argument is replaced by a new tuple holding the value the procedure
        /// set, read through AsInt so DBNull or a non-number becomes 0. That same tuple is
        /// returned, and a null outputParam gives null.
        /// </summary>
        public Tuple<string, int> Insert(string sql, object[] parms, ref Tuple<string, int> outputParam)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);
                SetOutputParameter(command, outputParam);

                connection.Open();
                command.ExecuteScalar();   
                if (outputParam != null)
                {
                    outputParam = Tuple.Create<string, int>(outputParam.Item1, command.Parameters[outputParam.Item1].Value.AsInt(0));
                }
                return outputParam;
            }
        }

        public void Insert(string sql, params object[] parms)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);

                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public void Update(string sql, params object[] parms)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = sql;
                command.CommandType = CommandType.StoredProcedure;
                SetParameters(command, parms);

                connection.Open();
                command.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Runs exactly as Update does: a stored procedure executed without reading rows.
        /// </summary>
        public void Delete(string sql, params object[] parms )
        {
            Update(sql, parms);
        }
        public ProtectionAssistant GetProtectionAssistant(Crypto crypto)
        {
            return new ProtectionAssistant(_ConnectionString, crypto);
        }
        public DatabaseInstaller GetDatabaseInstaller()
        {
            return new DatabaseInstaller(_ConnectionString);
        }

        #region PRIVATE METHODS

        private void SetParameters(SqlCommand command, object[] parms)
        {
            if (parms != null && parms.Length > 0)
            {
                for (var i = 0; i < parms.Length; i += 2)
                {
                    var paramName = parms[i].ToString();
                    // Empty strings are sent as NULL, and the caller's array is changed in place
                    // to hold null in that slot.
                    if(parms[i+1] is string && (string)parms[i+1] == "")
                    {
                        parms[i + 1] = null;
                    }
                    // A parameter whose Value is null is treated by ADO.NET as not supplied, so
                    // null becomes DBNull.Value to reach the procedure as SQL NULL.
                    object paramValue = parms[i + 1] ?? DBNull.Value;
                    var param = command.CreateParameter();
                    param.ParameterName = paramName;
                    param.Value = paramValue;
                    command.Parameters.Add(param);
                }
            }
        }

        private void SetOutputParameter(SqlCommand command, Tuple<string, int> outputParam)
        {
            if (outputParam == null)
            {
                return;
            }
            var param = command.CreateParameter();
            // InputOutput rather than Output so the starting value in Item2 is also sent to the
            // procedure.
            param.Direction = ParameterDirection.InputOutput;
            param.ParameterName = outputParam.Item1;
            param.Value = outputParam.Item2;
            command.Parameters.Add(param);
        }
        #endregion
    }
}
