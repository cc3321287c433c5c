/*
 * Tests the password policy in three parts: the offline check for length and character kinds, the
 * online breach lookup, and the password generator. The online lookup is served by a local HTTP
 * listener that records every requested path. The generator's output is split back into words from
 * the assembly's embedded word lists. Error wraps the static validator so each assertion reads
 * only the message; an empty message means the password passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ixvenia.Module.Code.Security;
using Xunit;

namespace ixvenia.Tests;

public class PasswordPolicyTests
{
    static async Task<string> Error(string p) => (await PasswordPolicyService.ValidatePasswordAsync(p)).ErrorMessage;

    [Fact]
    public async Task PolicyNeedsFourteenCharactersOfThreeKinds()
    {
        Assert.Contains("mindestens 14 Zeichen", await Error("kurz"));
        // Thirteen characters with all four kinds still fails, so 14 is the lower bound and it is
        // inclusive.
        Assert.Contains("mindestens 14 Zeichen", await Error("Abcdefghij1!x"));
        Assert.Contains("mindestens 3 der folgenden 4 Merkmale", await Error("nurkleinbuchstabenhier"));
        Assert.Contains("mindestens 3 der folgenden 4 Merkmale", await Error("NurBuchstabenHier"));
        // Both messages are joined so one assertion proves both pass. The first has upper, lower
        // and digit at exactly 14 characters; the second has lower, digit and special characters,
        // also at 14.
        Assert.Equal("", await Error("Abcdefghijkl1x") + await Error("abcdefghijk 1!"));
    }

    [Fact]
    public async Task OnlineCheckLooksUpTheHashSuffixUnderItsPrefix()
    {
        const string pwned = "Sommerwiese#2024";
        string hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(pwned)));
        // Binding to port 0 lets the system choose a free port. The probe is stopped at once so
        // that HttpListener can take that port for its URL.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/range/";
        probe.Stop();
        var paths = new List<string>();
        using var server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        // The loop logs each request path and replies with suffix:count lines. The second line
        // holds this password's SHA-1 hex after its first five characters, so the service must
        // find the password in the reply.
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                paths.Add(context.Request.Url.AbsolutePath);
                var body = Encoding.UTF8.GetBytes($"0018A45C4D1DEF81644B54AB7F969B88D65:3\r\n{hash.Substring(5)}:42\r\n");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
        var service = new PasswordPolicyService(new HttpClient { BaseAddress = new Uri(url) });
        Assert.Contains("in bekannten Datenlecks gefunden", (await service.ValidatePasswordOnLineAsync(pwned)).ErrorMessage);
        // The path carries only the first five uppercase hex characters of the hash; the rest is
        // compared against the reply locally.
        Assert.Equal("/range/" + hash.Substring(0, 5), paths[0]);
        Assert.True((await service.ValidatePasswordOnLineAsync("Herbstwald!2025x")).IsValid);
        Assert.Contains("14 Zeichen", (await service.ValidatePasswordOnLineAsync("kurz")).ErrorMessage);
        // The count is two, not three, because the too-short password fails the offline check
        // before any request is sent.
        Assert.Equal(2, paths.Count);
        server.Stop();
        Assert.True((await service.ValidatePasswordOnLineAsync(pwned)).IsValid); // unreachable: not counted as pwned
    }

    [Fact]
    public async Task GeneratedPasswordsAreShippedWordsWithSpecialCharacterAndDigit()
    {
        var words = new HashSet<string>();
        foreach (var list in new[] { "waters", "places", "mountains", "islands", "names" })
        {
            using var reader = new StreamReader(typeof(PasswordPolicyService).Assembly.GetManifestResourceStream($"ixvenia.Module.Assets.{list}_de.txt"));
            var lines = reader.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Length >= 3).ToList();
            Assert.True(lines.Count >= 50, list);
            words.UnionWith(lines);
        }
        // Checks recursively whether a string splits completely into list words. Every word that
        // matches as a prefix is tried, and an empty remainder ends a successful split.
        bool Composed(string s) => s.Length == 0 || words.Any(w => s.StartsWith(w, StringComparison.Ordinal) && Composed(s.Substring(w.Length)));
        var passwords = Enumerable.Range(0, 20).Select(_ => PasswordPolicyService.GenerateSecurePassword()).ToList();
        // Up to two repeats among the 20 outputs are allowed, so a rare collision does not fail
        // the test.
        Assert.True(passwords.Distinct().Count() >= 18);
        foreach (var p in passwords)
        {
            // The pattern requires a word part of at least 12 characters, then one of five special
            // characters, then a single final digit. Group 1 must be built from list words, and
            // the whole password must also pass the offline policy.
            var m = Regex.Match(p, @"^(.{12,})[-+#!?]\d$");
            Assert.True(m.Success && Composed(m.Groups[1].Value) && await Error(p) == "", p);
        }
    }
}
