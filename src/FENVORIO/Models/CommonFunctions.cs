using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.IO;
using System.Threading.Tasks;

namespace FENVORIO.Models
{
    /// <summary>
    /// Provides common functions used across the application.
    /// </summary>
    internal class CommonFunc
    {
        /// <summary>
        /// Only one alert is shown at a time. Calls made while one is open are dropped, not queued.
        /// </summary>
        private static bool alertIsDisplayed = false; // Flag to indicate if an alert is currently displayed
        private static bool alertAnswer = false; // Flag to store the answer received from the alert
        /// <summary>
        /// Starts true and is set false once AnswerAlertNoAsync has an answer. Callers have to set
        /// it back to true before polling for a new answer.
        /// </summary>
        private static bool alertWaitingForAnswer = true; // Flag to indicate if the application is waiting for an answer to an alert

        #region Public Properties

        /// <summary>
        /// Gets or sets the answer received from the alert.
        /// </summary>
        public static bool AlertAnswer
        {
            get { return alertAnswer; }
            set { alertAnswer = value; }
        }

        /// <summary>
        /// Gets or sets the flag to indicate if the application is waiting for an answer to an alert.
        /// </summary>
        public static bool AlertWaitingForAnswer
        {
            get { return alertWaitingForAnswer; }
            set { alertWaitingForAnswer = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Displays an alert asynchronously.
        /// </summary>
        /// <param name="textTitle">The title of the alert.</param>
        /// <param name="textAlert">The message of the alert.</param>
        /// <param name="textButton">The text of the button on the alert.</param>
        /// <returns>Task.</returns>
        public static Task ShowAlert(string textTitle, string textAlert, string textButton = "OK")
        {
            if (!alertIsDisplayed)
            {
                // DisplayAlert has to run on the UI thread, so the call is posted there. The
                // returned task is already complete, so awaiting ShowAlert does not wait for the
                // user.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    alertIsDisplayed = true;
                    if (Application.Current != null && Application.Current.MainPage != null)
                    {
                        await Application.Current.MainPage.DisplayAlert(textTitle, textAlert, textButton);
                    }
                    alertIsDisplayed = false;
                });
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Displays an alert without waiting for user response.
        /// </summary>
        /// <param name="textTitle">The title of the alert.</param>
        /// <param name="textAlert">The message of the alert.</param>
        /// <param name="textButton">The text of the button on the alert.</param>
        public static void ShowAlertNoAsync(string textTitle, string textAlert, string textButton = "OK")
        {
            if (!alertIsDisplayed)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    alertIsDisplayed = true;
                    if (Application.Current != null && Application.Current.MainPage != null)
                    {
                        await Application.Current.MainPage.DisplayAlert(textTitle, textAlert, textButton);
                    }
                    alertIsDisplayed = false;
                });
            }
        }

