using System.Security.Cryptography;
using System.Text;

namespace TorroZo;

public static class EncryptHelper
{
    /// <summary>The MD5 hash of the text's UTF-8 bytes as lower-case hex; used as a checksum, not for secrets.</summary>
    public static string MD5Encrypt(string value) =>
        Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(value ?? "")));
}
