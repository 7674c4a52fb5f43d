/*
 * Stores ints, floats and strings. The PlayerPrefs key is the MD5 hex of the given key. The stored
 * text is the Base64 of the UTF-8 value, a colon, and the first eight hex digits of the MD5 of key
 * plus value. Read rebuilds that check and returns null for a missing entry, a wrong shape, bad
 * Base64 or a mismatch, and the typed getters turn null into their default. Numbers are written
 * and parsed in the invariant culture.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Saved values kept through PlayerPrefs under a hashed key name, each stored as Base64 text with a
/// check sum over key and value; a value whose check sum does not match reads as the default.
/// </summary>
public static class EncryptedPlayerPrefs
{
    static string Hash(string text)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            // Lowercase hex without dashes, so 16 bytes become 32 characters.
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }
    }

    static void Save(string key, string value)
    {
        string stored = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        PlayerPrefs.SetString(Hash(key), stored + ":" + Hash(key + value).Substring(0, 8));
    }

    static string Read(string key)
    {
        // A missing key reads as null.
        string stored = PlayerPrefs.GetString(Hash(key), null);
        if (string.IsNullOrEmpty(stored))
        {
            return null;
        }
        string[] parts = stored.Split(':');
        // Base64 never contains a colon, so a valid entry splits into exactly two parts.
        if (parts.Length != 2)
        {
            return null;
        }
        try
        {
            string value = Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]));
            return Hash(key + value).Substring(0, 8) == parts[1] ? value : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        int value;
        // TryParse returns false on null, so a missing or rejected value yields defaultValue.
        return int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public static void SetInt(string key, int value)
    {
        Save(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        float value;
        return float.TryParse(Read(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public static void SetFloat(string key, float value)
    {
        // "R" writes a float that parses back to the same value.
        Save(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return Read(key) ?? defaultValue;
    }

    public static void SetString(string key, string value)
    {
        // null is saved as the empty string, so a later GetString returns "" rather than the
        // default.
        Save(key, value ?? "");
    }
}
