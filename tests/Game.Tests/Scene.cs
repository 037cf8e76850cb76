/*
 * Gives every test class a fresh engine and file system. The constructor resets the engine host,
 * sets a 1280x720 screen and clears two static caches. It then copies StreamingAssets into a new
 * temp root and starts recording log messages. Dispose removes the listener, resets the engine
 * again and deletes the folder. Subclasses build their scene on top and read the record through
 * Logged or, for Lua, through LuaLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LuaInterface;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>A fresh scene for each test: its own folders, an empty engine and a record of the log.</summary>
    public abstract class Scene : IDisposable
    {
        protected readonly string Root;
        protected readonly List<string> Log = new List<string>();
        readonly Application.LogCallback m_Listener;

        protected Scene()
        {
            EngineHost.Reset();
            Screen.width = 1280;
            Screen.height = 720;
            // Static singletons outlive a single test, so they are set back to null through
            // reflection and the next use starts from nothing.
            typeof(ResCommon).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(UIRichlabel).GetField("WidgetPool", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // A new GUID folder for each test keeps runs from sharing persistent data or copied
            // assets.
            Root = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            CopyDirectory(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), Path.Combine(Root, "StreamingAssets"));
            Application.SetRoot(Root);
            Directory.CreateDirectory(Application.persistentDataPath);
            m_Listener = (text, stack, type) => Log.Add(type + ": " + text);
            Application.logMessageReceived += m_Listener;
        }

        /// <summary>
        /// Entries read as type, then a colon, then the text, so any part of the message text
        /// matches.
        /// </summary>
        protected bool Logged(string part) { return Log.Exists(l => l.Contains(part)); }

        /// <summary>Starts the Lua manager and runs the game's Lua for the test.</summary>
        protected LuaScriptMgr StartLua(string code)
        {
            var mgr = new LuaScriptMgr();
            mgr.Start();
            mgr.DoString(code);
            return mgr;
        }

        /// <summary>
        /// Looks up the global on the manager last started, so StartLua must have run first.
        /// </summary>
        protected LuaFunction Fn(string name) { return LuaScriptMgr.Instance.lua.GetFunction(name); }

        /// <summary>
        /// Needs a Lua global table named log. Its entries are joined with commas, giving for
        /// example u0:0,u1:1.
        /// </summary>
        protected string LuaLog() { return (string)LuaScriptMgr.Instance.DoString("return table.concat(log, ',')")[0]; }

        /// <summary>A UI root with a panel, as the game's first UI scene has.</summary>
        protected GameObject MakeUIRoot()
        {
            var root = new GameObject("UI Root");
            root.layer = LayerMask.NameToLayer("UI");
            var uiRoot = root.AddComponent<UIRoot>();
            uiRoot.scalingStyle = UIRoot.Scaling.Constrained;
            uiRoot.manualHeight = 720;
            root.AddComponent<UIPanel>();
            return root;
        }

        /// <summary>
        /// Creates the target even when the source is absent, so Root always has a StreamingAssets
        /// folder. Files keep their relative subfolders and overwrite any copy already there.
        /// </summary>
        static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            if (!Directory.Exists(from)) return;
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= m_Listener;
            EngineHost.Reset();
            // A folder that is still locked is left behind rather than failing the test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
