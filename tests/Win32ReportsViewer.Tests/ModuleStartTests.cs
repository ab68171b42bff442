/*
 * Tests the exit lists and module start-up. Per-domain work runs in a fresh AppDomain, so
 * unloading it triggers that domain's exit list. Call order is recorded in an environment variable
 * because the variable belongs to the process and outlives the unloaded domain.
 */
using System;
using System.IO;

using Xunit;

public class ModuleStartTests
{
    /// <summary>
    /// The variable collects "A" or "B" for each exit function call, in the order the calls happen.
    /// </summary>
    private const string Log = "WIN32REPORTSVIEWER_EXIT_LOG";

    private static void A() => Environment.SetEnvironmentVariable(Log, Environment.GetEnvironmentVariable(Log) + "A");

    private static void B() => Environment.SetEnvironmentVariable(Log, Environment.GetEnvironmentVariable(Log) + "B");

    private static AppDomain CreateDomain() =>
        AppDomain.CreateDomain("Win32ReportsViewer.Tests", null,
            new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(ModuleStartTests).Assembly.Location) });

    /// <summary>
    /// Ten A and then 31 B are registered. Running last-first should give 31 B followed by 10 A,
    /// each exactly once. Nothing may run before the unload.
    /// </summary>
    [Fact]
    public void FunctionsRegisteredInAnAppDomainRunOnceLastFirstWhenItUnloads()
    {
        Environment.SetEnvironmentVariable(Log, null);
        var domain = CreateDomain();
        domain.DoCallBack(RegisterFortyOne);
        Assert.Null(Environment.GetEnvironmentVariable(Log));
        AppDomain.Unload(domain);
        Assert.Equal(new string('B', 31) + new string('A', 10), Environment.GetEnvironmentVariable(Log));
    }

    private static unsafe void RegisterFortyOne()
    {
        fixed (uint* size = &Module1.__exit_list_size_app_domain)
        fixed (void*** end = &Module1.__onexitend_app_domain, begin = &Module1.__onexitbegin_app_domain)
            for (var i = 0; i < 41; i++)
                Assert.Equal(0, Module1._atexit_helper(i < 10 ? &A : &B, size, end, begin));
    }

    [Fact]
    public void TheExitListRefusesWhatItCannotKeepAndIsFreedOnce()
    {
        var domain = CreateDomain();
        try
        {
            domain.DoCallBack(ErrorPaths);
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    /// <summary>
    /// A null function is refused with -1. Running the list twice must not fail, because the second
    /// run finds begin null. After a run, no lock exists and further registrations are refused with
    /// -1.
    /// </summary>
    private static unsafe void ErrorPaths()
    {
        fixed (uint* size = &Module1.__exit_list_size_app_domain)
        fixed (void*** end = &Module1.__onexitend_app_domain, begin = &Module1.__onexitbegin_app_domain)
        {
            Assert.Equal(-1, Module1._atexit_helper(null, size, end, begin));
            Module1._app_exit_callback();
            Module1._app_exit_callback();
            Assert.False(Module1.IsLockCreated());
            Assert.Equal(-1, Module1._atexit_helper(&A, size, end, begin));
        }
    }

    /// <summary>
    /// Runs in the test's own domain. NativeExitCallback must clear the default-domain state, and
    /// calling tu again must restore it.
    /// </summary>
    [Fact]
    public unsafe void UsingTheModuleStartsTheDefaultDomainAndNativeExitCallbackUndoesIt()
    {
        Assert.Equal(1, Module1.initialized);
        Assert.True(Module1.IsDomainInitialized());
        AssertDefaultDomainPart(true);
        Module1.NativeExitCallback(null);
        AssertDefaultDomainPart(false);
        Module1.tu();
        AssertDefaultDomainPart(true);
    }

    /// <summary>
    /// Checks the flags, the per-process exit list pointer and the native state together, for
    /// either started or stopped.
    /// </summary>
    private static unsafe void AssertDefaultDomainPart(bool started)
    {
        Assert.Equal(started, Module1.of);
        Assert.Equal(started, Module1.oh);
        Assert.Equal(started, Module1.os);
        Assert.Equal(started, Module1.ox != null);
        Assert.Equal(started ? __enative_startup_state.__initialized : __enative_startup_state.__uninitialized, Module1.__native_startup_state);
    }
}
