/*
 * Wraps LitJson to write objects as indented JSON and read them back, either as typed objects or
 * as generic JsonData. When TextEncrypt.Enabled is set, the string readers first pass the text
 * through DataEncrypt. The file and TextReader readers always parse the text as it is.
 */
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

using LitJson;

using System.Collections.Generic;

public class JsonHelper
{
    public static string ToJson(object o)
    {
        StringBuilder sb = new StringBuilder();
        JsonWriter writer = new JsonWriter(sb);
        writer.PrettyPrint = true;
        JsonMapper.ToJson(o, writer);
        return sb.ToString();
    }

    public static T ToObject<T>(string json)
    {
        if (TextEncrypt.Enabled)
        {
            // Decryption works on bytes, so the text is converted with Encoding.Default and back
            // again; text without a valid header passes through unchanged.
            byte[] bytes = Encoding.Default.GetBytes(json);
            DataEncrypt.LoadEncryptBufferFromMemory(ref bytes);
            json = Encoding.Default.GetString(bytes);
        }

        T value = JsonMapper.ToObject<T>(json);
        return value;
    }

    public static T ToObjectByPath<T>(string path)
    {
        using (var reader = new StreamReader(path))
            return ToObject<T>(reader);
    }

    public static T ToObject<T>(TextReader reader)
    {
        JsonReader jsonReader = new JsonReader(reader);
        T value = JsonMapper.ToObject<T>(jsonReader);
        return value;
    }

    public static object ToObject(string json)
    {
        if (TextEncrypt.Enabled)
        {
            byte[] bytes = Encoding.Default.GetBytes(json);
            // Checks the header first, because LoadEncryptBuffer would otherwise drop 8 bytes of
            // plain text without checking them.
            if (DataEncrypt.IsBufferEncrypt(ref bytes))
            {
                DataEncrypt.LoadEncryptBuffer(ref bytes);
            }

            json = Encoding.Default.GetString(bytes);
        }

        return JsonMapper.ToObject(json);
    }

    public static bool JsonDataContainsKey(LitJson.JsonData data, string key)
    {
        bool isCon = false;
        if (data == null)
            return isCon;
        // Only JSON objects hold keys, so arrays, plain values and null return false before the
        // IDictionary cast.
        if (!data.IsObject)
            return isCon;
        IDictionary dict = data;
        if (dict == null)
            return isCon;
        if (dict.Contains(key))
            isCon = true;

        return isCon;
    }

}