        /// <summary>
        /// Displays a question alert without waiting for user response; the answer is stored in AlertAnswer.
        /// </summary>
        /// <param name="textTitle">The title of the alert.</param>
        /// <param name="textAlert">The message of the alert.</param>
        /// <param name="textOkButton">The text of the OK button on the alert.</param>
        /// <param name="textCancelButton">The text of the Cancel button on the alert.</param>
        public static void AnswerAlertNoAsync(string textTitle, string textAlert, string textOkButton, string textCancelButton)
        {
            if (!alertIsDisplayed)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    alertIsDisplayed = true;
                    if (Application.Current != null && Application.Current.MainPage != null)
                    {
                        // When there is no page, alertAnswer keeps its previous value, but the
                        // wait flag is still cleared.
                        alertAnswer = await Application.Current.MainPage.DisplayAlert(textTitle, textAlert, textOkButton, textCancelButton);
                    }
                    alertIsDisplayed = false;
                    // Cleared after alertAnswer is stored, so a poller that sees false reads the
                    // final answer.
                    AlertWaitingForAnswer = false;
                });
            }
        }

        /// <summary>
        /// Extracts the serial number from a text string.
        /// </summary>
        /// <param name="textFrom">The text string from which to extract the serial number.</param>
        /// <returns>The extracted serial number.</returns>
        public static string GetSnFromText(string textFrom)
        {
            string result = String.Empty;
            if (!String.IsNullOrEmpty(textFrom))
            {
                int pos1 = textFrom.IndexOf("(");
                int pos2 = textFrom.IndexOf(")");
                // Uses the first '(' and the first ')'. For "Unit (A12)", pos1 is 5, pos2 is 9 and
                // the result is "A12". "()" or a ')' before the '(' gives an empty string.
                if ((pos1 > -1) && (pos2 > 0) && (pos2 - pos1 > 1))
                {
                    result = textFrom.Substring(pos1 + 1, pos2 - pos1 - 1);
                }
            }
            return result;
        }

        /// <summary>
        /// Converts a SQL datetime string to a DateTime object.
        /// </summary>
        /// <param name="sqlText">The SQL datetime string to convert.</param>
        /// <returns>A DateTime object representing the provided SQL datetime.</returns>
        public static DateTime DtFromSqlDateTime(string sqlText)
        {
            // Falls back to the current time when the text does not split into six parts or
            // parsing fails.
            DateTime result = DateTime.Now;
            try
            {
                // "yyyy-MM-dd HH:mm:ss" splits into six parts. A fractional seconds part adds a
                // seventh, so such text is rejected.
                string[] arrayOfValues = sqlText.Split(new char[] { '-', ' ', ':', '.' });
                if (arrayOfValues.Length == 6)
                {
                    // A third field longer than 3 characters is taken to be the year, as in
                    // "dd.MM.yyyy HH:mm:ss", so it is swapped with the first field.
                    if (arrayOfValues[2].Length > 3)
                    {
                        string tmpText = arrayOfValues[0];
                        arrayOfValues[0] = arrayOfValues[2];
                        arrayOfValues[2] = tmpText;
                    }
                    result = new DateTime(int.Parse(arrayOfValues[0]), int.Parse(arrayOfValues[1]), int.Parse(arrayOfValues[2]), int.Parse(arrayOfValues[3]), int.Parse(arrayOfValues[4]), int.Parse(arrayOfValues[5]));
                }
            }
            catch (Exception ex)
            {
                ShowAlert("CHYBA", ex.Message, "OK");
            }
            return result;
        }

        /// <summary>
        /// Converts a DateTime object to a SQL datetime string.
        /// </summary>
        /// <param name="dt">The DateTime object to convert.</param>
        /// <returns>A SQL datetime string representing the provided DateTime.</returns>
        public static string SqlDateTimeFromDt(DateTime dt)
        {
            try
            {
                return dt.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception ex)
            {
                ShowAlert("CHYBA", ex.Message, "OK");
                return String.Empty;
            }
        }

        /// <summary>
        /// Displays a message indicating that a feature is not implemented yet.
        /// </summary>
        public static async void NotImplementedYet()
        {
            await ShowAlert("OMLUVA", "Tato funkce se připravuje až pro následující verze. \n\nDěkuji za pochopení", "ROZUMÍM");
        }

        /// <summary>
        /// Extracts a specific record from a SQL string.
        /// </summary>
        /// <param name="sqlText">The SQL string from which to extract the record.</param>
        /// <param name="recNo">The number of the record to extract.</param>
        /// <returns>The extracted record.</returns>
        public static string RecordFromSQLString(string sqlText, int recNo)
        {
            // Create an instance of StringReader to read lines from sqlText
            StringReader strReader = new StringReader(sqlText);

            // Initialize a string to store the result
            string result = "";

            // Read lines from sqlText until the end
            string line;
            // Returns the trimmed rest of the first line that starts with "RECORD(n):", or an
            // empty string if no line does. With recNo 2, "RECORD(2): a;b" gives "a;b".
            while ((line = strReader.ReadLine()) != null)
            {
                // Construct the string to search for (e.g. "RECORD(1):")
                string strHeader = string.Format("RECORD({0}):", recNo);

                // Check if the line starts with the constructed string
                if (line.StartsWith(strHeader))
                {
                    // Extract the result from the line and break the loop
                    result = line.Substring(line.IndexOf(":") + 1).Trim();
                    break;
                }
            }

            // Return the result
            return result;
        }

        /// <summary>
        /// Finds the index of a repeated character in a string.
        /// </summary>
        /// <param name="strToSearch">The string to search in.</param>
        /// <param name="myChar">The character to search for.</param>
        /// <param name="repeatCounter">The number of times the character should be repeated.</param>
        /// <returns>The index of the repeated character, or -1 if not found.</returns>
        public static int IndexOfRepeatedChar(string strToSearch, char myChar, int repeatCounter)
        {
            // Returns the index of the repeatCounter-th occurrence. ("AB 12 rest", ' ', 2) finds 2
            // and then 5, and returns 5. A repeatCounter of 0 or less, or too few occurrences,
            // gives -1.
            int result = -1;
            int fromIndex = 0;
            while (repeatCounter > 0)
            {
                // After a match on the last character, fromIndex equals the length. This stops the
                // search before IndexOf is called with it.
                if (fromIndex >= strToSearch.Length)
                {
                    result = -1;
                    break;
                }
                else
                {
                    result = strToSearch.IndexOf(myChar, fromIndex);
                    fromIndex = result + 1;
                    repeatCounter--;
                }
                if (result == -1)
                {
                    break;
                }
            }
            return result;
        }
        
        #endregion
    }
}
