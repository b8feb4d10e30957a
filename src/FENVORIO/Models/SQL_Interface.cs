using Microsoft.Maui.Graphics.Text;
using System;
using System.Threading.Tasks;

namespace FENVORIO.Models
{
    /// <summary>
    /// Helper class for SQL interface operations.
    /// </summary>
    public static class SQL_Interface
    {
        /// <summary>
        /// One flag, query and response are shared by every caller, so a second query started
        /// before the first completes overwrites _QuerySQL and _sqlResponse, and both callers read
        /// the later response.
        /// </summary>
        private static bool _isRunning; // Indicates whether a SQL query is currently running

        // Private Constants ---------------------------------------------------------------------------
        private static string _HostSQL = Properties.Resources.SQL_ServerHostName; // Host SQL server name
        private static string _UserSQL = Properties.Resources.SQL_UserName; // User name for SQL connection
        private static string _PassSQL = Properties.Resources.SQL_UserNamePassword; // User password for SQL connection
        private static string _DbNameSQL = Properties.Resources.SQL_DatabaseName; // Database name
        private static string _QuerySQL = String.Empty; // SQL query string
        public static string _sqlResponse = String.Empty; // SQL response string
        private static string _sqlInterfacePage = Properties.Resources.SQL_InterfacePage; // SQL interface page

        /// <summary>
        /// Asynchronously performs a SQL query and returns the response.
        /// </summary>
        /// <param name="sqlStr">The SQL query string.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains a boolean indicating whether the query was successful ("Status:OK") or not.</returns>
        /// <example>
        /// This method asynchronously performs a SQL query and returns the response.
        /// 
        /// <code>
        /// string sqlQuery = "SELECT * FROM Users";
        /// var response = await SQL_Interface.Async_SQL_GetQueryAnswer(sqlQuery);
        /// if (response)
        /// {
        ///     Console.WriteLine("Query executed successfully.");
        /// }
        /// else
        /// {
        ///     Console.WriteLine("Query execution failed.");
        /// }
        /// </code>
        /// </example>
        public static async Task<bool> Async_SQL_GetQueryAnswer(string sqlStr)
        {
            await async_SQL_Query(sqlStr);
            // By this point the awaited query has cleared _isRunning, so WaitForRespopnse returns
            // at once. Success means "Status:OK" appears anywhere in the response.
            return WaitForRespopnse().Contains("Status:OK", System.StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Asynchronously performs a SQL query.
        /// </summary>
        /// <param name="sqlQuery">The SQL query string.</param>
        public static async Task async_SQL_Query(string sqlQuery)
        {
            _isRunning = true;
            _QuerySQL = sqlQuery;

            // If this call throws, the flag below is not cleared, and a later WaitForRespopnse
            // keeps waiting.
            _sqlResponse = await WebClient.SQL_Query(_HostSQL, _UserSQL, _PassSQL, _DbNameSQL, _QuerySQL, _sqlInterfacePage);
            _isRunning = false;
        }

        /// <summary>
        /// Retrieves the last response received from the SQL server.
        /// </summary>
        /// <returns>The last response string.</returns>
        public static string LastResponse()
        {
            return _sqlResponse;
        }
        /// <summary>
        /// Retrieves the last query sent to the SQL server.
        /// </summary>
        /// <returns>The last query string.</returns>
        public static string LastQuery()
        {
            return _QuerySQL;
        }

        /// <summary>
        /// Sets the flag to indicate that a SQL query is currently running.
        /// </summary>
        public static void IsRunning()
        {
            // This only raises the flag and starts no query. A WaitForRespopnse after it waits
            // until a running async_SQL_Query finishes.
            _isRunning = true;
        }

        /// <summary>
        /// Waits for the SQL response to be completed and returns the response.
        /// </summary>
        /// <returns>The completed response string.</returns>
        public static String WaitForRespopnse()
        {
            int counter = 0;
            while (_isRunning)
            {
                // Blocks the calling thread and checks the flag every 10 ms, with no time limit.
                Task.Delay(10).Wait();
                counter++;
            }
            return LastResponse();
        }
    }
}
