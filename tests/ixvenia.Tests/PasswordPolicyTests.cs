using System.Threading.Tasks;
using ixvenia.Module.Code.Security;
using Xunit;

namespace ixvenia.Tests;

public class PasswordPolicyTests
{
    [Theory]
    [InlineData("kurz", "mindestens 14 Zeichen")]
    [InlineData("nurkleinbuchstabenhier", "mindestens 3 der folgenden 4 Merkmale")]
    public async Task WeakPasswordsAreRefusedWithTheirMessage(string password, string message)
    {
        var (isValid, error) = await PasswordPolicyService.ValidatePasswordAsync(password);
        Assert.False(isValid);
        Assert.Contains(message, error);
    }

    [Fact]
    public async Task GeneratedPasswordsComeFromTheWordListsAndPassThePolicy()
    {
        string first = PasswordPolicyService.GenerateSecurePassword();
        Assert.DoesNotContain("IxveniaPassFallBack", first);
        Assert.True((await PasswordPolicyService.ValidatePasswordAsync(first)).IsValid);
        Assert.NotEqual(first, PasswordPolicyService.GenerateSecurePassword());
    }
}
