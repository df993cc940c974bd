/*
 * Changes the logged-in user's password in the radcheck table of the radius database, where the
 * password is stored as a Cleartext-Password attribute row. The row is first found by username and
 * the current Global.Password, so no row, and no change, results when that value does not match.
 * The row's value column is then updated by id on a second connection.
 */
using MySql.Data.MySqlClient;
using Renmenia.ViewModels;
using System;
using System.Data;
using System.Security.Authentication;

namespace Renmenia.Models
{
    public class UserDB : DBConnection
    {
        /// <summary>
        /// Uses the same appSettings keys as SubscriptionDB; only the database name differs.
        /// </summary>
        public UserDB()
        {
            Server = Setting("DbServer", "203.0.113.10");
            DatabaseName = "radius";
            UserName = Setting("DbUser", "");
            Password = Setting("DbPassword", "");
        }

        public bool ChangePassword(string newPassword )
        {
            bool success = false;

            try
            {
                if (this.IsConnect())
                {
                    int userId = -1;
                    string sql_cmd = "SELECT * FROM radcheck WHERE username=@username AND attribute='Cleartext-Password' AND value=@value";
                    MySqlCommand cmd = new MySqlCommand(sql_cmd, Connection);
                    cmd.Parameters.AddWithValue("@username", Global.LoggedInUser);
                    cmd.Parameters.AddWithValue("@value", Global.Password);

                    MySqlDataReader dataReader = cmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        // Column 0 is read as the row id used by the update below; -1 stays when
                        // no row matches.
                        userId = dataReader.GetInt32(0);
                        break;
                    }
                    Close();


                    if (userId > -1 && this.IsConnect())
                    {
                        string queryString = "UPDATE radcheck set value=@value WHERE id=@id";
                        MySqlCommand cmdSet = new MySqlCommand(queryString, Connection);
                        cmdSet.Parameters.AddWithValue("@value", newPassword);
                        cmdSet.Parameters.AddWithValue("@id", userId);

                        MySqlDataReader dataReaderSet = cmdSet.ExecuteReader();
                        Close();

                        // Success means the update ran; the number of rows changed is not checked.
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
