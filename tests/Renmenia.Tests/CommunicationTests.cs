/*
 * Exercises Communication against the account API fixture: it parses login replies as JSON, checks
 * the prefixed error strings for unreachable and malformed addresses, checks requestGet and
 * PingTest as reachability tests, and round-trips DecodeBase64. One fixture server is shared by
 * every test in the class.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Renmenia.Globals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renmenia.Tests
{
    public class CommunicationTests : IClassFixture<AccountApiFixture>
    {
        private readonly AccountApiFixture api;

        public CommunicationTests(AccountApiFixture api)
        {
            this.api = api;
        }

        private string LoginUrl(string email, string password)
        {
            // The email is appended straight after Communication._Get_Login and nothing is
            // URL-escaped, so test values must not contain characters such as & or spaces.
            return api.BaseUrl + Communication._Get_Login + email + "&psw=" + password + "&ip=127.0.0.1&imei=test-device";
        }

        [Fact]
        public async Task Login_of_a_known_account_returns_the_account_its_servers_and_products()
        {
            JObject reply = JObject.Parse(await Communication.CallWebAPI(LoginUrl("demo@example.com", "demo123")));

            Assert.Equal("demo@example.com", (string)reply["sys"][0]["username"]);
            Assert.Equal("1001", (string)reply["sys"][0]["userid"]);
            Assert.NotEmpty((JArray)reply["server"]["serverList"]);
            // The count of four comes from the products in the fixture's data.json.
            Assert.Equal(4, ((JArray)reply["product"]["productList"]).Count);
        }

        [Fact]
        public async Task Login_with_a_wrong_password_returns_erro()
        {
            JObject reply = JObject.Parse(await Communication.CallWebAPI(LoginUrl("demo@example.com", "wrong")));

            // A refused login is not an HTTP failure; the reply carries "erro" where the username
            // would be.
            Assert.Equal("erro", (string)reply["sys"][0]["username"]);
        }

        [Fact]
        public async Task An_address_where_nothing_listens_gives_the_server_error()
        {
            // Nothing listens at UnusedUrl, so the request is refused and CallWebAPI returns a
            // string rather than throwing.
            string reply = await Communication.CallWebAPI(AccountApiFixture.UnusedUrl, Communication._Get_Url);

            Assert.Equal(Communication._Exception_Prefix + "CONNECTION_STATUS_SERVER_ERROR", reply);
        }

        [Fact]
        public async Task A_malformed_address_gives_the_address_error()
        {
            // Text that cannot be parsed as a URI gives the address error, which is kept apart
            // from the server error above.
            string reply = await Communication.CallWebAPI("not an address", Communication._Get_Url);

            Assert.Equal(Communication._Exception_Prefix + "CONNECTION_STATUS_ADDRESS_ERROR", reply);
        }

        [Fact]
        public void Server_test_is_true_for_a_server_that_answers_and_false_where_nothing_listens()
        {
            Assert.True(Communication.requestGet(api.BaseUrl + Communication._Get_Url));
            Assert.False(Communication.requestGet(AccountApiFixture.UnusedUrl));
        }

        [Fact]
        public async Task Ping_test_of_a_reachable_server_answers_without_waiting_for_console_input()
        {
            TextReader console = Console.In;
            using (var input = new AnonymousPipeServerStream(PipeDirection.Out))
            {
                // Console input that stays open and never gives a line
                Console.SetIn(new StreamReader(new AnonymousPipeClientStream(PipeDirection.In, input.ClientSafePipeHandle)));
                try
                {
                    Task<bool> ping = Task.Run(() => Communication.PingTest("127.0.0.1"));

                    // Racing the ping against a ten-second delay turns a hang into a failed
                    // assertion instead of a stuck test run.
                    Assert.Same(ping, await Task.WhenAny(ping, Task.Delay(10000)));
                    Assert.True(await ping);
                }
                finally
                {
                    // Restores the real console input even when an assertion throws, so later
                    // tests are not left reading the pipe.
                    Console.SetIn(console);
                }
            }
        }

        [Fact]
        public void A_base64_V2Ray_config_decodes_to_its_text()
        {
            // The non-ASCII remark checks that the bytes are decoded as UTF-8 rather than as
            // ASCII.
            string config = "{\"inbounds\":[{\"listen\":\"127.0.0.1\",\"port\":10809,\"protocol\":\"http\"}],\"remarks\":\"東京\"}";

            string decoded = Communication.DecodeBase64(Convert.ToBase64String(Encoding.UTF8.GetBytes(config)));

            Assert.Equal(config, decoded);
        }
    }
}
