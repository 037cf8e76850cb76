/*
 * Starts the script manager on first use and reads typed settings from script tables by key. Every
 * getter takes the same path: it converts the table to a dictionary table, checks that table's
 * hashtable for the key, then converts the value. On a null table or a missing key it logs the key
 * and returns a default. Script names resolve to .lua files under a root folder beside the
 * project's data folder.
 */
using UnityEngine;
using LuaInterface;

public class EditorDebugLuaState {

    public EditorDebugLuaState() {
    }

    /// <summary>
    /// Starts the manager lazily: it constructs one, gives it LuaPath to resolve script names, then
    /// starts it, so later calls reuse that instance. The read of Instance right after construction
    /// only works if construction sets it.
    /// </summary>
    public static LuaScriptMgr _LuaScriptMgr {
        get {
            if (null == LuaScriptMgr.Instance) {
                new LuaScriptMgr();
                LuaScriptMgr.Instance.LuaPath = LuaPath;
                LuaScriptMgr.Instance.Start();
            }
            return LuaScriptMgr.Instance;
        }
    }

    public static LuaTable GetGlobalTable(string tableName) {
        return _LuaScriptMgr.lua.GetTable(tableName, true);
    }

    /// <summary>
    /// A key that holds a non-table value returns null without any log.
    /// </summary>
    public static LuaInterface.LuaTable GetluaTableFromTable(string key, LuaInterface.LuaTable table) {
        if (table != null) {
            LuaDictTable luaDictTable = table.ToDictTable();
            if (luaDictTable != null && luaDictTable.ToHashtable() != null && luaDictTable.ToHashtable().ContainsKey(key)) {
                return luaDictTable[key] as LuaTable;
            }
        }
        Debug.LogErrorFormat("没找到配置 key = {0}", key);
        return null;
    }

    /// <summary>
    /// Logs an error every time it returns false, so it also acts as a required-key check.
    /// </summary>
    public static bool TableContainsKey(string key, LuaInterface.LuaTable table) {
        if (table != null) {
            LuaDictTable luaDictTable = table.ToDictTable();
            if (luaDictTable != null && luaDictTable.ToHashtable() != null && luaDictTable.ToHashtable().ContainsKey(key)) {
                return true;
            }
        }
        Debug.LogErrorFormat("没找到配置 key = {0}", key);
        return false;
    }

    public static string GetStringFromTalbe(string key, LuaInterface.LuaTable table) {
        if (table != null) {
            LuaDictTable luaDictTable = table.ToDictTable();
            if (luaDictTable != null && luaDictTable.ToHashtable() != null && luaDictTable.ToHashtable().ContainsKey(key)) {
                // A value that is not a string returns null with no log.
                return luaDictTable[key] as string;
            }
        }
        Debug.LogErrorFormat("没找到配置 key = {0}", key);
        return null;
    }

    public static float GetFloatFromTable(string key, LuaInterface.LuaTable table) {
        if (table != null) {
            LuaDictTable luaDictTable = table.ToDictTable();
            if (luaDictTable != null && luaDictTable.ToHashtable() != null && luaDictTable.ToHashtable().ContainsKey(key)) {
                // Throws if the value cannot be converted. A stored 0 and a missing key both
                // return 0, and only the log tells them apart.
                float number = System.Convert.ToSingle(luaDictTable[key]);
                return number;
            }
        }
        Debug.LogErrorFormat("没找到配置 key = {0}", key);
        return 0.0f;
    }

    public static int GetIntFromTable(string key, LuaInterface.LuaTable table) {
        if (table != null) {
            LuaDictTable luaDictTable = table.ToDictTable();
            if (luaDictTable != null && luaDictTable.ToHashtable() != null && luaDictTable.ToHashtable().ContainsKey(key)) {
                // Convert.ToInt32 rounds fractions to the nearest even number, so 2.5 gives 2 and
                // 3.5 gives 4.
                int number = System.Convert.ToInt32(luaDictTable[key]);
                return number;
            }
        }
        Debug.LogErrorFormat("没找到配置 key = {0}", key);
        return 0;
    }

    public static Color GetColorFromTalbe(string key, LuaInterface.LuaTable table) {
        if (table != null) {
            LuaDictTable luaDictTable = table.ToDictTable();
            if (luaDictTable != null && luaDictTable.ToHashtable() != null && luaDictTable.ToHashtable().ContainsKey(key)) {
                // The unboxing cast throws InvalidCastException unless the stored value is a boxed
                // Color; the Vector3 getter below behaves the same way.
                return (Color)luaDictTable[key];
            }
        }
        Debug.LogErrorFormat("没找到配置 key = {0}", key);
        return Color.black;
    }

    public static Vector3 GetVector3FromTalbe(string key, LuaInterface.LuaTable table) {
        if (table != null) {
            LuaDictTable luaDictTable = table.ToDictTable();
            if (luaDictTable != null && luaDictTable.ToHashtable() != null && luaDictTable.ToHashtable().ContainsKey(key)) {
                return (Vector3)luaDictTable[key];
            }
        }
        Debug.LogErrorFormat("没找到配置 key = {0}", key);
        return Vector3.zero;
    }

    public static string LuaRootPath {
        // Removes every "/Assets" in the data path, so "C:/Game/Assets" becomes
        // "C:/Game/3dscripts/lua_source/".
        get { return Application.dataPath.Replace("/Assets", string.Empty) + "/3dscripts/lua_source/"; }
    }

    public static string LuaPath(string name) {
        string path = string.Empty;
        // Strips the root first, so a full path works as well as a relative name.
        if (name.StartsWith(EditorDebugLuaState.LuaRootPath)) {
            name = name.Replace(EditorDebugLuaState.LuaRootPath, string.Empty);
        }
        // For example, "ui/main" becomes the root plus "ui/main.lua", while "ui/main.lua" only
        // gets the root added.
        if (name.EndsWith(".lua")) {
            path = EditorDebugLuaState.LuaRootPath + name;
        } else {
            path = EditorDebugLuaState.LuaRootPath + name + ".lua";
        }
        // A file that is not on disk is logged and gives an empty string, never null.
        if (System.IO.File.Exists(path)) {
            return path;
        }
        Debug.LogErrorFormat("lua文件不存在，name = {0}, 路径 = {1}", name, path);
        return string.Empty;
    }

}
