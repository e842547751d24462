// Stand-in for the C++/CLI module runtime: it runs the module's start-up once when the library
// loads (a module initializer, as the runtime's loader would) and its exit cleanups at unload.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// Runs the module's start-up from a module initializer when the assembly loads: if initialization
/// is needed, it calls the set-up steps in order, then marks every progress value, counter and flag
/// done. Any failure becomes a load exception carrying the message SetErrorMessage last stored.
/// Exit callbacks queued by _atexit_m run newest first and are then cleared.
/// </summary>
internal struct LanguageSupport { }

internal enum Progress { NotStarted, Started, Finished }

internal enum __scrt_native_startup_state { uninitialized, initializing, initialized }

internal class ModuleLoadException : Exception
{
    internal ModuleLoadException(string message) : base(message) { }

    internal ModuleLoadException(string message, Exception inner) : base(message, inner) { }
}

internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    internal ModuleLoadExceptionHandlerException(string message, Exception inner, Exception nested) : base(message, inner)
    {
        NestedException = nested;
    }

    internal Exception NestedException { get; }
}

/// <summary>Runs the handlers added to it when the process exits.</summary>
internal class ModuleUninitializer
{
    internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

    internal void AddHandler(EventHandler handler)
    {
        AppDomain.CurrentDomain.ProcessExit += handler;
    }
}

internal unsafe partial class Module7
{
    internal static bool ManagedApp, InitializedPerProcess, InitializedNative, InitializedFlag;
    internal static int InitializedCounterA, InitializedCounterB;
    internal static Progress ProgressA, ProgressB, ProgressC, ProgressD;
    internal static uint __scrt_native_dllmain_reason = uint.MaxValue;
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;
    private static string loadFailureMessage;
    private static readonly List<Action> exitCallbacks = new List<Action>();

    /// <summary>The module's start-up; a failure is reported with the message last recorded.</summary>
#pragma warning disable CA2255 // the module initializer is the loader here
    [ModuleInitializer]
    internal static void LoadModule()
    {
        LanguageSupport support;
        try
        {
            if (NeedsInitialization())
            {
                InitializeDefaultAppDomain(&support);
                InitializeUninitializer(&support);
                RegisterExitCleanup();
                RegisterSecondExitCleanup();
                ProgressA = ProgressB = ProgressC = ProgressD = Progress.Finished;
                InitializedCounterA = InitializedCounterB = 1;
                InitializedPerProcess = InitializedNative = ManagedApp = InitializedFlag = true;
            }
        }
        catch (Exception ex)
        {
            ThrowModuleLoadException(loadFailureMessage, ex);
        }
    }

    internal static void SetErrorMessage(i.aft* support, string message)
    {
        loadFailureMessage = message;
    }

    internal static void DoCallBackInDefaultDomain()
    {
        DefaultDomainCallback(null);
    }

    internal static void DomainUnload(object sender, EventArgs e)
    {
        OnAppExit();
        ResetInitializedCounterA();
        ResetInitializedCounterB();
        ResetInitializedFlag();
        ResetProgressA();
        ResetProgressB();
        ResetProgressC();
        ResetProgressD();
    }

    internal static void _atexit_m(Action callback)
    {
        exitCallbacks.Add(callback);
    }

    /// <summary>Runs the recorded exit callbacks, the last recorded first, once.</summary>
    internal static void _app_exit_callback()
    {
        for (int k = exitCallbacks.Count - 1; k >= 0; k--)
        {
            exitCallbacks[k]();
        }
        exitCallbacks.Clear();
    }

    internal static bool HasPerProcess() => true;

    internal static bool HasNative() => true;
}
