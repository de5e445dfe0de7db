/*
 * Tests the start-up and unload of FastReportService, with and without per-user registration in
 * the registry, plus RegSvrExWrapper's register and unregister calls on real files. Raised sets
 * CustomRegSvr, subscribes to Initialize and Unload, runs the action, and reports which events
 * fired. Its finally block undoes all three settings on the shared singleton, so later tests start
 * from CustomRegSvr false with no leftover handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using FRInterop;
using Microsoft.Win32;
using Xunit;

public class ServiceTests
{
    /// <summary>
    /// Per-user registration state is kept here: FilePath names the written library and Count holds
    /// a counter.
    /// </summary>
    const string Key = @"HKEY_CURRENT_USER\Software\Fast Reports\FRRegSvr";

    static string[] Raised(bool custom, Action<FastReportService> action)
    {
        FastReportService service = FastReportService.Instance;
        List<string> raised = new List<string>();
        EventHandler initialize = delegate { raised.Add("Initialize"); };
        EventHandler unload = delegate { raised.Add("Unload"); };
        service.CustomRegSvr = custom;
        service.Initialize += initialize;
        service.Unload += unload;
        try
        {
            action(service);
        }
        finally
        {
            service.Initialize -= initialize;
            service.Unload -= unload;
            service.CustomRegSvr = false;
        }
        return raised.ToArray();
    }

    [Fact]
    public void InitializeService_RegistersOnceWhenAReportCanBeCreated()
    {
        // With CustomRegSvr false, no FastReport3.dll is expected next to the test binaries.
        string written = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FastReport3.dll");

        string[] raised = Raised(false, delegate(FastReportService service)
        {
            service.InitializeService();
            // The second call raises no second Initialize; raised holds just one.
            service.InitializeService();
            Assert.True(service.HasInit);
            Assert.False(File.Exists(written));
            service.UnloadService();
        });

        Assert.Equal(new[] { "Initialize", "Unload" }, raised);
        Assert.False(FastReportService.Instance.HasInit);
    }

    [Fact]
    public void InitializeService_RegistersAndUnloadsPerUser()
    {
        string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string left = Path.Combine(data, "left-by-an-earlier-run.tmp");
        File.WriteAllText(left, "");
        // Simulates a library file left by an earlier run. InitializeService is expected to delete
        // it and record a new path.
        Registry.SetValue(Key, "FilePath", left);
        // The embedded FastReport3 resource, which the written file must match byte for byte.
        byte[] resource = (byte[])new ResourceManager("FRInterop.Properties.Resources",
            typeof(FastReportService).Assembly).GetObject("FastReport3");
        string file = null;

        string[] raised = Raised(true, delegate(FastReportService service)
        {
            string[] temp = Directory.GetFiles(Path.GetTempPath());
            service.InitializeService();
            // The temp folder listing must not change, because the library goes to
            // LocalApplicationData instead.
            Assert.Equal(temp, Directory.GetFiles(Path.GetTempPath()));
            file = (string)Registry.GetValue(Key, "FilePath", null);
            Assert.False(File.Exists(left));
            Assert.Equal(data, Path.GetDirectoryName(file));
            Assert.Matches("^[0-9A-Za-z]{8}\\.tmp$", Path.GetFileName(file));
            Assert.Equal(resource, File.ReadAllBytes(file));
            // Count is 1 after initializing and 0 after unloading, when the written file is also
            // gone.
            Assert.Equal(1, Registry.GetValue(Key, "Count", null));

            service.UnloadService();
        });

        Assert.Equal(0, Registry.GetValue(Key, "Count", null));
        Assert.False(File.Exists(file));
        Assert.Equal(new[] { "Initialize", "Unload" }, raised);
    }

    [Fact]
    public void RegSvrExWrapper_ReportsWhetherTheEntrySucceeded()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        string library = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".so");
        // Builds a shared library from register.c with the system C compiler, so this test needs
        // cc on the PATH.
        Process cc = Process.Start("cc", "-shared -fPIC -o " + library + " " + Path.Combine(dir, "register.c"));
        cc.WaitForExit();
        Assert.Equal(0, cc.ExitCode);
        string text = Path.GetTempFileName();
        File.WriteAllText(text, "no library");

        // A text file and libwin32.so are expected to return false. The compiled library registers
        // successfully with both overloads, but unregistering it is expected to return false.
        Assert.False(RegSvrExWrapper.DllRegisterServerEx(text));
        Assert.False(RegSvrExWrapper.DllRegisterServerEx(Path.Combine(dir, "libwin32.so")));
        Assert.True(RegSvrExWrapper.DllRegisterServerEx(library));
        Assert.True(RegSvrExWrapper.DllRegisterServerEx(library, false));
        Assert.False(RegSvrExWrapper.DllUnRegisterServerEx(library));
        Assert.False(RegSvrExWrapper.DllUnRegisterServerEx(library, false));
    }
}
