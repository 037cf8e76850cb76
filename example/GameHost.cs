using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Unity's part of the start: packs the built logic assembly as a game build does, lays out the
/// folders, creates the boot object with MainStart and runs frames.
/// </summary>
public static class GameHost
{
    /// <summary>The seed MainStart decrypts the logic with.</summary>
    public const uint LogicSeed = 2093057;

    public static string LogicAssemblyPath
    {
        get { return Path.Combine(AppContext.BaseDirectory, "logic", "x3dLogic.dll"); }
    }

    /// <summary>Deflates and encrypts an assembly into the file MainStart reads.</summary>
    public static void PackLogic(string dllPath, string outPath)
    {
        byte[] dll = File.ReadAllBytes(dllPath);
        byte[] packed = new byte[dll.Length + 1024];
        int length = DataDeflate.Deflate(ref packed, packed.Length, ref dll, dll.Length);
        if (length < 0)
        {
            throw new InvalidDataException("Deflate failed for " + dllPath);
        }
        Array.Resize(ref packed, length);
        new DataEncrypt().EncryptHashTableData(ref packed, LogicSeed);
        Directory.CreateDirectory(Path.GetDirectoryName(outPath));
        File.WriteAllBytes(outPath, packed);
    }

    /// <summary>Points the engine at root (its StreamingAssets and persistent folders) and packs the logic there.</summary>
    public static void Prepare(string root)
    {
        Application.SetRoot(root);
        Directory.CreateDirectory(Application.persistentDataPath);
        PackLogic(LogicAssemblyPath, Path.Combine(Application.streamingAssetsPath, "misc/android/x3dLogic.bytes"));
    }

    /// <summary>Creates the first scene's boot object, as Unity does.</summary>
    public static MainStart Boot()
    {
        var go = new GameObject("MainStart");
        return go.AddComponent<MainStart>();
    }

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 3;
        Prepare(AppContext.BaseDirectory.TrimEnd('/', '\\'));
        Boot();
        EngineHost.RunFrames(frames);
        Debug.Log(string.Format("Ran {0} frames; LuaScriptMgr.Instance {1}", frames, LuaScriptMgr.Instance != null ? "set" : "missing"));
        return LuaScriptMgr.Instance != null ? 0 : 1;
    }
}
