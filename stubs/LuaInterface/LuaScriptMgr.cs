// Stand-in of the game's Lua binding (the script manager, its path delegate and the DoNotToLua
// attribute), handing the Lua work to MoonSharp.
using System;
using LuaInterface;

public class LuaScriptMgr
{
    public delegate string LuaPathDelegate(string name);

    public static LuaScriptMgr Instance { get; private set; }

    public LuaState lua;

    /// <summary>Turns a script name into its .lua file; require and dofile load through it.</summary>
    public LuaPathDelegate LuaPath;

    public bool IsStarted { get; private set; }

    public LuaScriptMgr()
    {
        Instance = this;
        lua = new LuaState(this);
    }

    public void Start()
    {
        IsStarted = true;
    }

    public object[] DoString(string str)
    {
        return lua.DoString(str);
    }

    public object[] DoFile(string name)
    {
        return lua.DoFile(name);
    }

    public object[] CallLuaFunction(string name, params object[] args)
    {
        var func = lua.GetFunction(name);
        if (func == null)
        {
            Debugger.logError("Lua function " + name + " not exists");
            return null;
        }
        return func.Call(args);
    }

    public object[] CallLuaFunction<T1>(string name, T1 arg1)
    {
        return CallLuaFunction(name, new object[] { arg1 });
    }

    public void PushGlobalIndexToLua(string name, object value)
    {
        lua[name] = value;
    }

    public void Destroy()
    {
        if (Instance == this) Instance = null;
        lua.Dispose();
    }
}

[AttributeUsage(AttributeTargets.All)]
public class DoNotToLuaAttribute : Attribute
{
}
