using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace ixvenia.Module.Code.Security;

/// <summary>
/// Servis za validaciju i generiranje zaporki.
/// </summary>
public class PasswordPolicyService
{
    /// <summary>
    /// Null when built with the parameterless constructor; the breach check then always reports
    /// "not found".
    /// </summary>
    private readonly HttpClient? _httpClient;

    // Thread-safe cache riječi, učitava se samo jednom
    private static readonly Dictionary<Int32, List<String>> _wordCache = new ();
    private static readonly Lock _cacheLock = new Lock();
    private static Boolean _isCacheLoaded = false;

    // Skup posebnih znakova
    private static readonly String[] _specialCharsList =
    {
        "+", "-", "#", "!", "?"
    };

    public PasswordPolicyService(HttpClient httpClient)
    {
        ArgumentNullException.ThrowIfNull(httpClient);
        this._httpClient = httpClient;

        // Ako bazni URL nije postavljen pri registraciji, postavi zadani HIBP endpoint
        if (this._httpClient.BaseAddress == null)
        {
            // The trailing slash matters: relative prefixes then resolve under "/range/" instead
            // of replacing that segment. The User-Agent header is added only when this default is
            // applied, not for a base address set at registration.
            this._httpClient.BaseAddress = new Uri("https://api.pwnedpasswords.com/range/");
            // Add required User-Agent header as per HIBP policy
            this._httpClient.DefaultRequestHeaders.Add("User-Agent", "IXVENIA-Portal-Security");
        }
    }

    /// <summary>
    /// Without an HttpClient only the local rules apply, even when ValidatePasswordOnLineAsync is
    /// called.
    /// </summary>
    public PasswordPolicyService()
    {
        this._httpClient = null;
    }

    /// <summary>
    /// Puna online validacija uključujući asinkroni upit na HIBP API za zadanu zaporku.
    /// </summary>
    public async Task<(Boolean IsValid, String? ErrorMessage)> ValidatePasswordOnLineAsync(String password)
    {
        // Local rules run first, so short or simple passwords never cause an HTTP request.
        var (IsValid, ErrorMessage) = await ValidatePasswordAsync(password);
        if (!IsValid) return (false, ErrorMessage);

        // K-Anonymity SHA-1 Upit
        if (await IsPasswordPwnedAsync(password))
        {
            return (false, "Dieses Passwort wurde in bekannten Datenlecks gefunden. Bitte wählen Sie ein anderes.");
        }

        return (true, String.Empty);
    }

    /// <summary>
    /// Lokalna validacija bez HTTP upita.
    /// </summary>
    public static Task<(Boolean IsValid, String? ErrorMessage)> ValidatePasswordAsync(String password)
    {
        // Null and empty are rejected with the same length message. Length counts UTF-16 chars.
        if (String.IsNullOrEmpty(password) || password.Length < 14)
            return Task.FromResult<(Boolean, String?)>((false, "Das Passwort muss mindestens 14 Zeichen enthalten."));

        Boolean hasUpper = false, hasLower = false, hasDigit = false, hasSpecial = false;

        foreach (Char c in password)
        {
            // Because of the else-if chain, each character counts for one category only. Anything
            // that is neither a letter nor a digit, including a space, counts as special. Letters
            // that are neither upper nor lower count for no category. Example: "abcdefghijklm1"
            // has 14 chars but only lower case and digit, so the score is 2 and it is rejected.
            if (Char.IsUpper(c)) hasUpper = true;
            else if (Char.IsLower(c)) hasLower = true;
            else if (Char.IsDigit(c)) hasDigit = true;
            else if (!Char.IsLetterOrDigit(c)) hasSpecial = true;
        }

        // Provjera složenosti: najmanje 3 od 4 kategorije
        Int32 score = (hasUpper ? 1 : 0) + (hasLower ? 1 : 0) + (hasDigit ? 1 : 0) + (hasSpecial ? 1 : 0);

        if (score < 3)
            return Task.FromResult<(Boolean, String?)>((false, "Das Passwort muss mindestens 3 der folgenden 4 Merkmale enthalten: Großbuchstaben, Kleinbuchstaben, Zahlen und Sonderzeichen."));

        return Task.FromResult<(Boolean, String?)>((true, String.Empty));
    }

    private async Task<Boolean> IsPasswordPwnedAsync(String password)
    {
        if (this._httpClient == null)
        {
            return false;
        }

        try
        {
            // Only the first 5 of the 40 upper-case hex chars are sent. The remaining 35 are
            // searched for in the returned list, ignoring case.
            String hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(password)));
            String prefix = hash[..5];
            String suffix = hash[5..];

