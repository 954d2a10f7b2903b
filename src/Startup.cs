// The module's start: the entry point, the static constructor that starts the module, the stages
// that initialize (Module1.cs) runs through, and what its unload code calls.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
  // Per-process start-up has run.
  [FixedAddressValueType]
  internal static bool perProcessInitialized;
  // Native start-up has run (isNativeInitialized).
  [FixedAddressValueType]
  internal static bool nativeInitialized;
  // Native start-up has run in this domain.
  [FixedAddressValueType]
  internal static bool nativeInitializedInDomain;
  // This module started the native runtime, so it must also end it (_cexit).
  [FixedAddressValueType]
  internal static bool nativeExitNeeded;
  // The number of domains that have loaded the module.
  [FixedAddressValueType]
  internal static int domainCount;
  // The default domain's exit list, as _initatexit_m sets it: encoded begin and end (void*, as
  // __onexitbegin_app_domain), size in slots.
  [FixedAddressValueType]
  internal static unsafe void* __onexitbegin_m;
  [FixedAddressValueType]
  internal static unsafe void* __onexitend_m;
  [FixedAddressValueType]
  internal static uint __exit_list_size;
  [FixedAddressValueType]
  internal static uint __native_dllmain_reason = 0xFFFFFFFF;
  [FixedAddressValueType]
  internal static uint __native_vcclrit_reason = 0xFFFFFFFF;
  [FixedAddressValueType]
  internal static __enative_startup_state __native_startup_state;

  static unsafe Module1()
  {
    CrtImplementationDetails.LanguageSupport languageSupport;
    languageSupportConstruct(&languageSupport);
    try
    {
      initialize(&languageSupport);
    }
    finally
    {
      languageSupportDestruct(&languageSupport);
    }
  }

  internal static int Main(string[] args)
  {
    return main(args);
  }

  internal static unsafe void initializeStages(CrtImplementationDetails.LanguageSupport* self)
  {
    if (isInitializationNeeded())
    {
      initializeDefaultAppDomain(self);
    }
    domainInitialized = true;

    gcrootAssign((gcroot*)self, "The C++ module failed to load during native initialization.\n");
    nativeState = CrtImplementationDetails.Progress.State.Started;
    // Native start-up is refused inside a loader-lock callback: the runtime ends the process.
    if (!isSafeToInitialize())
    {
      _amsg_exit(31);
    }
    __native_startup_state = __enative_startup_state.__initialized;
    nativeInitialized = true;
    nativeInitializedInDomain = true;
    nativeExitNeeded = true;
    nativeState = CrtImplementationDetails.Progress.State.Completed;

    gcrootAssign((gcroot*)self, "The C++ module failed to load during process initialization.\n");
    perProcessState = CrtImplementationDetails.Progress.State.Started;
    _initatexit_m();
    perProcessInitialized = true;
    perProcessState = CrtImplementationDetails.Progress.State.Completed;

    gcrootAssign((gcroot*)self, "The C++ module failed to load during appdomain initialization.\n");
    perAppDomainState = CrtImplementationDetails.Progress.State.Started;
    _initatexit_app_domain();
    perAppDomainState = CrtImplementationDetails.Progress.State.Completed;

    initializeUnloadEvents(self);
    initialized = 1;
  }

  // This module has per-process start-up work.
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool hasPerProcessInitialization()
  {
    return true;
  }

  // This module has native start-up work.
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool hasNativeInitialization()
  {
    return true;
  }

  // The program runs in one domain, the default one, so the callbacks run where they are called.
  internal static unsafe void initializeInDefaultDomain()
  {
    defaultDomainCallback(null);
  }

  internal static unsafe void uninitializeInDefaultDomain()
  {
    uninitializeDefaultDomain(null);
  }

  internal static unsafe void setLockHandle(object value)
  {
    lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
  }

  internal static object getLockObject()
  {
    ValueType handle = getLockHandle();
    return handle != null ? ((GCHandle)handle).Target : null;
  }

  internal static unsafe void freeLockHandle()
  {
    ((GCHandle)getLockHandle()).Free();
    lockHandle = null;
  }

  internal static unsafe void _app_exit_callback()
  {
    runExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
  }

  internal static unsafe void _exit_callback()
  {
    runExitList(ref __onexitbegin_m, ref __onexitend_m);
  }

  internal static unsafe void runExitList(ref void* begin, ref void* end)
  {
    // A list that was never set up holds a plain null: nothing to run and nothing to free.
    if (begin != null)
    {
      // The process is 64-bit: the encoded pointers are read whole.
      void** first = (void**)_decode_pointer(begin);
      void** last = (void**)_decode_pointer(end);
      // The last function registered runs first.
      while (last > first)
      {
        last--;
        ((delegate*<void>)*last)();
      }
      Marshal.FreeHGlobal((IntPtr)first);
      begin = null;
      end = null;
    }
  }
}
