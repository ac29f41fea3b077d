using System.Security.Cryptography;

namespace TorroZo;

/// <summary>
/// Password hashing (the code names a helper that no registry serves): PBKDF2 with HMAC-SHA256
/// through the framework, stored as base64 of a version byte, the salt and the subkey.
/// </summary>
public static class Crypto
{
    private const int Iterations = 100_000, SaltSize = 16, KeySize = 32;

    public static string HashPassword(string password)
    {
        ArgumentNullException.ThrowIfNull(password);
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, KeySize);
        return Convert.ToBase64String([1, .. salt, .. key]);
    }

    public static bool VerifyHashedPassword(string hashedPassword, string password)
    {
        if (hashedPassword == null || password == null) return false;
        byte[] bytes;
        try { bytes = Convert.FromBase64String(hashedPassword); }
        catch (FormatException) { return false; }
        if (bytes.Length != 1 + SaltSize + KeySize || bytes[0] != 1) return false;
        var key = Rfc2898DeriveBytes.Pbkdf2(password, bytes[1..(1 + SaltSize)], Iterations, HashAlgorithmName.SHA256, KeySize);
        return CryptographicOperations.FixedTimeEquals(key, bytes[(1 + SaltSize)..]);
    }
}
