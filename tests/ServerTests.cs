using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using Provisioning_Utils;
using Xunit;

public class StubServer : IDisposable
{
    public EvdezaStub.EvdezaStub stub;

    public StubServer()
    {
        int port = new Uri(ProvisioningConf.getStringValue(ProvisioningConstants.ACCOUNTS_SERVER)).Port;
        stub = new EvdezaStub.EvdezaStub(port, "admin", "secret");
        stub.start();
        ProvisioningUtil.getAuthToken("admin", "secret");
    }

    public void Dispose()
    {
        stub.stop();
    }
}

public class ServerTests : IClassFixture<StubServer>
{
    static UserEntry newUser()
    {
        string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
        UserEntry entry = new UserEntry("guid-" + name, new List<string> { name + "@example.com", name + "@example.org" }, name + " Doe", name, "US", "UTC", "en");
        ProvisioningUtil.addUser(entry);
        return entry;
    }

    static UserEntry find(List<UserEntry> users, string evdezaId)
    {
        return users.Find(u => u.evdezaId == evdezaId);
    }

    static List<UserEntry> all()
    {
        return ProvisioningUtil.fetchUsers(1000, 0, false);
    }

    [Fact]
    public void Sign_in_keeps_the_token_and_a_wrong_password_gives_its_code()
    {
        string token = ProvisioningUtil.getAuthToken("admin", "secret");
        Assert.False(string.IsNullOrEmpty(token));
        Assert.Equal(token, ProvisioningUtil.AUTH_TOKEN);

        // A failed sign-in throws with the server's code and leaves the stored token unchanged,
        // and the other tests go on using that token.
        APIException exp = Assert.Throws<APIException>(() => ProvisioningUtil.getAuthToken("admin", "wrong"));
        Assert.Equal("U110", exp.getErrorCode());
        Assert.Equal(token, ProvisioningUtil.AUTH_TOKEN);
    }

    [Fact]
    public void Add_takes_the_new_id()
    {
        UserEntry entry = newUser();
        Assert.False(string.IsNullOrEmpty(entry.evdezaId));

        Assert.True(ProvisioningUtil.addUser("g2", new List<string> { "field" + entry.evdezaId + "@example.com" }, "F N", "FN", "US", "UTC", "en"));
        // Adding the same entry again reuses its addresses, so the server answers U106.
        APIException exp = Assert.Throws<APIException>(() => ProvisioningUtil.addUser(entry));
        Assert.Equal("U106", exp.getErrorCode());
    }

    [Fact]
    public void List_pages_and_filters_enabled_users()
    {
        UserEntry first = newUser();
        UserEntry second = newUser();
        int count = all().Count;

        List<UserEntry> page = ProvisioningUtil.fetchUsers(1, count - 2, false);
        Assert.Single(page);
        Assert.Equal(first.evdezaId, page[0].evdezaId);
        Assert.Equal(first.emailAddresses, page[0].emailAddresses);
        Assert.Equal(first.emailAddresses[0], page[0].primaryEmail);
        Assert.Equal(first.fullName, page[0].fullName);
        Assert.True(page[0].enabled);

        ProvisioningUtil.disableUser(first.guid, first.evdezaId);
        // Over those same two positions, only second is still enabled once first is disabled.
        List<UserEntry> enabled = ProvisioningUtil.fetchEnabledUsers(2, count - 2);
        Assert.Single(enabled);
        Assert.Equal(second.evdezaId, enabled[0].evdezaId);
    }

    [Fact]
    public void Update_changes_fields_and_keeps_the_login()
    {
        UserEntry entry = newUser();
        entry.displayName = "Changed";

        Assert.True(ProvisioningUtil.updateUser(entry));

        UserEntry stored = find(all(), entry.evdezaId);
        Assert.Equal("Changed", stored.displayName);
        Assert.True(stored.enabled);
    }

    [Fact]
    public void Disable_switches_the_login_off()
    {
        UserEntry entry = newUser();

        Assert.True(ProvisioningUtil.disableUser(entry.guid, entry.evdezaId));

        UserEntry stored = find(all(), entry.evdezaId);
        Assert.False(stored.enabled);
        Assert.Equal(entry.emailAddresses, stored.emailAddresses);
    }

    [Fact]
    public void Delete_removes_the_user_and_an_unknown_id_gives_U101()
    {
        UserEntry entry = newUser();

        Assert.True(ProvisioningUtil.deleteUser(entry.evdezaId));
        Assert.Null(find(all(), entry.evdezaId));

        APIException exp = Assert.Throws<APIException>(() => ProvisioningUtil.deleteUser(entry.evdezaId));
        Assert.Equal("U101:User not found", exp.getMessage());
    }

    [Fact]
    public void A_call_without_a_valid_token_gives_the_servers_error_and_is_logged()
    {
        string token = ProvisioningUtil.AUTH_TOKEN;
        ProvisioningUtil.AUTH_TOKEN = "not-issued";
        try
        {
            APIException exp = Assert.Throws<APIException>(() => all());
            Assert.Equal("API100", exp.getErrorCode());
        }
        finally
        {
            ProvisioningUtil.AUTH_TOKEN = token;
        }

        // The log must hold both the error body and the type name of the WebException behind it.
        string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Provisioning.log"));
        Assert.Contains("API Exception got : <EvdezaAPIError><error code='API100'", log);
        Assert.Contains("System.Net.WebException", log);
    }

    [Fact]
    public void Requests_go_through_the_configured_proxy_and_an_unreachable_server_gives_the_network_error()
    {
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Provisioning.conf");
        string shipped = File.ReadAllText(file);
        // The port is read before the file is overwritten, since afterwards ACCOUNTS_SERVER names
        // the unresolvable host.
        int port = new Uri(ProvisioningConf.getStringValue(ProvisioningConstants.ACCOUNTS_SERVER)).Port;
        try
        {
            // Only the proxy knows the way to evdeza.invalid.
            File.WriteAllText(file, "ACCOUNTS_SERVER=http://evdeza.invalid/\nAPI_SERVER=http://evdeza.invalid/api\n"
                + "HTTP_PROXY_HOST=localhost\nHTTP_PROXY_PORT=" + port + "\nHTTP_PROXY_USER=corp\\proxy\nHTTP_PROXY_PASSWORD=pw\n");

            Assert.False(string.IsNullOrEmpty(ProvisioningUtil.getAuthToken("admin", "secret")));
            Assert.NotEmpty(all());

            MethodInfo getProxy = typeof(ProvisioningUtil).GetMethod("getProxy", BindingFlags.NonPublic | BindingFlags.Static);
            // getProxy is private, so reflection calls it; the user "corp\proxy" is split into
            // domain corp and user name proxy.
            NetworkCredential user = ((WebProxy)getProxy.Invoke(null, new object[] { "http://evdeza.invalid/" })).Credentials.GetCredential(null, null);
            Assert.Equal("corp", user.Domain);
            Assert.Equal("proxy", user.UserName);
            // https takes the SSL proxy, and none is set.
            Assert.Null(getProxy.Invoke(null, new object[] { "https://evdeza.invalid/" }));

            // Nothing listens on localhost port 1, so the failed connection escapes as a
            // WebException rather than an APIException.
            File.WriteAllText(file, "API_SERVER=http://localhost:1/api\n");
            Assert.Throws<WebException>(() => all());
        }
        finally
        {
            File.WriteAllText(file, shipped);
        }
    }
}
