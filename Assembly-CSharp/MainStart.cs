/*
 * Loads the game's logic assembly at startup. The assembly is stored compressed and encrypted,
 * either as a downloaded ".new" copy in persistent storage or as the copy shipped in the Android
 * assets. It is decrypted, inflated and loaded by reflection, and its xClientProxy type is then
 * attached to this GameObject. A JSON flags file, read once and cached, decides which copy is used
 * and is rewritten after a one-shot replacement. If loading the chosen copy throws, the shipped
 * copy is loaded instead.
 */
using System.IO;
using LitJson;
using System.Reflection;
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class MainStart : MonoBehaviour
{

    public bool ForceUseDll = false;
    public bool ForceUseLocalShader = false;
    const uint ENCRYPT_SEED = 2093057;
    DllStatus _dllStatus;
    private DataEncrypt m_data_encrypt = new DataEncrypt();

    public class DllStatus
    {
        public bool Replace;
        public bool Update;
    }

    /// <summary>
    /// Read lazily once from dll_status.txt. When that file is missing, both flags default to
    /// false, so the shipped copy is used.
    /// </summary>
    DllStatus dllStatus
    {
        get
        {
            if (_dllStatus == null)
            {
                var path = GetWritablePath("dll_status.txt");
                if (File.Exists(path))
                {
                    _dllStatus = JsonMapper.ToObject<DllStatus>(File.ReadAllText(path));
                }
                else
                {
                    _dllStatus = new DllStatus() { Replace = false, Update = false };
                }
            }
            return _dllStatus;
        }

    }

    /// <summary>
    /// Writes only the file; the cached _dllStatus keeps its old values for the rest of this run.
    /// </summary>
    void SetDllStatus(bool replace, bool update)
    {        
        DllStatus status = new DllStatus() { Replace = replace, Update = update };

        StringBuilder sb = new StringBuilder();
        JsonWriter writer = new JsonWriter(sb);
        JsonMapper.ToJson(status,writer);
        File.WriteAllText(GetWritablePath("dll_status.txt"), sb.ToString());
    }

    void Start()
    {
        StartLogic();
    }    

    /// <summary>
    /// Prefers a file in persistent storage and falls back to the same relative path under
    /// streaming assets.
    /// </summary>
    public static string GetDownStreamPath(string url)
    {
        var path = GetWritablePath(url);
        if (File.Exists(path))
        {
            return path;
        }
        else
        {
            return GetReadOnlyPath(url);
        }
    }

    public static string GetWritablePath(string url)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(Application.persistentDataPath);
        sb.Append("/");
        sb.Append(url);
        return sb.ToString();
    }

    public static string GetReadOnlyPath(string url)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(Application.streamingAssetsPath);
        sb.Append("/");
        sb.Append(url);
        return sb.ToString();
    }

    /// <summary>
    /// Calls a Java method of the same name on the current Unity activity, so this works only on
    /// Android when that activity defines it.
    /// </summary>
    public static byte[] readBytesFromAssets(string path)
    {
        var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        return activity.Call<byte[]>("readBytesFromAssets", path);
    }

    public void StartLogic()
    {
        Type logic_type;
        Assembly assembly;
        try
        {
            var buffer = loadBuffer("x3dLogic.bytes");
            assembly = Assembly.Load(buffer);
            logic_type = assembly.GetType("xClientProxy");
            gameObject.AddComponent(logic_type);
            buffer = null;
            assembly = null;
        }
        catch (System.Exception error)
        {
            Debug.LogError(string.Format("Load assembly failed; error: {0}", error));
            // read dll from origin
            var buffer = loadBuffer("x3dLogic.bytes", true);
            assembly = Assembly.Load(buffer);
            logic_type = assembly.GetType("xClientProxy");
            gameObject.AddComponent(logic_type);
            buffer = null;
            assembly = null;
        }

    }

    private byte[] loadBuffer(string dll_name = "", bool fromOrigin = false)
    {
        // -------读取最新的dll----------
        var buffer_new_url = GetWritablePath(@"misc/android/" + dll_name + ".new");
        byte[] buffer;
        // The downloaded copy is used only when exactly one flag is set. Replace=true,
        // Update=false takes it once and clears both flags. Replace=false, Update=true keeps
        // taking it on every start.
        if (!fromOrigin && (dllStatus.Replace && !dllStatus.Update || !dllStatus.Replace && dllStatus.Update))
        {
            if (File.Exists(buffer_new_url))
            {
                buffer = File.ReadAllBytes(buffer_new_url);
                if (dllStatus.Replace) SetDllStatus(false, false);
            }
            else
            {
                buffer = loadOriginBuffer(dll_name);
            }
        }
        else
        {
            buffer = loadOriginBuffer(dll_name);
        }
        // Decrypts in place through ref with the fixed seed, the same way for either source,
        // before inflating.
        m_data_encrypt.DecryptHashTableData(ref buffer, ENCRYPT_SEED);

        // 解压
        byte[] out_buffer = new byte[buffer.Length * 10]; // 输出缓存，临时设置为10倍
        // Inflate is given the buffer's full capacity as its limit, and a return of -1 counts as
        // failure. The whole buffer is returned, not just its first out_len bytes.
        int out_len = DataDeflate.Inflate(buffer, buffer.Length, out_buffer, out_buffer.Length);
        if (out_len == -1)
        {
            Debug.LogError("Inflate dll error");
            return null;
        }

        return out_buffer;
    }

    private byte[] loadOriginBuffer(string dll_name = "")
    {
        var buffer_path = @"misc/android/" + dll_name;

        // 读取初始的dll
        return readBytesFromAssets(buffer_path);
    }
}