            HttpResponseMessage response = await _httpClient!.GetAsync(prefix);
            // A non-success status counts as not found.
            return response.IsSuccessStatusCode && (await response.Content.ReadAsStringAsync()).Contains(suffix, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false; // Pri grešci se zaporka ne smatra kompromitiranom
        }
    }

    /// <summary>
    /// Generira zaporku od nasumičnih riječi iz ugrađenih popisa, jednog posebnog znaka i jedne znamenke.
    /// </summary>
    public static String GenerateSecurePassword()
    {
        EnsureCacheLoaded();

        StringBuilder sb = new StringBuilder();
        HashSet<String> usedWords = new HashSet<String>(StringComparer.Ordinal);

        // Dodavanje neponavljajućih riječi dok zaporka nema barem 12 znakova
        while (sb.Length < 12)
        {
            // Target length 6 usually gives two words, for example 6 + 6 = 12. After the loop the
            // length is at least 12, so with the special character and the digit the result always
            // has at least 14 chars, the minimum ValidatePasswordAsync accepts.
            String word = GetRandomWord(6, usedWords);
            sb.Append(word);
            usedWords.Add(word);
        }

        // Dodavanje posebnog znaka i znamenke
        sb.Append(_specialCharsList[RandomNumberGenerator.GetInt32(_specialCharsList.Length)]);
        // Appends a single digit, 0 to 9.
        sb.Append(RandomNumberGenerator.GetInt32(10));

        return sb.ToString();
    }

    private static void EnsureCacheLoaded()
    {
        // The flag is set only after all lists are filled and is checked again under the lock, so
        // only one thread loads the words.
        if (_isCacheLoaded) return;

        using (_cacheLock.EnterScope())
        {
            if (_isCacheLoaded) return;

            String[] resources = {
                "ixvenia.Module.Assets.waters_de.txt",
                "ixvenia.Module.Assets.places_de.txt",
                "ixvenia.Module.Assets.mountains_de.txt",
                "ixvenia.Module.Assets.islands_de.txt",
                "ixvenia.Module.Assets.names_de.txt"
            };

            Assembly assembly = Assembly.GetExecutingAssembly();

            foreach (String res in resources)
            {
                using (Stream? stream = assembly.GetManifestResourceStream(res))
                {
                    // A missing resource is skipped without error. If all are missing the cache
                    // stays empty and GetRandomWord always returns the fallback word.
                    if (stream == null) continue;
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        String? line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            String trimmed = line.Trim();
                            if (trimmed.Length < 3) continue; // Ignorira prazne linije ili kratice < 3

                            // Words are grouped by length. Duplicate lines are kept, so such words
                            // are drawn more often.
                            if (!_wordCache.TryGetValue(trimmed.Length, out List<String>? list))
                            {
                                list = new List<String>();
                                _wordCache[trimmed.Length] = list;
                            }
                            list.Add(trimmed);
                        }
                    }
                }
            }

            _isCacheLoaded = true;
        }
    }

    /// <summary>
    /// Search order for targetLen 6 is 6, 5, 7, 4, 8, 3, 9, then only longer lengths from 10 to 16.
    /// Distinct keeps offset 0 from trying the same length twice.
    /// </summary>
    private static String GetRandomWord(Int32 targetLen, HashSet<String> exclude)
    {
        // Pretraga od zadane duljine dalje prema van (±1, ±2, ±3 ...)
        for (Int32 offset = 0; offset <= 10; offset++)
        {
            // Prvo kraća, zatim duža duljina; duljine ispod 3 se preskaču
            foreach (Int32 currentLen in new[] { targetLen - offset, targetLen + offset }.Distinct())
            {
                if (currentLen < 3) continue;

                if (_wordCache.TryGetValue(currentLen, out List<String>? pool) && pool.Count > 0)
                {
                    // Do 15 nasumičnih pokušaja u ovom skupu
                    for (Int32 i = 0; i < 15; i++)
                    {
                        Int32 idx = RandomNumberGenerator.GetInt32(pool.Count);
                        String candidate = pool[idx];
                        if (!exclude.Contains(candidate)) return candidate;
                    }

                    // Deterministički odabir ako nasumični pokušaji nisu uspjeli
                    String? firstUnusedWord = pool.FirstOrDefault(w => !exclude.Contains(w));
                    // Reached only after 15 random misses; the scan still finds a word whenever
                    // the pool has an unused one.
                    if (firstUnusedWord != null) return firstUnusedWord;
                }
            }
        }

        // Zamjenska riječ ako nijedna riječ nije dostupna
        return "IxveniaPassFallBack";
    }
}
