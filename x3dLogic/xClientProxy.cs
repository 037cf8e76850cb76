using UnityEngine;

/// <summary>
/// The shortest start of the game's logic: starts the Lua script manager the rest of the code reads
/// through LuaScriptMgr.Instance.
/// </summary>
public class xClientProxy : MonoBehaviour
{
    void Start()
    {
        if (LuaScriptMgr.Instance == null)
        {
            new LuaScriptMgr();
        }
        LuaScriptMgr.Instance.Start();
        Debug.Log("xClientProxy: logic running");
    }
}
