/*
 * Drives the account window through the harness as a user would, by tapping buttons and typing
 * into fields, then checks the window's texts, the saved preferences file and the server
 * replacement's log. The coded licence query is rebuilt here independently of the program and
 * compared with what it produces.
 */
using System.Text.Json;
using Xunit;

namespace TorraVia.Tests;

public class AccountTests
{
    // UTF-16 little-endian bytes in Base64, built byte by byte
    static string Utf16Base64(string s) =>
        Convert.ToBase64String(s.SelectMany(c => new[] { (byte)(c & 0xFF), (byte)(c >> 8) }).ToArray());

    // the licence query: checksum = sum of (char xor 2) + 2 over the plain query, then the query in Base64
    static string Coded(string login, string passwordHash)
    {
        var query = "account=0&src=WinAppEvraLor&dllver=5&login=" + login + "&guid=&dllhash=" + passwordHash;
        int chk = 0;
        // Each character adds its code XOR 2, plus 2; for example 'a' (97) adds 99 + 2 = 101.
        foreach (char c in query) chk += (c ^ 2) + 2;
        return "dll=2&c=" + chk + "&query=" + Utf16Base64(query);
    }

    /// <summary>
    /// Reads the preferences file the program wrote, to check the stored Login and Password values
    /// directly.
    /// </summary>
    static Dictionary<string, string> Stored(Harness app) =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(app.Folder, "preferences.json")));

    /// <summary>
    /// The state the window shows once the server has refused the login; the last connection must
    /// be a full day.month.year time stamp.
    /// </summary>
    static void AssertRefused(Harness app)
    {
        Assert.Equal("Login Incorrect", app.Text("AuthorizationValue"));
        Assert.Equal("Not Found", app.Text("AuthSubscriptionValue"));
        Assert.Equal("Off", app.Text("AccessValue"));
        Assert.Matches(@"^\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d$", app.Text("LastConnectionValue"));
        Assert.True(app.Visible("AccessDeniedAbsoluteLayout"));
    }

    [Fact]
    public void AccountWindow_ShowsRefusal_ChangesSavesAndKeepsLoginOverRestart()
    {
        // A tick file starts the server replacement, and its log is captured so the test can count
        // the authorisation requests.
        using var app = new Harness(tickFile: Harness.Ticks);
        var log = new StringWriter();
        app.Server.Log = log;

        Assert.Contains("ok", app.Run("tap AccountButton"));
        Assert.True(app.Visible("AuthorizerWindow"));
        AssertRefused(app);
        Assert.Equal("", app.Text("Auth_Username"));

        // The first tap switches to the input fields; tapping Cancel switches back without saving
        // anything.
        app.Run("tap AuthLeftButton");
        Assert.True(app.Visible("Input_Username") && !app.Visible("Auth_Username"));
        Assert.Equal(("Cancel", "Save"), (app.Text("AuthLeftButton"), app.Text("AuthRightButton")));
        app.Run("tap AuthLeftButton");
        Assert.True(app.Visible("Auth_Password") && !app.Visible("Input_Password"));
        Assert.Equal(("Change", "Refresh"), (app.Text("AuthLeftButton"), app.Text("AuthRightButton")));

        // Save stores the password as Base64 of UTF-16 and shows it masked.
        app.Run("tap AuthLeftButton", "text Input_Username trader1", "text Input_Password secret", "tap AuthRightButton");
        Assert.Equal(("trader1", "********"), (app.Text("Auth_Username"), app.Text("Auth_Password")));
        Assert.Equal(("trader1", Utf16Base64("secret")), (Stored(app)["Login"], Stored(app)["Password"]));

        // Splitting on the marker gives one piece more than there are matches, so the difference
        // between two counts is the number of new requests.
        int asked = log.ToString().Split("auth: 5").Length;
        var before = app.OnUi(p => p.LastConnection);
        app.Run("tap AuthRightButton");
        Assert.Equal(asked + 1, log.ToString().Split("auth: 5").Length);
        Assert.True(app.OnUi(p => p.LastConnection) > before);

        // The restarted program reads the same preferences file, so it restores the login and
        // decodes the stored password.
        app.Restart();
        Assert.True(app.Visible("AccessDeniedAbsoluteLayout"));
        app.Run("tap Denied_OpenAuthorizer");
        Assert.Equal(("trader1", "********"), (app.Text("Auth_Username"), app.Text("Auth_Password")));
        Assert.Equal(("trader1", "secret"), app.OnUi(p => (p.EvraLor_Login, p.EvraLor_Pwd)));
        AssertRefused(app);
        Assert.Equal(5, app.OnUi(p => p.auth_subscription));
    }

    // Save stores login and password only when both are given; "********" keeps the saved password
    [Theory]
    [InlineData("", null, "old", "oldpw")]
    [InlineData("new", "", "old", "oldpw")]
    [InlineData("new", null, "new", "oldpw")]
    public void Save_StoresOnlyLoginWithPassword(string login, string password, string storedLogin, string storedPassword)
    {
        using var app = new Harness(new() { ["Login"] = "old", ["Password"] = Utf16Base64("oldpw") }, Harness.Ticks);
        app.Run("tap AccountButton", "tap AuthLeftButton");
        Assert.Equal(("old", "********"), (app.Text("Input_Username"), app.Text("Input_Password")));

        // The quotes let an empty string be typed. If no password is typed, the field keeps
        // "********", so a new login is saved while the old password stays.
        app.Run($"text Input_Username \"{login}\"");
        if (password != null) app.Run($"text Input_Password \"{password}\"");
        app.Run("tap AuthRightButton");

        Assert.Equal((storedLogin, Utf16Base64(storedPassword)), (Stored(app)["Login"], Stored(app)["Password"]));
    }

    // the login query from the saved login and password (stored as Base64 of UTF-16); a NUL ends a stored login
    [Theory]
    [InlineData("trader1", "secret", "trader1")]
    [InlineData("Ünïcode", "пароль", "Ünïcode")]
    [InlineData("abc\0rest", "pw", "abc")]
    public void CodedLoginAndPassword_ChecksumAndBase64(string storedLogin, string password, string login)
    {
        using var app = new Harness(new() { ["Login"] = storedLogin, ["Password"] = Utf16Base64(password) }, Harness.Ticks);
        // In the third case, the program's query carries only "abc", because the stored login is
        // cut at the NUL.
        Assert.Equal(Coded(login, Utf16Base64(password)), app.OnUi(p => p.coded_login_and_password()));
    }

    [Fact]
    public void ManageAccountLink_OpensBrowserWithCodedQuery()
    {
        using var app = new Harness(new() { ["Login"] = "trader1", ["Password"] = Utf16Base64("secret") }, Harness.Ticks);
        app.Run("tap AccountButton");
        // The manage link appends the same coded query that is used for the login.
        Assert.Contains("browser: https://account.example/en/manage?" + Coded("trader1", Utf16Base64("secret")),
            app.Run("tap Account_Manage"));
    }
}
