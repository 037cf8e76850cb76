/*
 * Boots the game host against a prepared root and checks which packed logic file start-up loads,
 * as chosen by the Replace and Update flags in dll_status.txt. It also checks how the writable,
 * read-only and downstream path helpers relate. Each test first sets up the files, then calls
 * BootAndRun, which boots and runs two engine frames. Only after that does it inspect the proxy
 * component, the Lua manager and the log.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : Scene
    {
        string NewLogicPath { get { return MainStart.GetWritablePath("misc/android/x3dLogic.bytes.new"); } }
        string ShippedLogicPath { get { return MainStart.GetReadOnlyPath("misc/android/x3dLogic.bytes"); } }

        MainStart BootAndRun()
        {
            var main = GameHost.Boot();
            EngineHost.RunFrames(2);
            return main;
        }

        void WriteStatus(bool replace, bool update)
        {
            // Builds the flags file by hand. bool.ToString gives "True" or "False", so ToLower is
            // needed for JSON literals, e.g. {"Replace":true,"Update":false}.
            File.WriteAllText(MainStart.GetWritablePath("dll_status.txt"),
                "{\"Replace\":" + replace.ToString().ToLower() + ",\"Update\":" + update.ToString().ToLower() + "}");
        }

        [Fact]
        public void StartLoadsThePackedLogicAndStartsLua()
        {
            GameHost.Prepare(Root);
            var main = BootAndRun();

            Assert.NotNull(main.GetComponent("xClientProxy"));
            Assert.NotNull(LuaScriptMgr.Instance);
            Assert.True(LuaScriptMgr.Instance.IsStarted);
            Assert.True(Logged("xClientProxy: logic running"));
            Assert.False(Logged("Load assembly failed"));
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void OneFlagLoadsTheNewLogic(bool replace, bool update)
        {
            GameHost.Prepare(Root);
            GameHost.PackLogic(GameHost.LogicAssemblyPath, NewLogicPath);
            // Overwrites the shipped file with eight bytes, so a boot with no logged load failure
            // shows that the new copy was the one loaded.
            File.WriteAllBytes(ShippedLogicPath, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            WriteStatus(replace, update);

            var main = BootAndRun();

            Assert.NotNull(main.GetComponent("xClientProxy"));
            Assert.False(Logged("Load assembly failed"));
            var status = File.ReadAllText(MainStart.GetWritablePath("dll_status.txt"));
            // After the boot, the status file holds both flags false only when Replace was set.
            // For (true,false) the test expects that reset; for (false,true) it expects the file
            // to keep what was written.
            Assert.Equal(replace, status.Contains("\"Replace\":false,\"Update\":false"));
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void BothOrNoFlagsLoadTheShippedLogic(bool replace, bool update)
        {
            GameHost.Prepare(Root);
            Directory.CreateDirectory(Path.GetDirectoryName(NewLogicPath));
            // Here the new copy holds the eight bytes instead, so a clean boot shows that with
            // both flags or neither flag set the shipped logic is used.
            File.WriteAllBytes(NewLogicPath, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            WriteStatus(replace, update);

            var main = BootAndRun();

            Assert.NotNull(main.GetComponent("xClientProxy"));
            Assert.False(Logged("Load assembly failed"));
        }

        [Fact]
        public void CorruptNewLogicFallsBackToTheShippedOne()
        {
            GameHost.Prepare(Root);
            Directory.CreateDirectory(Path.GetDirectoryName(NewLogicPath));
            // The Update flag points the loader at these bytes. The test expects a logged failure,
            // then a running proxy loaded from the shipped file.
            File.WriteAllBytes(NewLogicPath, new byte[] { 9, 8, 7, 6, 5, 4, 3, 2, 1 });
            WriteStatus(false, true);

            var main = BootAndRun();

            Assert.True(Logged("Load assembly failed"));
            Assert.NotNull(main.GetComponent("xClientProxy"));
            Assert.True(Logged("xClientProxy: logic running"));
        }

        [Fact]
        public void PathsPreferTheWritableCopy()
        {
            Assert.Equal(Application.persistentDataPath + "/a/b.txt", MainStart.GetWritablePath("a/b.txt"));
            Assert.Equal(Application.streamingAssetsPath + "/a/b.txt", MainStart.GetReadOnlyPath("a/b.txt"));
            // With no writable copy, the downstream path falls back to the read-only one; once the
            // file exists under persistentDataPath, the writable path wins.
            Assert.Equal(MainStart.GetReadOnlyPath("a/b.txt"), MainStart.GetDownStreamPath("a/b.txt"));

            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "a"));
            File.WriteAllText(MainStart.GetWritablePath("a/b.txt"), "x");
            Assert.Equal(MainStart.GetWritablePath("a/b.txt"), MainStart.GetDownStreamPath("a/b.txt"));
        }
    }
}
