using Microsoft.Maui.Graphics.Text;
using FENVORIO.Properties;
using System;
using System.Threading.Tasks;

namespace FENVORIO.Models
{
    /// <summary>
    /// Provides methods for executing SQL statements asynchronously.
    /// </summary>
    class SqlStatements
    {
        /// <summary>
        /// Escapes a value for use inside a quoted SQL string literal.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeSqlValue(string value)
        {
            // Makes a value fit inside the single-quoted literals the queries build. A quote is
            // doubled and a backslash is doubled, because MySQL-style literals treat the backslash
            // as an escape. For example, A'B\C becomes A''B\\C. The order of the two replaces does
            // not change the result, because the quote replacement adds no backslash. A null input
            // returns null, which String.Format renders as an empty string, so the query then
            // filters on an empty serial number. Only the serial number passes through here. The
            // LIMIT count is an int, and the date bounds go through CommonFunc.SqlDateTimeFromDt.
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Retrieves the last history record asynchronously.
        /// </summary>
        /// <param name="serialNo">The serial number of the record.</param>
        /// <returns>True if the query execution is successful; otherwise, false.</returns>
        public static async Task<bool> AsyncGetLastHistoryRecord(string serialNo)
        {
            // Constructing SQL query to get the last history record based on serial number
            return await SQL_Interface.Async_SQL_GetQueryAnswer(String.Format("SELECT * FROM `utms_history` WHERE `sn`='{0}' ORDER BY `datetime` DESC LIMIT 1", EscapeSqlValue(serialNo)));
        }

        /// <summary>
        /// Retrieves the last xx history records asynchronously.
        /// </summary>
        /// <param name="xx">Number of records to retrieve.</param>
        /// <param name="serialNo">The serial number of the records.</param>
        /// <returns>True if the query execution is successful; otherwise, false.</returns>
        public static async Task<bool> AsyncGetLastXXHistoryRecords(int xx, string serialNo)
        {
            // Constructing SQL query to get the last xx history records based on serial number
            return await SQL_Interface.Async_SQL_GetQueryAnswer(String.Format("SELECT `datetime`,`temp_min_set`,`temp_t1`,`temp_t2`,`temp_max_set` FROM `utms_history` WHERE `sn`='{1}' ORDER BY `datetime` DESC LIMIT {0}", xx, EscapeSqlValue(serialNo)));
        }

        /// <summary>
        /// Retrieves all history records asynchronously.
        /// </summary>
        /// <param name="serialNo">The serial number of the records.</param>
        /// <returns>True if the query execution is successful; otherwise, false.</returns>
        public static async Task<bool> AsyncGetAllHistoryRecord(string serialNo)
        {
            // Constructing SQL query to get all history records based on serial number
            return await SQL_Interface.Async_SQL_GetQueryAnswer(String.Format("SELECT `datetime`,`temp_min_set`,`temp_t1`,`temp_t2`,`rele_heat_is_on`,`temp_max_set`,`rele_cool_is_on`,`door_is_open` FROM `utms_history` WHERE `sn`='{0}'", EscapeSqlValue(serialNo)));
        }

        /// <summary>
        /// Retrieves history records within a specified date-time range asynchronously.
        /// </summary>
        /// <param name="sqlFrom">The start date-time.</param>
        /// <param name="sqlTo">The end date-time.</param>
        /// <param name="serialNo">The serial number of the records.</param>
        /// <returns>True if the query execution is successful; otherwise, false.</returns>
        public static async Task<bool> AsyncGetHistoryRecord(DateTime sqlFrom, DateTime sqlTo, string serialNo)
        {
            // Constructing SQL query to get history records within a date-time range based on serial number
            return await SQL_Interface.Async_SQL_GetQueryAnswer(String.Format("SELECT `datetime`,`temp_min_set`,`temp_t1`,`temp_t2`,`rele_heat_is_on`,`temp_max_set`," +
                "`rele_cool_is_on`,`door_is_open` FROM `utms_history` WHERE `datetime` >= '{0}' AND `datetime` <= '{1}' AND `sn` = '{2}'", CommonFunc.SqlDateTimeFromDt(sqlFrom), CommonFunc.SqlDateTimeFromDt(sqlTo), EscapeSqlValue(serialNo)));
        }
    }
}
