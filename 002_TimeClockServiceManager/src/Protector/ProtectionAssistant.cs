using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace TimeClockServiceManager.Protector
{
    /// <summary>
    /// Keeps the times that the licence and trial rules rest on, encrypted, in the database: the
    /// last Download Request and the last time the licence was confirmed.
    /// </summary>
    public class ProtectionAssistant
    {
        private const string REQUEST = "Request";
        private const string LAST_LOAD = "LastLoad";

        private readonly string _ConnectionString;
        private readonly Crypto _Crypto;

        public ProtectionAssistant(string connectionString, Crypto crypto)
        {
            _ConnectionString = connectionString;
            _Crypto = crypto;
        }

        /// <summary>
        /// Records a Download Request made now.
        /// </summary>
        public void SetRequest()
        {
            Write(REQUEST, DateTime.Now);
        }

        /// <summary>
        /// The time of the last Download Request; DateTime.MinValue before the first one.
        /// </summary>
        public DateTime GetRequest()
        {
            return Read(REQUEST) ?? DateTime.MinValue;
        }

        /// <summary>
        /// Records that the licence was confirmed now; disable records DateTime.MinValue instead,
        /// so that the service counts as offline for ever.
        /// </summary>
        public void SetLastLoad(bool disable)
        {
            Write(LAST_LOAD, disable ? DateTime.MinValue : DateTime.Now);
        }

        /// <summary>
        /// Throws when nothing was ever recorded.
        /// </summary>
        public DateTime GetLastLoad()
        {
            DateTime? lastLoad = Read(LAST_LOAD);
            if (lastLoad == null)
            {
                throw new InvalidOperationException("No last load is recorded.");
            }

            return lastLoad.Value;
        }

        private void Write(string name, DateTime value)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand("PR_SetProtectionValue", connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddWithValue("@Name", name);
                command.Parameters.AddWithValue("@Value", _Crypto.EncryptString(value.Ticks.ToString(CultureInfo.InvariantCulture)));
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        private DateTime? Read(string name)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand("PR_GetProtectionValue", connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddWithValue("@Name", name);
                connection.Open();
                var value = command.ExecuteScalar() as string;
                if (value == null)
                {
                    return null;
                }

                return new DateTime(long.Parse(_Crypto.DecryptString(value), CultureInfo.InvariantCulture));
            }
        }
    }
}
