// Stand-in for the Easy Save 2 plug-in (ES2, ES2Settings): a working replacement that keeps many tagged values in one file
// in Application.persistentDataPath. Plain file: one line per tag, "tag \t type \t value" (invariant culture, \ \t \n escaped).
// With encrypt set the whole file is "ES2AES:" + base64(salt16 | iv16 | AES-CBC text | HMAC-SHA256), keys by PBKDF2 from the password.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class ES2Settings
{
    public string tag;
    public bool encrypt;
    public string encryptionPassword;

    public ES2Settings(string identifier) { }
}

public static class ES2
{
    const string Header = "ES2AES:";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Save<T>(T value, string identifier, ES2Settings settings = null)
    {
        // This stub takes the whole identifier as the file path, so a "?tag=" part becomes part of
        // the file name; Easy Save 2 reads the tag out of such an identifier.
        string path = PathOf(identifier);
        // A missing tag throws here, while Easy Save 2 also saves a value without a tag.
        string tag = settings?.tag ?? throw new ArgumentException("ES2: no tag given for " + identifier);
        List<KeyValuePair<string, string[]>> entries = Read(path, settings);
        string[] entry = { tag, typeof(T).Name, Format(value) };
        int i = entries.FindIndex(e => e.Key == tag);
        if (i >= 0) entries[i] = new KeyValuePair<string, string[]>(tag, entry);
        else entries.Add(new KeyValuePair<string, string[]>(tag, entry));
        Write(path, entries, settings);
    }

    public static T Load<T>(string identifier, ES2Settings settings = null)
    {
        string path = PathOf(identifier), tag = settings?.tag;
        if (!File.Exists(path)) throw new FileNotFoundException("ES2: no file " + path);
        string[] entry = Read(path, settings).FirstOrDefault(e => e.Key == tag).Value;
        if (entry == null) throw new KeyNotFoundException("ES2: no tag '" + tag + "' in " + path);
        return (T)Parse(typeof(T), entry[2]);
    }

    public static bool Exists(string identifier, ES2Settings settings = null)
    {
        string path = PathOf(identifier);
        if (!File.Exists(path)) return false;
        return settings?.tag == null || Read(path, settings).Any(e => e.Key == settings.tag);
    }

    // Deletes the whole file.
    public static void Delete(string identifier)
    {
        // A "?tag=" part in the identifier has no effect here; in Easy Save 2 it deletes just that
        // tag.
        string path = PathOf(identifier);
        if (File.Exists(path)) File.Delete(path);
    }

    static string PathOf(string file)
    {
        return Path.IsPathRooted(file) ? file : Path.Combine(Application.persistentDataPath, file);
    }

    static string Format(object value)
    {
        // Only bool, int, float, string and Vector3 are handled here, and Parse matches them; any
        // other type throws, while Easy Save 2 also saves arrays, lists and many Unity types.
        switch (value)
        {
            case bool b: return b ? "True" : "False";
            case int i: return i.ToString(Inv);
            case float f: return f.ToString("R", Inv);
            case string s: return Escape(s);
            case Vector3 v: return string.Join(",", new[] { v.x, v.y, v.z }.Select(c => c.ToString("R", Inv)));
            default: throw new NotSupportedException("ES2: cannot save a " + (value?.GetType().Name ?? "null"));
        }
    }

    static object Parse(Type type, string text)
    {
        if (type == typeof(bool)) return bool.Parse(text);
        if (type == typeof(int)) return int.Parse(text, Inv);
        if (type == typeof(float)) return float.Parse(text, Inv);
        if (type == typeof(string)) return Unescape(text);
        if (type == typeof(Vector3))
        {
            float[] c = text.Split(',').Select(p => float.Parse(p, Inv)).ToArray();
            return new Vector3(c[0], c[1], c[2]);
        }
        throw new NotSupportedException("ES2: cannot load a " + type.Name);
    }

    static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

    static string Unescape(string s)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
            char c = s[++i];
            sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
        }
        return sb.ToString();
    }

    static List<KeyValuePair<string, string[]>> Read(string path, ES2Settings settings)
    {
        List<KeyValuePair<string, string[]>> entries = new List<KeyValuePair<string, string[]>>();
        if (!File.Exists(path)) return entries;
        string text = File.ReadAllText(path);
        if (text.StartsWith(Header))
        {
            if (settings == null || !settings.encrypt || string.IsNullOrEmpty(settings.encryptionPassword))
                throw new CryptographicException("ES2: " + path + " is encrypted and no password was given");
            text = Decrypt(text.Substring(Header.Length), settings.encryptionPassword, path);
        }
        foreach (string line in text.Split('\n'))
        {
            string[] parts = line.Split('\t');
            if (parts.Length != 3) continue;
            parts[0] = Unescape(parts[0]);
            entries.Add(new KeyValuePair<string, string[]>(parts[0], parts));
        }
        return entries;
    }

    static void Write(string path, List<KeyValuePair<string, string[]>> entries, ES2Settings settings)
    {
        string text = string.Join("\n", entries.Select(e => Escape(e.Value[0]) + "\t" + e.Value[1] + "\t" + e.Value[2]));
        if (settings != null && settings.encrypt)
        {
            if (string.IsNullOrEmpty(settings.encryptionPassword)) throw new ArgumentException("ES2: encrypt is set but no password given");
            text = Header + Encrypt(text, settings.encryptionPassword);
        }
        File.WriteAllText(path, text);
    }

    static readonly Dictionary<string, byte[]> keyCache = new Dictionary<string, byte[]>();

    static void Keys(string password, byte[] salt, out byte[] aesKey, out byte[] macKey)
    {
        string id = password + "\n" + Convert.ToBase64String(salt);
        if (!keyCache.TryGetValue(id, out byte[] keys))
        {
            if (keyCache.Count > 256) keyCache.Clear();
            keyCache[id] = keys = Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 64);
        }
        aesKey = keys.Take(32).ToArray();
        macKey = keys.Skip(32).ToArray();
    }

    static string Encrypt(string text, string password)
    {
        byte[] salt = RandomNumberGenerator.GetBytes(16);
        Keys(password, salt, out byte[] aesKey, out byte[] macKey);
        using Aes aes = Aes.Create();
        aes.Key = aesKey;
        byte[] body = salt.Concat(aes.IV).Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)).ToArray();
        return Convert.ToBase64String(body.Concat(HMACSHA256.HashData(macKey, body)).ToArray());
    }

    static string Decrypt(string base64, string password, string path)
    {
        byte[] all = Convert.FromBase64String(base64.Trim());
        if (all.Length < 80) throw new CryptographicException("ES2: " + path + " is damaged");
        byte[] body = all.Take(all.Length - 32).ToArray();
        Keys(password, body.Take(16).ToArray(), out byte[] aesKey, out byte[] macKey);
        if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(macKey, body), all.Skip(body.Length).ToArray()))
            throw new CryptographicException("ES2: wrong encryption password for " + path);
        using Aes aes = Aes.Create();
        aes.Key = aesKey;
        return Encoding.UTF8.GetString(aes.DecryptCbc(body.Skip(32).ToArray(), body.Skip(16).Take(16).ToArray()));
    }
}
