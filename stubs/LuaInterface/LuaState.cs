// Stand-in of the Lua binding's LuaState, LuaFunction, LuaTable and LuaDictTable over MoonSharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;

namespace LuaInterface
{
    public class LuaState : IDisposable
    {
        internal readonly Script script;

        static LuaState()
        {
            UserData.RegistrationPolicy = MoonSharp.Interpreter.Interop.InteropRegistrationPolicy.Automatic;
            var conv = Script.GlobalOptions.CustomConverters;
            conv.SetScriptToClrCustomConversion(DataType.Function, typeof(LuaFunction), v => new LuaFunction(v));
            conv.SetScriptToClrCustomConversion(DataType.Table, typeof(LuaTable), v => new LuaTable(v));
            conv.SetClrToScriptCustomConversion<LuaFunction>((s, f) => f.value);
            conv.SetClrToScriptCustomConversion<LuaTable>((s, t) => t.value);
        }

        public LuaState() : this(null) { }

        internal LuaState(LuaScriptMgr mgr)
        {
            script = new Script(CoreModules.Preset_Complete);
            script.Options.ScriptLoader = new PathLoader(mgr);
            script.Options.DebugPrint = s => UnityEngine.Debug.Log(s);
        }

        sealed class PathLoader : ScriptLoaderBase
        {
            readonly LuaScriptMgr m_Mgr;
            public PathLoader(LuaScriptMgr mgr) { m_Mgr = mgr; }

            string Resolve(string name)
            {
                if (m_Mgr != null && m_Mgr.LuaPath != null) return m_Mgr.LuaPath(name);
                return name;
            }

            public override string ResolveModuleName(string modname, Table globalContext)
            {
                var path = Resolve(modname.Replace('.', '/'));
                return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : path;
            }

            public override string ResolveFileName(string filename, Table globalContext)
            {
                return File.Exists(filename) ? filename : Resolve(filename);
            }

            public override bool ScriptFileExists(string name) { return File.Exists(name); }

            public override object LoadFile(string file, Table globalContext) { return File.ReadAllText(file); }
        }

        public object[] DoString(string chunk)
        {
            return LuaBase.ToObjects(script.DoString(chunk));
        }

        public object[] DoFile(string fileName)
        {
            return LuaBase.ToObjects(script.DoFile(fileName));
        }

        public object this[string fullPath]
        {
            get { return LuaBase.ToObject(script.Globals.Get(fullPath)); }
            set { script.Globals.Set(fullPath, DynValue.FromObject(script, value)); }
        }

        public LuaFunction GetFunction(string name)
        {
            return this[name] as LuaFunction;
        }

        public LuaTable GetTable(string name)
        {
            return GetTable(name, false);
        }

        public LuaTable GetTable(string name, bool beLogMiss)
        {
            var table = this[name] as LuaTable;
            if (table == null && beLogMiss) Debugger.logError("Lua table " + name + " not exists");
            return table;
        }

        /// <summary>
        /// Does nothing in this stub, so the MoonSharp script is not torn down; the binding's
        /// LuaState closes its native Lua state when disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class LuaBase : IDisposable
    {
        internal readonly DynValue value;

        internal LuaBase(DynValue value) { this.value = value; }

        public bool IsDisposed { get; private set; }

        public virtual void Dispose() { IsDisposed = true; }

        internal static object ToObject(DynValue v)
        {
            if (v == null) return null;
            switch (v.Type)
            {
                case DataType.Nil:
                case DataType.Void: return null;
                case DataType.Function: return new LuaFunction(v);
                case DataType.Table: return new LuaTable(v);
                case DataType.Tuple: return v.Tuple.Length > 0 ? ToObject(v.Tuple[0]) : null;
                default: return v.ToObject();
            }
        }

        internal static object[] ToObjects(DynValue v)
        {
            if (v == null || v.Type == DataType.Void) return new object[0];
            if (v.Type != DataType.Tuple) return new[] { ToObject(v) };
            return Array.ConvertAll(v.Tuple, ToObject);
        }
    }

    public class LuaFunction : LuaBase
    {
        internal LuaFunction(DynValue value) : base(value) { }

        public object[] Call(params object[] args)
        {
            if (args == null) args = new object[0];
            var script = value.Function.OwnerScript;
            var dyn = Array.ConvertAll(args, a => DynValue.FromObject(script, a));
            return ToObjects(script.Call(value, dyn));
        }

        public object[] Call() { return Call(new object[0]); }
        public object[] Call<T1>(T1 arg1) { return Call(new object[] { arg1 }); }
        public object[] Call<T1, T2>(T1 arg1, T2 arg2) { return Call(new object[] { arg1, arg2 }); }
        public object[] Call<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3) { return Call(new object[] { arg1, arg2, arg3 }); }
        public object[] Call<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4) { return Call(new object[] { arg1, arg2, arg3, arg4 }); }

        public object[] LazyCall(params object[] args) { return Call(args); }
    }

    public class LuaTable : LuaBase, IEnumerable
    {
        internal LuaTable(DynValue value) : base(value) { }

        Table table { get { return value.Table; } }

        public object this[string key]
        {
            get { return ToObject(table.Get(key)); }
            set { table.Set(key, DynValue.FromObject(table.OwnerScript, value)); }
        }

        public object this[int index]
        {
            get { return ToObject(table.Get(index)); }
            set { table.Set(index, DynValue.FromObject(table.OwnerScript, value)); }
        }

        public int Count { get { return table.Length; } }

        public object[] ToArray()
        {
            var list = new object[table.Length];
            for (int i = 1; i <= list.Length; i++) list[i - 1] = ToObject(table.Get(i));
            return list;
        }

        public LuaDictTable ToDictTable()
        {
            var dict = new Hashtable();
            foreach (var pair in table.Pairs)
            {
                var key = ToObject(pair.Key);
                if (key is double && (double)key == Math.Floor((double)key)) key = (int)(double)key;
                dict[key] = ToObject(pair.Value);
            }
            return new LuaDictTable(dict);
        }

        public IEnumerator GetEnumerator() { return ToDictTable().GetEnumerator(); }
    }

    public class LuaDictTable : IEnumerable
    {
        readonly Hashtable m_Dict;

        internal LuaDictTable(Hashtable dict) { m_Dict = dict; }

        public object this[object key] { get { return m_Dict[key]; } set { m_Dict[key] = value; } }

        public int Count { get { return m_Dict.Count; } }

        public Hashtable ToHashtable() { return m_Dict; }

        public IEnumerator GetEnumerator() { return m_Dict.GetEnumerator(); }
    }
}
