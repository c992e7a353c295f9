/*
 * Runs SollaDex.Replace.exe in a temp folder laid out like a program folder, with the update
 * staged under other/d. The test then checks three things: staged files replace or join the
 * program files, files missing from the update stay, and the staging folder is removed.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SollaDex.Tests
{
    public class ReplaceTests
    {
        [Fact]
        public void MovesTheStagedUpdateOverTheProgramFolder()
        {
            var dir = TestData.NewFolder();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SollaDex.Replace.exe");
            // A Config.xml with logging enabled is written next to the files being replaced.
            File.WriteAllText(Path.Combine(dir, "Config.xml"), "<Config><Log><Enable>true</Enable><EnableTag>INFO,ERROR</EnableTag></Log></Config>");
            File.WriteAllText(Path.Combine(dir, "a.txt"), "old");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            // keep.txt has no staged counterpart, so it must be left alone.
            File.WriteAllText(Path.Combine(dir, "sub", "keep.txt"), "kept");
            var staged = Path.Combine(dir, "other", "d");
            Directory.CreateDirectory(Path.Combine(staged, "sub"));
            File.WriteAllText(Path.Combine(staged, "a.txt"), "new");
            File.WriteAllText(Path.Combine(staged, "sub", "b.txt"), "b");

            // Under Mono, the Mono.Runtime type exists and the exe is started through the mono
            // command.
            var mono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "")
            {
                WorkingDirectory = dir,
                UseShellExecute = false
            };
            // MONO_IOMAP=all asks Mono to map file paths case-insensitively.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(start))
                Assert.True(p.WaitForExit(60000));

            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(dir, "sub", "keep.txt")));
            Assert.False(Directory.Exists(staged));
        }
    }
}
