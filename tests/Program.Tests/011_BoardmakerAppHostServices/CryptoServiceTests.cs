/*
 * Checks the host CryptoService's round trips. Text encrypted with a password reads back through
 * Decrypt and through the mobile library's DecryptSync with that password. The legacy license
 * format and the legacy proxy-password format also read back, including non-ASCII characters.
 */
using Boardmaker.AppHostServices;
using MobileCryptoService = PelteMex.Rubicon.Mobile.Services.CryptoService;

namespace Program.Tests.AppHostServices;

public class CryptoServiceTests
{
    private readonly CryptoService _crypto = new();

    [Fact]
    public void Encrypt_DecryptsWithItsPasswordAndInTheMobileFormat()
    {
        var secret = _crypto.Encrypt("hello board", "1234");

        Assert.NotEqual("hello board", secret);
        Assert.Equal("hello board", _crypto.Decrypt(secret, "1234"));
        Assert.Equal("hello board", new MobileCryptoService().DecryptSync(secret, "1234"));
        // A wrong password raises no exception here; it only yields different text.
        Assert.NotEqual("hello board", _crypto.Decrypt(secret, "4321"));
    }

    [Fact]
    public void LegacyFormats_ReadBack()
    {
        Assert.Equal("LIC-0042-ÄB", _crypto.DecryptLegacy(_crypto.EncryptLegacy("LIC-0042-ÄB")));
        var password = _crypto.EncryptLegacyProxyPassword("pa$$wörd");
        Assert.NotEqual("pa$$wörd", password);
        Assert.Equal("pa$$wörd", _crypto.DecryptLegacyProxyPassword(password));
    }
}
