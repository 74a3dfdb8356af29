// Replacement of the MD5 helper: the lowercase hex MD5 of a string's UTF-8 bytes.
using System;
using System.Text;

public static class MD5
{
    public static string Md5Sum(string text)
    {
        return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
