/*
 * Exercises standalone tools: Lua config tables read through EditorDebugLuaState getters, and a
 * TCP console that runs received Lua and can send text back. It also covers a file log agent whose
 * handle closes on finalization, a shell command runner, command-line parameter lookup, InfoPair
 * ordering and CommonConfig path constants. The Lua tests go through the shared
 * LuaScriptMgr.Instance or the editor-state manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using LuaInterface;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ToolTests : Scene
    {
        [Fact]
        public void ConfigReadersReadATableFromALuaFile()
        {
            // Destroys any existing shared manager first, so the manager used below is the one
            // reached through EditorDebugLuaState.
            if (LuaScriptMgr.Instance != null) LuaScriptMgr.Instance.Destroy();
            var file = EditorDebugLuaState.LuaPath("config/weather");
            // Before the file exists, the path lookup returns an empty string and logs a
            // missing-file message.
            Assert.Equal(string.Empty, file);
            Assert.True(Logged("lua文件不存在"));
            Directory.CreateDirectory(EditorDebugLuaState.LuaRootPath + "config");
            File.WriteAllText(EditorDebugLuaState.LuaRootPath + "config/weather.lua",
                "weather_config = { name = 'rain', density = 0.75, drops = 120.4, fog = fogColor, wind = windDir, splash = { size = 2 } }");

            var mgr = EditorDebugLuaState._LuaScriptMgr;
            Assert.True(mgr.IsStarted);
            // fogColor and windDir must be globals before require runs, because the table
            // constructor in the chunk reads their values when it executes.
            mgr.PushGlobalIndexToLua("fogColor", Color.red);
            mgr.PushGlobalIndexToLua("windDir", Vector3.forward);
            mgr.DoString("require 'config.weather'");

            var table = EditorDebugLuaState.GetGlobalTable("weather_config");
            Assert.Equal("rain", EditorDebugLuaState.GetStringFromTalbe("name", table));
            Assert.Equal(0.75f, EditorDebugLuaState.GetFloatFromTable("density", table));
            // 120.4 reads back as 120, so the integer getter drops the fraction.
            Assert.Equal(120, EditorDebugLuaState.GetIntFromTable("drops", table));
            Assert.Equal(Color.red, EditorDebugLuaState.GetColorFromTalbe("fog", table));
            Assert.Equal(Vector3.forward, EditorDebugLuaState.GetVector3FromTalbe("wind", table));
            Assert.Equal(2, EditorDebugLuaState.GetIntFromTable("size", EditorDebugLuaState.GetluaTableFromTable("splash", table)));
            Assert.True(EditorDebugLuaState.TableContainsKey("splash", table));

            // Nothing about the missing key has been logged yet. The lookups that follow return
            // defaults (0 for a float, black for a colour even with a null table) and log the key.
            Assert.False(Logged("key = missing"));
            Assert.False(EditorDebugLuaState.TableContainsKey("missing", table));
            Assert.Equal(0f, EditorDebugLuaState.GetFloatFromTable("missing", table));
            Assert.Equal(Color.black, EditorDebugLuaState.GetColorFromTalbe("missing", null));
            Assert.True(Logged("没找到配置 key = missing"));
            Assert.Null(EditorDebugLuaState.GetGlobalTable("no_such_config"));
        }

        [Fact]
        public void RemoteConsoleRunsReceivedLuaAndAnswers()
        {
            StartLua("remote = 0");
            // Binding to port 0 makes the OS pick a free port. The probe is then stopped so the
            // remote server can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            TCPRemoteServer.listenerPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            TCPRemoteServer.StartListener();

            using (var client = new TcpClient())
            {
                client.Connect("127.0.0.1", TCPRemoteServer.listenerPort);
                var stream = client.GetStream();
                var code = Encoding.ASCII.GetBytes("remote = 6 * 7");
                stream.Write(code, 0, code.Length);
                // The received script runs independently of the client write, so the test polls up
                // to 100 times at 50 ms, about five seconds. Lua numbers come back as double,
                // hence 42.0.
                for (int i = 0; i < 100 && !Equals(42.0, LuaScriptMgr.Instance.lua["remote"]); i++) Thread.Sleep(50);
                Assert.Equal(42.0, LuaScriptMgr.Instance.lua["remote"]);

                TCPRemoteServer.SendBackMsg("done");
                var answer = new byte[4];
                int read = 0;
                stream.ReadTimeout = 5000;
                while (read < 4) read += stream.Read(answer, read, 4 - read);
                Assert.Equal("done", Encoding.ASCII.GetString(answer));
            }
        }

        /// <summary>
        /// NoInlining keeps the agent local inside this frame, so once holder[0] is cleared nothing
        /// in the test method still roots it and the GC may finalize it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void WriteLog(string path, LogAgent[] holder)
        {
            var agent = new LogAgent(path, "weather");
            agent.print((int)LogManagerInterface.LogLevel.LL_INFO, "rain starts");
            agent.print((int)LogManagerInterface.LogLevel.LL_ERROR, 3, "wet ground \u00e9");
            holder[0] = agent;
        }

        static int OpenHandles(string path)
        {
            // Counts this process's open descriptors whose /proc symlink resolves to the log path;
            // this only works on Linux.
            return Directory.GetFiles("/proc/self/fd").Count(fd => new FileInfo(fd).LinkTarget == path);
        }

        [Fact]
        public void LogAgentWritesLinesAndStopsWhenReleased()
        {
            var path = Path.Combine(Root, "client.log");
            var holder = new LogAgent[1];
            WriteLog(path, holder);
            // Each print writes one UTF-8 line: the level, then either the tag or the numeric
            // argument in brackets, then the text.
            Assert.Equal(new[] { "[INFO][weather] rain starts", "[ERROR][3] wet ground \u00e9" }, File.ReadAllLines(path, Encoding.UTF8));
            Assert.Equal(1, OpenHandles(path));
            holder[0] = null;
            // Collect followed by WaitForPendingFinalizers lets the unreachable agent's finalizer
            // run, which is what the handle count then checks.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(0, OpenHandles(path));
        }

        [Fact]
        public void CommandRunnerReturnsOutputAndErrors()
        {
            Assert.Equal("Linux\n", CommandLineTool.Command("uname").Output);
            Assert.Equal("hello world\n", CommandLineTool.Command("echo hello world").Output);
            var failing = CommandLineTool.Command("sh", "-c \"echo oops 1>&2\"");
            Assert.Equal("", failing.Output);
            Assert.Equal("oops\n", failing.Error);
            // 140000 bytes on stderr is more than a typical pipe buffer holds, so the runner has
            // to read both streams while waiting. Running it on a Task with a 20-second wait turns
            // a stall into a failed assertion rather than a hang.
            var loud = System.Threading.Tasks.Task.Run(() => CommandLineTool.Command("sh -c \"head -c 140000 /dev/zero 1>&2; echo done\""));
            Assert.True(loud.Wait(20000));
            Assert.Equal("done\n", loud.Result.Output);
            Assert.Equal(140000, loud.Result.Error.Length);
            Assert.False(string.IsNullOrEmpty(CommandLineTool.Command("no-such-program-here now").Error));

            var first = Environment.GetCommandLineArgs()[0];
            // Drops the last three characters and upper-cases the rest, e.g. "abcdef" gives prefix
            // "ABC". The lookup must match that prefix case-insensitively and return the
            // remainder, "def".
            var prefix = first.Substring(0, first.Length - 3).ToUpperInvariant();
            Assert.Equal(first.Substring(first.Length - 3), CommandLineTool.GetUnityParameter(prefix));
            Assert.Null(CommandLineTool.GetUnityParameter("-no-such-parameter="));
        }

        [Fact]
        public void InfoPairsSortLatestFirstAndConfigPathsBuildOnTheirFolders()
        {
            var pairs = new List<InfoPair>
            {
                new InfoPair { name = "b", time = 2 }, new InfoPair { name = "c", time = 3 }, new InfoPair { name = "a", time = 1 },
            };
            // Comparison orders by descending time, so times 2, 3, 1 sort to c, b, a; a pair
            // compared with itself gives 0.
            pairs.Sort(InfoPair.Comparison);
            Assert.Equal("cba", string.Concat(pairs.Select(p => p.name)));
            Assert.Equal(0, InfoPair.Comparison(pairs[0], pairs[0]));

            Assert.Equal("Assets/_Resource/model/", CommonConfig.ModelResDirWithAssets);
            Assert.Equal("_Resource/model/auxTexture/commonTexture", CommonConfig.ModelCommonTextureDir);
            Assert.Equal("CheckFileResult/ModelWrongFileName.log", CommonConfig.ModelWrongFileNameResultPath);
            Assert.Equal("model_check_file/wrong_models.log", CommonConfig.ModelErrorLog);
        }
    }
}
