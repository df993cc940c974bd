/*
 * Checks that PrepareConf rewrites Temp\<Location_Id>.ovpn for Global.ServerLocation: a bare
 * auth-user-pass line gains the auth file path, and every other line stays as it was.
 */
using System.IO;
using Renmenia.Models;
using Xunit;

namespace Renmenia.Tests
{
    public class ManageConnectionTests
    {
        [Fact]
        public void PrepareConf_points_auth_user_pass_at_the_auth_file_and_keeps_the_other_lines()
        {
            Directory.CreateDirectory("Temp");
            string file = "Temp\\" + 42 + ".ovpn";
            // The auth-user-pass-verify line starts with the same word, so it shows that only an
            // exact match is rewritten.
            File.WriteAllLines(file, new[] { "client", "remote 127.0.0.1 1194", "auth-user-pass", "auth-user-pass-verify check.sh via-env" });
            Global.ServerLocation = new LocationData { Location_Id = 42 };

            ManageConnection.PrepareConf();

            // The C# literal puts two backslashes into the file, which OpenVPN reads as a single
            // backslash.
            Assert.Equal(new[] { "client", "remote 127.0.0.1 1194", "auth-user-pass Temp\\\\auth.txt", "auth-user-pass-verify check.sh via-env" },
                File.ReadAllLines(file));
            File.Delete(file);
        }
    }
}
