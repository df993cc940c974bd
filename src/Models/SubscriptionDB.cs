/*
 * Reads and updates the user_info table in the subscriptions database. Login checks email and
 * password, flags inactive or expired accounts, stores the credentials in Global, and then calls
 * LoadSubscription, which fills the Global subscription fields from the row for the same email.
 * Each method opens through IsConnect, uses only the first row, and closes before the next step;
 * on an exception it closes any open connection and passes the message to DEBUG.ShowMessage.
 * Columns are read by position, so the code depends on the table's column order.
 */
using MySql.Data.MySqlClient;
using Renmenia.ViewModels;
using System;
using System.Data;
using System.Security.Authentication;
using System.Text;
using System.Timers;
using System.Windows;

namespace Renmenia.Models
{
    public class SubscriptionDB: DBConnection
    {
        /// <summary>
        /// Set from Login's result and cleared by Logout.
        /// </summary>
        public bool IsLoggedIn { get; set; }

        /// <summary>
        /// Server, user and password come from the appSettings keys DbServer, DbUser and
        /// DbPassword; the database name is fixed.
        /// </summary>
        public SubscriptionDB()
        {
            Server = Setting("DbServer", "203.0.113.10");
            DatabaseName = "subscriptions";
            UserName = Setting("DbUser", "");
            Password = Setting("DbPassword", "");
        }

        /// <summary>
        /// Reads the first row for the email: column 9 is the plan code, column 10 a date string,
        /// and column 14 the cancel flag. If no row matches, the Global values are left unchanged.
        /// </summary>
        public void LoadSubscription(string userEmail)
        {

            try
            {
                if (this.IsConnect())
                {
                    string sql_cmd = "SELECT * FROM user_info WHERE email=@email";
                    MySqlCommand cmd = new MySqlCommand(sql_cmd, Connection);
                    cmd.Parameters.AddWithValue("@email", userEmail);
                    MySqlDataReader dataReader = cmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        // Subscription type by plan code: Monthly, 6 Month, 1 Year, 2 Year
                        string SubscriptionCode = dataReader.GetString(9);
                        // Equals is case-sensitive, so e.g. rvpn-m falls through to an empty
                        // SubscriptionType.
                        if (SubscriptionCode.Equals("RVPN-M"))
                            Global.SubscriptionType = "Monthly Subscription";
                        else if (SubscriptionCode.Equals("RVPN-6"))
                            Global.SubscriptionType = "6 Month Subscription";
                        else if (SubscriptionCode.Equals("RVPN-Y"))
                            Global.SubscriptionType = "1 Year Subscription";
                        else if (SubscriptionCode.Equals("RVPN-2Y"))
                            Global.SubscriptionType = "2 Year Subscription";
                        else
                            Global.SubscriptionType = "";

                        // Subscription Details
                        string capturedDateTime = dataReader.GetString(10);
                        // Parse uses the current culture and throws on text it cannot read; the
                        // catch below then closes the connection.
                        DateTime dt = DateTime.Parse(capturedDateTime);
                        // if cancelled = 1 (Cancel Subscription)
                        int cancelled = dataReader.GetInt32(14);
                        
                        // A cancel value other than 0 or 1 leaves the statement and the cancelled
                        // flag unchanged.
                        if (cancelled == 0)
                        {
                            // Both branches build the same text, the weekday name, a comma, then
                            // two-digit day, two-digit month and four-digit year separated by
                            // spaces; only the cancelled flag differs.
                            Global.SubscriptionStatement = (dt.DayOfWeek.ToString() + ", " + dt.ToString("dd MM yyyy"));
                            Global.IsSubScriptionCancelled = false;
                        }
                        else if (cancelled == 1)
                        {
                            Global.SubscriptionStatement = (dt.DayOfWeek.ToString() + ", " + dt.ToString("dd MM yyyy"));
                            Global.IsSubScriptionCancelled = true;
                        }

                        // Only the first matching row is used.
                        break;
                    }

                    Close();

                }

            }
            catch (Exception e)
            {
                if (Connection != null) Close();
                DEBUG.ShowMessage(e.Message);
            }
        }

        /// <summary>
        /// Succeeds only when a row matches both email and password, its status in column 5 is not
        /// inactive, and its expiry in column 10 is later than now. An inactive or expired match
        /// sets Global.AccountInactive and returns false at once without loading the subscription.
        /// No match leaves success false but still calls LoadSubscription.
        /// </summary>
        public bool Login(string user, string pwd)
        {
            bool success = false;
            // Cleared first, so a flag from an earlier attempt does not carry over.
            Global.AccountInactive = false;

            try
            {
                if (this.IsConnect())
                {
                    string sql_cmd = "SELECT * FROM user_info WHERE email=@email AND password=@password";
                    MySqlCommand cmd = new MySqlCommand(sql_cmd, Connection);
                    cmd.Parameters.AddWithValue("@email", user);
                    cmd.Parameters.AddWithValue("@password", pwd);
                    MySqlDataReader dataReader = cmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        string sub_status = dataReader.GetString(5);
                        DateTime expireDt = dataReader.GetDateTime(10);

                        // Expiry is compared with local time; an account whose expiry is exactly
                        // now counts as expired.
                        if (sub_status.CompareTo("inactive") == 0 || DateTime.Now >= expireDt)
                        {
                            Global.AccountInactive = true; 
                            Close();
                            return success;
                        }

                        success = true;
                        Global.LoggedInUser = user;
                        Global.Password = pwd;
                        break;
                    }

                    // Closing here lets LoadSubscription's IsConnect open a new connection instead
                    // of returning true for this one, which still has a reader open on it.
                    Close();

                    LoadSubscription(user);
                }


            }
            catch (Exception e)
            {
                if (Connection != null) Close();
                DEBUG.ShowMessage(e.Message);
            }

            // Stores the result in IsLoggedIn and returns the same value.
            return IsLoggedIn = success;
        }

        /// <summary>
        /// Clears only the local flag and the Global credentials; no database call is made.
        /// </summary>
        public void Logout()
        {
            IsLoggedIn = false;
            Global.LoggedInUser = "";
            Global.Password = "";
        }

        /// <summary>
        /// Finds the logged-in user's id (column 0) by email, closes, reconnects and writes the new
        /// password to that row. Returns false when no row matches or on any exception, and true
        /// once the update has run, whatever the number of rows changed.
        /// </summary>
        public bool ChangePassword(string newPassword )
        {
            bool success = false;

            try
            {
                if (this.IsConnect())
                {
                    int userId = -1;
                    string sql_cmd = "SELECT * FROM user_info WHERE email=@email";
                    MySqlCommand cmd = new MySqlCommand(sql_cmd, Connection);
                    cmd.Parameters.AddWithValue("@email", Global.LoggedInUser);

                    MySqlDataReader dataReader = cmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        userId = dataReader.GetInt32(0);
                        break;
                    }
                    Close();


                    // -1 means no matching row was found; the second IsConnect opens a new
                    // connection because Close cleared the previous one.
                    if (userId > -1 && this.IsConnect())
                    {
                        string queryString = "UPDATE user_info set password=@password WHERE user_id=@userId";
                        MySqlCommand cmdSet = new MySqlCommand(queryString, Connection);
                        cmdSet.Parameters.AddWithValue("@password", newPassword);
                        cmdSet.Parameters.AddWithValue("@userId", userId);

                        MySqlDataReader dataReaderSet = cmdSet.ExecuteReader();
                        Close();

                        success = true;
                    }
                }
            }
            catch (Exception e)
            {
                if (Connection != null) Close();
                DEBUG.ShowMessage(e.Message);
            }

            return success;
        }

    }
}
