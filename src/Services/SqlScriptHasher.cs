/*
 * Returns the SHA-256 digest of a string's UTF-8 bytes as 64 lowercase hex characters, two per
 * byte through the "x2" format.
 */
using System.Security.Cryptography;
using System.Text;

namespace LanvoVik.Services;

public static class SqlScriptHasher
{
    public static string ComputeHash(string content)
    {
        using (var sha256 = SHA256.Create())
        {
            var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(content));
            var builder = new StringBuilder();
            foreach (var b in bytes)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
