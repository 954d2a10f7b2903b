/*
 * Declares the runtime plumbing behind a small tokenizer program. Imports native C++ runtime
 * routines for strings, streams, allocators, locks and exceptions. Managed helpers read tokenizer,
 * vector and iterator objects at fixed byte offsets with 4-byte pointers, so the layouts must
 * match the native side exactly. The main routine tokenizes one header file through Bridge and
 * prints the tokens. Start-up counts domains, registers unload handlers and keeps
 * reference-counted lock and encoded exit-callback lists, and the last domain to unload tears down
 * default-domain state. DEBUG is defined so the Debug.Assert checks below stay compiled in.
 */
#define DEBUG

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
  /// <summary>
  /// Flipped to 1 by the first domainUnload call through Interlocked.Exchange, so later unload or
  /// process-exit events in the same domain do nothing; resetUnloading puts it back to 0.
  /// </summary>
  [FixedAddressValueType]
  internal static int unloading;
  /// <summary>
  /// Stage progress flags; each has a reset method below that returns it to Uninitialized.
  /// </summary>
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State vtablesState;
  /// <summary>
  /// Cleared by resetDomainInitialized.
  /// </summary>
  [FixedAddressValueType]
  internal static bool domainInitialized;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State nativeState;
  /// <summary>
  /// domainUnload does its work only while this is nonzero; resetInitialized sets it to 0.
  /// </summary>
  [FixedAddressValueType]
  internal static int initialized;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State perProcessState;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State perAppDomainState;
  /// <summary>
  /// Capacity of the per-domain exit list counted in 4-byte slots, not bytes:
  /// _initatexit_app_domain sets 32 for a 128-byte block.
  /// </summary>
  [FixedAddressValueType]
  internal static uint __exit_list_size_app_domain;
  // The exit list's pointers are void*: Mono cannot compile a method that touches a field or local
  // of a function pointer type.
  [FixedAddressValueType]
  internal static unsafe void* __onexitbegin_app_domain;
  /// <summary>
  /// Stored encoded like the begin pointer; after decoding, begin equal to end means an empty list,
  /// and (end - begin) / 4 is the number of registered callbacks.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe void* __onexitend_app_domain;
  /// <summary>
  /// Raw GCHandle value for the shared monitor object; getLockHandle treats null here as "no lock
  /// exists".
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe void* lockHandle;
  /// <summary>
  /// Counts initializeLock calls not yet matched by releaseLock; reaching 0 frees the lock handle.
  /// </summary>
  [FixedAddressValueType]
  internal static int lockRefCount;

  /// <summary>
  /// Every import here sets SetLastError, so the runtime saves the native last-error value after
  /// each call for Marshal.GetLastWin32Error.
  /// </summary>
  [DllImport("msvcp90", EntryPoint = "cStringLength", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe uint cStringLength(sbyte* text);

  [DllImport("msvcp90", EntryPoint = "nativeCompare", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  [return: MarshalAs(UnmanagedType.U1)]
  public static extern unsafe bool nativeCompare(int* left, int* right);

  [DllImport("msvcp90", EntryPoint = "nativeStatus", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern int nativeStatus();

  /// <summary>
  /// ThisCall imports pass their first argument, self, as the native object's this pointer; the
  /// rest follow as ordinary arguments.
  /// </summary>
  [DllImport("msvcp90", EntryPoint = "iosGood", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  [return: MarshalAs(UnmanagedType.U1)]
  public static extern unsafe bool iosGood(std.ios_base* self);

  [DllImport("msvcp90", EntryPoint = "iosFlags", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int iosFlags(std.ios_base* self);

  [DllImport("msvcp90", EntryPoint = "iosWidth", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int iosWidth(std.ios_base* self);

  /// <summary>
  /// Both iosWidth overloads bind the same entry point and differ only by the extra width argument.
  /// </summary>
  [DllImport("msvcp90", EntryPoint = "iosWidth", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int iosWidth(std.ios_base* self, int width);

  [DllImport("msvcp90", EntryPoint = "stringConstructEmpty", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* stringConstruct(std.basic_string* self, std.basic_string._Has_debug_it hasDebugIt);

  [DllImport("msvcp90", EntryPoint = "stringConstructText", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* stringConstruct(std.basic_string* self, sbyte* text);

  [DllImport("msvcp90", EntryPoint = "stringConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* stringConstruct(std.basic_string* self, std.basic_string* other);

  [DllImport("msvcp90", EntryPoint = "stringDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void stringDestruct(std.basic_string* self);

  [DllImport("msvcp90", EntryPoint = "stringAppendChar", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* stringAppend(std.basic_string* self, sbyte ch);

  [DllImport("msvcp90", EntryPoint = "stringCharAt", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe sbyte* stringCharAt(std.basic_string* self, uint index);

  [DllImport("msvcp90", EntryPoint = "stringCStr", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe sbyte* stringCStr(std.basic_string* self);

  [DllImport("msvcp90", EntryPoint = "stringSize", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe uint stringSize(std.basic_string* self);

  [DllImport("msvcp90", EntryPoint = "iosSetState", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void iosSetState(std.basic_ios* self, int state, [MarshalAs(UnmanagedType.U1)] bool reraise);

  [DllImport("msvcp90", EntryPoint = "iosRdbuf", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_streambuf* iosRdbuf(std.basic_ios* self);

  [DllImport("msvcp90", EntryPoint = "ostreamFlush", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_ostream* ostreamFlush(std.basic_ostream* self);

  [DllImport("msvcp90", EntryPoint = "copyConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.ca* copyConstruct(std.ca* self, std.ca* other);

  [DllImport("msvcp90", EntryPoint = "allocatorConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.allocator* allocatorConstruct(std.allocator* self, std.allocator* other);

  [DllImport("msvcp90", EntryPoint = "streambufPutChar", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int streambufPutChar(std.basic_streambuf* self, sbyte ch);

  [DllImport("msvcp90", EntryPoint = "streambufLock", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void streambufLock(std.basic_streambuf* self);

  /// <summary>
  /// Bound to the same copyConstruct entry point as the std.ca overload, typed here for std.ce
  /// pointers.
  /// </summary>
  [DllImport("msvcp90", EntryPoint = "copyConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.ce* copyConstruct(std.ce* self, std.ce* other);

  [DllImport("msvcp90", EntryPoint = "streambufUnlock", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void streambufUnlock(std.basic_streambuf* self);

  [DllImport("msvcp90", EntryPoint = "iosTie", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_ostream* iosTie(std.basic_ios* self);

  [DllImport("msvcp90", EntryPoint = "ostreamSuffix", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void ostreamSuffix(std.basic_ostream* self);

  [DllImport("msvcp90", EntryPoint = "streambufPutChars", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int streambufPutChars(std.basic_streambuf* self, sbyte* text, int count);

  [DllImport("msvcp90", EntryPoint = "iosFill", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe sbyte iosFill(std.basic_ios* self);

  /// <summary>
  /// The size argument is 32 bits wide, matching the 4-byte pointer layout the helpers below
  /// assume.
  /// </summary>
  [DllImport("msvcp90", EntryPoint = "new", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* @new(uint size);

  [DllImport("msvcp90", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern int __CxxQueryExceptionSize();

  [DllImport("msvcp90", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int __CxxDetectRethrow(void* exception);

  [DllImport("msvcp90", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void __CxxUnregisterExceptionObject(void* storage, int rethrow);

  /// <summary>
  /// tokerDestroy calls this to release a Toker only when bit 0 of its flags is set.
  /// </summary>
  [DllImport("msvcp90", EntryPoint = "delete", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void delete(void* memory);

  [DllImport("msvcp90", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int __CxxExceptionFilter(void* exception, void* type, int flags, void* copy);

  [DllImport("msvcp90", EntryPoint = "nativeFree", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void nativeFree(void* memory);

  [DllImport("msvcp90", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int __CxxRegisterExceptionObject(void* exception, void* storage);

  [DllImport("msvcp90", EntryPoint = "uncaughtException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  [return: MarshalAs(UnmanagedType.U1)]
  public static extern bool uncaughtException();

  [DllImport("msvcp90", EntryPoint = "lockitConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std._Lockit* lockitConstruct(std._Lockit* self, int kind);

  [DllImport("msvcp90", EntryPoint = "lockitDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void lockitDestruct(std._Lockit* self);

  [DllImport("msvcp90", EntryPoint = "exceptionConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.exception* exceptionConstruct(std.exception* self, std.exception* other);

  [DllImport("msvcp90", EntryPoint = "exceptionDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void exceptionDestruct(std.exception* self);

  /// <summary>
  /// Declared Cdecl rather than ThisCall, so the stream is passed as a plain first argument.
  /// </summary>
  [DllImport("msvcp90", EntryPoint = "writeString", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_ostream* writeString(std.basic_ostream* stream, std.basic_string* text);

  [DllImport("msvcp90", EntryPoint = "debugMessage", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void debugMessage(char* message, char* file, uint line);

  [DllImport("msvcp90", EntryPoint = "containerConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std._Container_base_secure* containerConstruct(std._Container_base_secure* self);

  [DllImport("msvcp90", EntryPoint = "containerDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void containerDestruct(std._Container_base_secure* self);

  [DllImport("msvcp90", EntryPoint = "containerOrphanAll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void containerOrphanAll(std._Container_base_secure* self);

  [DllImport("msvcp90", EntryPoint = "iosFail", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  [return: MarshalAs(UnmanagedType.U1)]
  public static extern unsafe bool iosFail(std.ios_base* self);

  [DllImport("msvcp90", EntryPoint = "stringConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* stringConstruct(std.basic_string* self, uint count, sbyte ch);

  [DllImport("msvcp90", EntryPoint = "stringAssign", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* stringAssign(std.basic_string* self, std.basic_string* other);

  [DllImport("msvcp90", EntryPoint = "stringAssign", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* stringAssign(std.basic_string* self, sbyte* text);

  [DllImport("msvcp90", EntryPoint = "stringAppend", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* stringAppend(std.basic_string* self, sbyte* text);

  [DllImport("msvcp90", EntryPoint = "stringAppendRepeated", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* stringAppendRepeated(std.basic_string* self, uint count, sbyte ch);

  [DllImport("msvcp90", EntryPoint = "stringLength", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe uint stringLength(std.basic_string* self);

  /// <summary>
  /// tokerIsSingleCharToken counts any result below stringLength as a hit, so a miss must come back
  /// at least as large as the string length.
  /// </summary>
  [DllImport("msvcp90", EntryPoint = "stringFind", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe uint stringFind(std.basic_string* self, sbyte ch, uint offset);

  [DllImport("msvcp90", EntryPoint = "iosClear", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void iosClear(std.basic_ios* self, int state, [MarshalAs(UnmanagedType.U1)] bool reraise);

  /// <summary>
  /// tokerGet and tokerPeek reach these stream reads only when the pushback vector is empty.
  /// </summary>
  [DllImport("msvcp90", EntryPoint = "streamGet", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int streamGet(std.basic_istream* self);

  [DllImport("msvcp90", EntryPoint = "streamPeek", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int streamPeek(std.basic_istream* self);

  [DllImport("msvcp90", EntryPoint = "fileConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_ifstream* fileConstruct(std.basic_ifstream* self, sbyte* name, int mode, int protection, int flags);

  [DllImport("msvcp90", EntryPoint = "fileDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void fileDestruct(std.basic_ifstream* self);

  [DllImport("msvcp90", EntryPoint = "stringStreamConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_stringstream* stringStreamConstruct(std.basic_stringstream* self, std.basic_string* text, int mode, int flags);

  [DllImport("msvcp90", EntryPoint = "allocatorConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.allocator* allocatorConstruct(std.allocator* self);

  [DllImport("msvcp90", EntryPoint = "deallocate", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void deallocate(std.allocator* self, sbyte* memory, uint count);

  [DllImport("msvcp90", EntryPoint = "allocate", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe sbyte* allocate(std.allocator* self, uint count);

  [DllImport("msvcp90", EntryPoint = "maxSize", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe uint maxSize(std.allocator* self);

  [DllImport("msvcp90", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void _CxxThrowException(void* exception, _s__ThrowInfo* throwInfo);

  /// <summary>
  /// Callers pass sbyte values, which C# sign-extends to int, so bytes above 127 arrive as negative
  /// numbers.
  /// </summary>
  [DllImport("msvcrt", EntryPoint = "isdigit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern int isdigit(int ch);

  [DllImport("msvcrt", EntryPoint = "isalpha", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern int isalpha(int ch);

  [DllImport("msvcp90", EntryPoint = "__RTDynamicCast", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* __RTDynamicCast(void* obj, int offset, void* sourceType, void* targetType, int isReference);

  [DllImport("msvcrt", EntryPoint = "isspace", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern int isspace(int ch);

  [DllImport("msvcp90", EntryPoint = "_invalid_parameter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void _invalid_parameter(char* expression, char* function, char* file, uint line, uint reserved);

  [DllImport("msvcp90", EntryPoint = "stringConcat", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* stringConcat(std.basic_string* result, sbyte* left, std.basic_string* right);

  [DllImport("msvcp90", EntryPoint = "stringConcat", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* stringConcat(std.basic_string* result, std.basic_string* left, std.basic_string* right);

  [DllImport("msvcp90", EntryPoint = "exceptionConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.exception* exceptionConstruct(std.exception* self, sbyte** message);

  [DllImport("msvcp90", EntryPoint = "exceptionConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.exception* exceptionConstruct(std.exception* self);

  [DllImport("msvcp90", EntryPoint = "memmove_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int memmove_s(void* destination, uint destinationSize, void* source, uint count);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* _getFiberPtrId();

  [DllImport("msvcp90", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void _amsg_exit(int errorNumber);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void __security_init_cookie();

  [DllImport("msvcp90", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void Sleep(uint milliseconds);

  /// <summary>
  /// Always throws; initialize passes the stage message held in its gcroot together with the
  /// exception that stopped loading.
  /// </summary>
  [SuppressUnmanagedCodeSecurity]
  public static void throwModuleLoadException(string message, Exception innerException)
  {
    throw new Exception(message, innerException);
  }

  /// <summary>
  /// Same as the overload above but with no inner exception.
  /// </summary>
  [SuppressUnmanagedCodeSecurity]
  public static void throwModuleLoadException(string message)
  {
    throw new Exception(message);
  }

  [DllImport("msvcp90", EntryPoint = "nativeHelper", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void nativeHelper();

  [SuppressUnmanagedCodeSecurity]
  public static void throwNestedModuleLoadException(Exception innerException, Exception nestedException)
  {
    // The load failure stays the inner exception; the failure of its cleanup rides along with it.
    Exception exception = new Exception("The C++ module failed to load, and its cleanup failed too.\n", innerException);
    // Handlers must read the cleanup failure from Data under the key "NestedException"; it is null
    // when cleanup threw an object that is not an Exception.
    exception.Data["NestedException"] = nestedException;
    throw exception;
  }

  [SuppressUnmanagedCodeSecurity]
  public static void registerUnloadHandler(EventHandler handler)
  {
    // The default domain is never unloaded, so the handler also runs at process exit.
    AppDomain.CurrentDomain.DomainUnload += handler;
    // Because of the two subscriptions the handler can fire twice for one domain; domainUnload's
    // Interlocked.Exchange on unloading keeps its body to one run.
    AppDomain.CurrentDomain.ProcessExit += handler;
  }

  [DllImport("msvcp90", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void _cexit();

  [DllImport("msvcp90", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

  [DllImport("msvcp90", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void terminate();

  /// <summary>
  /// The exit-list begin and end pointers are kept only in encoded form and are decoded before each
  /// use in _atexit_helper.
  /// </summary>
  [DllImport("msvcp90", EntryPoint = "_encode_pointer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* _encode_pointer(void* pointer);

  [DllImport("msvcp90", EntryPoint = "_decode_pointer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* _decode_pointer(void* pointer);

  [DllImport("msvcp90", EntryPoint = "_encoded_null", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* _encoded_null();

  /// <summary>
  /// Both 4-byte words are cleared first, so iteratorBaseAdopt starts from an iterator that
  /// iteratorHasContainer would report as having no container.
  /// </summary>
  [SpecialName]
  internal static unsafe std._Iterator_base* iteratorBaseConstruct(std._Iterator_base* self, std._Iterator_base* _Right)
  {
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    iteratorBaseAdopt(self, _Right);
    return self;
  }

  internal static unsafe sbyte* logicErrorWhat(std.logic_error* self)
  {
    // The message string sits at byte offset 12 of the error object; the returned pointer comes
    // from that embedded string, so it belongs to the error object.
    sbyte* message = stringCStr((std.basic_string*)((nint)self + 12));
    return message;
  }

  internal static unsafe sbyte* runtimeErrorWhat(std.runtime_error* self)
  {
    // Same layout as logicErrorWhat: the message string lives at offset 12.
    sbyte* message = stringCStr((std.basic_string*)((nint)self + 12));
    return message;
  }

  /// <summary>
  /// The destructor always runs, but storage is freed only when bit 0 of flags is set: flags 1
  /// destructs and deletes, flags 0 only destructs memory the caller still owns. self is returned
  /// in both cases.
  /// </summary>
  internal static unsafe void* tokerDestroy(Toker* self, uint flags)
  {
    tokerDestruct(self);
    if ((flags & 1) != 0)
    {
      delete(self);
    }
    return self;
  }

  /// <summary>
  /// Opens the header through Bridge, pulls tokens until getTok yields null or empty, and writes
  /// each token except newline tokens on its own line after two spaces. With tokens "class", "\n",
  /// "X" the output is "\n  class\n  X".
  /// </summary>
  internal static int main(string[] args)
  {
    string token;
    Bridge bridge;
    int exitCode = 0;
    bridge = null;
    token = null;
    int status;
    // Built before the try, so a constructor failure propagates without any Dispose attempt on a
    // half-made bridge.
    Bridge created = new Bridge();
    bool completed = false;
    try
    {
      bridge = created;
      // The path is relative, so it resolves against the process working directory.
      bridge.fileToTokenize("../Tokenizer/Tokenizer.h");
      while (true)
      {
        token = bridge.getTok();
        // Null and the empty string both end the loop, so an empty token is never printed.
        if (token == null || token.Equals(""))
        {
          break;
        }
        // Newline tokens still arrive, because tokerSkipWhiteSpace stops at newline, but they are
        // not echoed.
        if (token != "\n")
        {
          Console.Write("\n  {0}", token);
        }
      }
      status = 0;
      // completed is set only after the loop. The finally block disposes only when an exception is
      // leaving, and the normal path disposes after it, so Dispose runs once on either path.
      completed = true;
    }
    finally
    {
      if (!completed)
      {
        ((IDisposable)bridge).Dispose();
      }
    }
    ((IDisposable)bridge).Dispose();
    // status is always 0 here; failures leave as exceptions, not as exit codes.
    exitCode = status;
    return exitCode;
  }

  /// <summary>
  /// The tag is one bool stored at offset 0 of the struct.
  /// </summary>
  internal static unsafe std.basic_string._Has_debug_it* hasDebugItConstruct(std.basic_string._Has_debug_it* self, [MarshalAs(UnmanagedType.U1)] bool _Val)
  {
    *(bool*)self = _Val;
    return self;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool sentryIsOk(std.basic_ostream.sentry* self)
  {
    // The sentry's ok flag is the byte at offset 4; any nonzero byte counts as true.
    bool ok = *(byte*)((nint)self + 4) != 0;
    return ok;
  }

  /// <summary>
  /// Zeroing both words leaves the iterator attached to no container.
  /// </summary>
  internal static unsafe std._Iterator_base* iteratorBaseConstruct(std._Iterator_base* self)
  {
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    return self;
  }

  internal static unsafe std._Container_base_secure* iteratorContainer(std._Iterator_base* self)
  {
    // The first word holds the owning container's address as a 32-bit integer.
    std._Container_base_secure* container = (std._Container_base_secure*)*(int*)self;
    return container;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool iteratorHasContainer(std._Iterator_base* self)
  {
    int hasContainer;
    // A nonzero container word means the iterator is attached.
    if (*(int*)self != 0)
    {
      hasContainer = 1;
    }
    else
    {
      hasContainer = 0;
    }
    bool result = hasContainer != 0;
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool tokerIsFileEnd(Toker* self)
  {
    int atEnd;
    // The byte at offset 7 holds the current character; -1 there is what this check reports as end
    // of file.
    if (*(sbyte*)((nint)self + 7) == -1)
    {
      atEnd = 1;
    }
    else
    {
      atEnd = 0;
    }
    bool result = atEnd != 0;
    return result;
  }

  /// <summary>
  /// Pushed-back characters in the vector at offset 40 come first: the newest (last element) is
  /// returned without removal. Otherwise the stream whose address is the Toker's first word is
  /// peeked. This matches tokerGet, so a peek then a get yield the same character.
  /// </summary>
  internal static unsafe int tokerPeek(Toker* self)
  {
    int ch;
    if (vectorSize((std.vector*)((nint)self + 40)) > 0)
    {
      ch = *(vectorAt((std.vector*)((nint)self + 40), vectorSize((std.vector*)((nint)self + 40)) - 1));
    }
    else
    {
      ch = streamPeek((std.basic_istream*)*(int*)self);
    }

    return ch;
  }

  internal static unsafe int tokerGet(Toker* self)
  {
    int ch;
    if (vectorSize((std.vector*)((nint)self + 40)) > 0)
    {
      // The back element is read before vectorPopBack removes it; after the pop it is gone.
      sbyte pushedBack = *(vectorBack((std.vector*)((nint)self + 40)));
      vectorPopBack((std.vector*)((nint)self + 40));
      ch = pushedBack;
    }
    else
    {
      ch = streamGet((std.basic_istream*)*(int*)self);
    }
    return ch;
  }

  /// <summary>
  /// The set of single-character tokens is the string at offset 8. With set "{}", ch '}' gives find
  /// 1 &lt; length 2, true; ch 'a' misses and gets a result not below 2, false. An empty set always
  /// gives false.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool tokerIsSingleCharToken(Toker* self, sbyte ch)
  {
    bool result;
    if (stringFind((std.basic_string*)((nint)self + 8), ch, 0) < stringLength((std.basic_string*)((nint)self + 8)))
    {
      result = true;
    }
    else
    {
      result = false;
    }
    return result;
  }

  internal static unsafe void tokerSkipWhiteSpace(Toker* self)
  {
    // A current newline skips the loop entirely, and the loop also stops on newline, so newlines
    // survive to become their own tokens. Progress depends on tokerAdvance moving the character at
    // offset 7 forward.
    if (*(sbyte*)((nint)self + 7) != 10)
    {
      while (isspace(*(sbyte*)((nint)self + 7)) != 0 && *(sbyte*)((nint)self + 7) != 10)
      {
        tokerAdvance(self);
      }
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool tokerIsIdentifierChar(Toker* self, sbyte ch)
  {
    bool result;
    // Code 95 is the ASCII underscore, so letters, digits and underscore form identifiers; self is
    // not read.
    if (isalpha(ch) != 0 || ch == 95 || isdigit(ch) != 0)
    {
      result = true;
    }
    else
    {
      result = false;
    }
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool tokerIsTokenEnd(Toker* self)
  {
    // Tests run in order: current char is whitespace; previous (offset 6) or current (offset 7) is
    // a single-char token; a switch between identifier and non-identifier chars; end of file. For
    // "ab", prev 'a' and cur 'b' fail every test and the token goes on; for "a+", a set containing
    // '+' ends it at the second test.
    bool result;
    if (isspace(*(sbyte*)((nint)self + 7)) != 0)
    {
      result = true;
    }
    else if (tokerIsSingleCharToken(self, *(sbyte*)((nint)self + 7)) || tokerIsSingleCharToken(self, *(sbyte*)((nint)self + 6)))
    {
      result = true;
    }
    else if (tokerIsIdentifierChar(self, *(sbyte*)((nint)self + 6)) && !tokerIsIdentifierChar(self, *(sbyte*)((nint)self + 7)))
    {
      result = true;
    }
    else if (!tokerIsIdentifierChar(self, *(sbyte*)((nint)self + 6)) && tokerIsIdentifierChar(self, *(sbyte*)((nint)self + 7)))
    {
      result = true;
    }
    else if (tokerIsFileEnd(self))
    {
      result = true;
    }
    else
    {
      result = false;
    }
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool tokerIsBeginComment(Toker* self)
  {
    bool result;
    // ASCII 47 is slash and 42 is star; the pair read from offsets 6 and 7 must not follow a
    // backslash (92) at offset 5. The kind is stored at offset 70, 0 for a block comment and 1 for
    // a line comment, for tokerIsEndComment to read.
    if (*(sbyte*)((nint)self + 5) != 92 && *(sbyte*)((nint)self + 6) == 47 && *(sbyte*)((nint)self + 7) == 42)
    {
      *(sbyte*)((nint)self + 70) = 0;
      result = true;
    }
    else if (*(sbyte*)((nint)self + 5) != 92 && *(sbyte*)((nint)self + 6) == 47 && *(sbyte*)((nint)self + 7) == 47)
    {
      *(sbyte*)((nint)self + 70) = 1;
      result = true;
    }
    else
    {
      result = false;
    }
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool tokerIsEndComment(Toker* self)
  {
    bool result;
    // Line comments (kind 1) end at a newline not preceded by a backslash, so a trailing backslash
    // continues the comment. Block comments (kind 0) end at star then slash unless a backslash
    // comes before the star.
    if (*(byte*)((nint)self + 70) != 0 && *(sbyte*)((nint)self + 6) != 92 && *(sbyte*)((nint)self + 7) == 10)
    {
      result = true;
    }
    else if (*(byte*)((nint)self + 70) == 0 && *(sbyte*)((nint)self + 5) != 92 && *(sbyte*)((nint)self + 6) == 42 && *(sbyte*)((nint)self + 7) == 47)
    {
      result = true;
    }
    else
    {
      result = false;
    }
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool tokerIsBeginQuote(Toker* self)
  {
    bool result;
    // A single quote (39) opens a quote only while the flag byte at offset 69 is nonzero; a double
    // quote (34) always does. Either must not follow a backslash. The kind goes to offset 80, 1
    // for single and 0 for double, for tokerIsEndQuote.
    if (*(sbyte*)((nint)self + 5) != 92 && *(sbyte*)((nint)self + 6) == 39 && *(byte*)((nint)self + 69) != 0)
    {
      *(sbyte*)((nint)self + 80) = 1;
      result = true;
    }
    else if (*(sbyte*)((nint)self + 5) != 92 && *(sbyte*)((nint)self + 6) == 34)
    {
      *(sbyte*)((nint)self + 80) = 0;
      result = true;
    }
    else
    {
      result = false;
    }
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool tokerIsEndQuote(Toker* self)
  {
    bool result = false;
    // A quote after one backslash is escaped and does not close; after two backslashes (offsets 5
    // and 6) the backslash itself was escaped, so the quote can close. Text \" stays open, \\" may
    // close.
    if (*(sbyte*)((nint)self + 5) == 92 || *(sbyte*)((nint)self + 6) != 92)
    {
      // The closing character must match the kind stored at offset 80 by tokerIsBeginQuote, so a
      // double quote inside a single-quoted literal does not end it.
      if (*(byte*)((nint)self + 80) != 0 && *(sbyte*)((nint)self + 7) == 39)
      {
        result = true;
      }
      else if (*(byte*)((nint)self + 80) == 0 && *(sbyte*)((nint)self + 7) == 34)
      {
        result = true;
      }
    }
    return result;
  }

  internal static unsafe uint vectorSize(std.vector* self)
  {
    // Layout: allocator at offset 4, first element at 8, last at 12, end of storage at 16.
    // Elements are single bytes, so the byte distance is the element count.
    uint size = (uint)(*(int*)((nint)self + 12) - *(int*)((nint)self + 8));
    return size;
  }

  internal static unsafe void vectorValDestruct(std._Vector_val* self)
  {
    allocBaseDestruct((std._Container_base_aux_alloc_empty*)self);
  }

  internal static unsafe void iteratorDestruct(std._Vector_iterator* self)
  {
    constIteratorDestruct((std._Vector_const_iterator*)self);
  }

  internal static unsafe void constIteratorDestruct(std._Vector_const_iterator* self)
  {
    ranitDestruct((std._Ranit*)self);
  }

  [SpecialName]
  internal static unsafe std._Ranit* ranitConstruct(std._Ranit* self, std._Ranit* other)
  {
    ranitBaseConstruct((std._Ranit_base*)self, (std._Ranit_base*)other);
    return self;
  }

  internal static unsafe void ranitDestruct(std._Ranit* self)
  {
    ranitBaseDestruct((std._Ranit_base*)self);
  }

  [SpecialName]
  internal static unsafe std._Ranit_base* ranitBaseConstruct(std._Ranit_base* self, std._Ranit_base* other)
  {
    iteratorBaseConstruct((std._Iterator_base*)self, (std._Iterator_base*)other);
    return self;
  }

  internal static unsafe void ranitBaseDestruct(std._Ranit_base* self)
  {
    iteratorBaseOrphan((std._Iterator_base*)self);
  }

  internal static unsafe uint vectorCapacity(std.vector* self)
  {
    int capacity;
    // A null first pointer means no storage, so capacity is 0 even if the other words hold values.
    if (*(int*)((nint)self + 8) == 0)
    {
      capacity = 0;
    }
    else
    {
      capacity = *(int*)((nint)self + 16) - *(int*)((nint)self + 8);
    }

    uint result = (uint)capacity;
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool vectorEmpty(std.vector* self)
  {
    int empty;
    if (vectorSize(self) == 0)
    {
      empty = 1;
    }
    else
    {
      empty = 0;
    }
    bool result = empty != 0;
    return result;
  }

  /// <summary>
  /// The three pointers are cleared first, so a zero request or a failed length check still leaves
  /// a valid empty vector. A request of 16 gives first = p, last = p, end = p + 16: size 0,
  /// capacity 16. The result is false only for a zero request.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool vectorAllocate(std.vector* self, uint _Capacity)
  {
    *(int*)((nint)self + 8) = 0;
    *(int*)((nint)self + 12) = 0;
    *(int*)((nint)self + 16) = 0;
    bool allocated;
    if (_Capacity == 0)
    {
      allocated = false;
    }
    else
    {
      if (vectorMaxSize(self) < _Capacity)
      {
        vectorLengthError();
      }
      else
      {
        *(int*)((nint)self + 8) = (int)allocate((std.allocator*)((nint)self + 4), _Capacity);
        *(int*)((nint)self + 12) = *(int*)((nint)self + 8);
        *(int*)((nint)self + 16) = *(int*)((nint)self + 8) + (int)_Capacity;
      }
      allocated = true;
    }
    return allocated;
  }

  internal static unsafe void vectorDestroy(std.vector* self, sbyte* _First, sbyte* _Last)
  {
    // The vector's own allocator, at offset 4, is handed through for the range.
    destroyRange(_First, _Last, (std.allocator*)((nint)self + 4));
  }

  internal static unsafe void vectorTidy(std.vector* self)
  {
    // Storage exists only when first is nonzero; otherwise only the pointer reset below runs, so a
    // second tidy is harmless.
    if (*(int*)((nint)self + 8) != 0)
    {
      // Iterators are orphaned before the memory is released, so no registered iterator keeps
      // pointing into freed storage.
      containerOrphanAll((std._Container_base_secure*)self);
      vectorDestroy(self, (sbyte*)*(int*)((nint)self + 8), (sbyte*)*(int*)((nint)self + 12));
      // The amount released is end minus first, the full capacity, not just the used size.
      deallocate((std.allocator*)((nint)self + 4), (sbyte*)*(int*)((nint)self + 8), (uint)(*(int*)((nint)self + 16) - *(int*)((nint)self + 8)));
    }
    *(int*)((nint)self + 8) = 0;
    *(int*)((nint)self + 12) = 0;
    *(int*)((nint)self + 16) = 0;
  }

  internal static unsafe sbyte* vectorFill(std.vector* self, sbyte* _Ptr, uint _Count, sbyte* _Val)
  {
    uninitializedFill(_Ptr, _Count, _Val, (std.allocator*)((nint)self + 4));
    // Returns one past the last filled byte: _Ptr p with count 3 gives p + 3.
    return _Ptr + _Count;
  }

  internal static unsafe void allocBaseDestruct(std._Container_base_aux_alloc_empty* self)
  {
    // The container base sits at offset 0 of the object, so the same pointer is reused.
    containerDestruct((std._Container_base_secure*)self);
  }

  internal static unsafe sbyte* iteratorDereference(std._Vector_iterator* self)
  {
    sbyte* value = constIteratorDereference((std._Vector_const_iterator*)self);
    return value;
  }

  internal static unsafe uint vectorMaxSize(std.vector* self)
  {
    // The limit comes from the allocator at offset 4; vectorAllocate checks requests against it.
    uint size = maxSize((std.allocator*)((nint)self + 4));
    return size;
  }

  internal static unsafe std._Container_base_aux_alloc_empty* allocBaseConstruct(std._Container_base_aux_alloc_empty* self, std.allocator* allocator)
  {
    // The allocator argument is not read; only the container base is set up.
    containerConstruct((std._Container_base_secure*)self);
    return self;
  }

  internal static unsafe std._Vector_iterator* iteratorConstruct(std._Vector_iterator* self, sbyte* _Ptr, std._Container_base_secure* _Pvector)
  {
    constIteratorConstruct((std._Vector_const_iterator*)self, _Ptr, _Pvector);
    return self;
  }

  internal static unsafe int constIteratorDifference(std._Vector_const_iterator* self, std._Vector_const_iterator* _Right)
  {
    // Compatibility is checked before subtracting; the element pointer sits at offset 8 of each
    // iterator, and the byte difference is the element difference.
    constIteratorCheckCompatible(self, _Right);
    int difference = *(int*)((nint)self + 8) - *(int*)((nint)_Right + 8);
    return difference;
  }

  [SpecialName]
  internal static unsafe std._Vector_iterator* iteratorConstruct(std._Vector_iterator* self, std._Vector_iterator* other)
  {
    constIteratorConstruct((std._Vector_const_iterator*)self, (std._Vector_const_iterator*)other);
    return self;
  }

  internal static unsafe std._Vector_iterator* iteratorAdd(std._Vector_iterator* self, int _Off)
  {
    constIteratorAdd((std._Vector_const_iterator*)self, _Off);
    return self;
  }

  internal static unsafe std._Ranit* ranitConstruct(std._Ranit* self)
  {
    ranitBaseConstruct((std._Ranit_base*)self);
    return self;
  }

  internal static unsafe std._Ranit_base* ranitBaseConstruct(std._Ranit_base* self)
  {
    iteratorBaseConstruct((std._Iterator_base*)self);
    return self;
  }

  internal static unsafe sbyte* vectorMove(std.vector* self, sbyte* _First, sbyte* _Last, sbyte* _Ptr)
  {
    sbyte* end = uninitializedMove(_First, _Last, _Ptr, (std.allocator*)((nint)self + 4));
    return end;
  }

  internal static unsafe std.random_access_iterator_tag* iteratorCategory(std.random_access_iterator_tag* self, sbyte** iterator)
  {
    // The tag is returned untouched and the iterator is not read; only the argument types matter.
    return self;
  }

  internal static unsafe std._Scalar_ptr_iterator_tag pointerCategory(sbyte** first, sbyte** last)
  {
    std._Scalar_ptr_iterator_tag tag;
    // The tag struct carries no data, so returning it without setting anything has no effect.
    return tag;
  }

  /// <summary>
  /// Byte elements need no destruction, so the range is left as is.
  /// </summary>
  internal static unsafe void destroyRange(sbyte* _First, sbyte* _Last, std.allocator* _Al, std._Scalar_ptr_iterator_tag category)
  {
  }

  internal static unsafe void uninitializedFill(sbyte* _First, uint _Count, sbyte* _Val, std.allocator* allocator, std._Scalar_ptr_iterator_tag category, std._Range_checked_iterator_tag checkedTag)
  {
    // The allocator and both tags are not read; the work reduces to a plain byte fill.
    fillCount(_First, _Count, _Val);
  }

  internal static unsafe sbyte* checkedBase(sbyte** _It)
  {
    sbyte* result;
    std._Unchanged_checked_iterator_base_type_tag tag;
    result = checkedBase(_It, tag);
    return result;
  }

  internal static unsafe std.random_access_iterator_tag* iteratorCategory(std.random_access_iterator_tag* self, sbyte** first, sbyte** last)
  {
    return self;
  }

  internal static unsafe std._Undefined_move_tag moveCategory(sbyte** iterator)
  {
    std._Undefined_move_tag tag;
    return tag;
  }

  internal static unsafe sbyte* uninitializedMove(sbyte* _First, sbyte* _Last, sbyte* _Dest, std.allocator* _Al, std._Undefined_move_tag moveTag, std._Range_checked_iterator_tag checkedTag)
  {
    // With the undefined move tag, a move falls back to a copy into uninitialized storage.
    sbyte* end = uninitializedCopy(_First, _Last, _Dest, _Al);
    return end;
  }

  internal static unsafe sbyte* checkedBase(sbyte** _It, std._Unchanged_checked_iterator_base_type_tag tag)
  {
    // The iterator's stored address is read as a 32-bit integer and returned as a pointer.
    sbyte* result = (sbyte*)*(int*)_It;
    return result;
  }

  internal static unsafe void fillCount(sbyte* _First, uint _Count, sbyte* _Val, std._Range_checked_iterator_tag checkedTag)
  {
    // Writes *_Val into each of _Count bytes; a count of 3 with value 'x' leaves "xxx", and a
    // count of 0 writes nothing.
    while (0 < _Count)
    {
      *_First = *_Val;
      _Count -= 1;
      _First++;
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool hasDllMainReason()
  {
    int flag;
    // The reason counts as set whenever it differs from 0xFFFFFFFF.
    if (__native_dllmain_reason != 0xFFFFFFFF)
    {
      flag = 1;
    }
    else
    {
      flag = 0;
    }
    bool result = flag != 0;
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool isProcessAttach()
  {
    int flag;
    // Returns true only for a reason equal to 1.
    if (__native_dllmain_reason == 1)
    {
      flag = 1;
    }
    else
    {
      flag = 0;
    }
    bool result = flag != 0;
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool isProcessDetach()
  {
    int flag;
    // Returns true only for a reason equal to 0.
    if (__native_dllmain_reason == 0)
    {
      flag = 1;
    }
    else
    {
      flag = 0;
    }
    bool result = flag != 0;
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool hasVcclritReason()
  {
    int flag;
    // Same test as hasDllMainReason, applied to the second reason field.
    if (__native_vcclrit_reason != 0xFFFFFFFF)
    {
      flag = 1;
    }
    else
    {
      flag = 0;
    }
    bool result = flag != 0;
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool isSafeToInitialize()
  {
    bool result;
    // No DllMain reason means true. A set vcclrit reason also means true. Otherwise the reason
    // must be neither 1 nor 0, so a reason of 1 or 0 alone gives false.
    if (!hasDllMainReason())
    {
      result = true;
    }
    else if (hasVcclritReason())
    {
      result = true;
    }
    else
    {
      int flag;
      if (!isProcessAttach() && !isProcessDetach())
      {
        flag = 1;
      }
      else
      {
        flag = 0;
      }
      result = flag != 0;
    }
    return result;
  }

  internal static unsafe int defaultDomainCallback(void* cookie)
  {
    // The cookie is ignored and nothing observable happens; the callback just reports 0.
    GC.KeepAlive(int.MaxValue);
    return 0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool isInitializationNeeded()
  {
    int needed = 1;
    // Work is needed unless both hold: per-process setup is absent or done, and native setup is
    // absent, done in this domain, or already past the uninitialized startup state.
    if (!hasPerProcessInitialization() || perProcessInitialized)
    {
      if (!hasNativeInitialization() || nativeInitializedInDomain || __native_startup_state != __enative_startup_state.__uninitialized)
      {
        needed = 0;
      }
    }
    bool result = needed != 0;
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool isNativeInitialized()
  {
    return nativeInitialized;
  }

  internal static void resetInitialized()
  {
    initialized = 0;
  }

  internal static void resetUnloading()
  {
    unloading = 0;
  }

  internal static void resetDomainInitialized()
  {
    domainInitialized = false;
  }

  internal static void resetPerProcessState()
  {
    perProcessState = CrtImplementationDetails.Progress.State.Uninitialized;
  }

  internal static void resetNativeState()
  {
    nativeState = CrtImplementationDetails.Progress.State.Uninitialized;
  }

  internal static void resetPerAppDomainState()
  {
    perAppDomainState = CrtImplementationDetails.Progress.State.Uninitialized;
  }

  internal static void resetVtablesState()
  {
    vtablesState = CrtImplementationDetails.Progress.State.Uninitialized;
  }

  internal static unsafe void initializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* self)
  {
    // The stage message is stored before the call, so if initializeInDefaultDomain throws,
    // initialize's catch reports this message.
    gcrootAssign((gcroot*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    initializeInDefaultDomain();
  }

  [DebuggerStepThrough]
  internal static unsafe void initializeUnloadEvents(CrtImplementationDetails.LanguageSupport* self)
  {
    EventHandler handler = null;
    // Message first, as in initializeDefaultAppDomain, so a failure while subscribing names this
    // stage.
    gcrootAssign((gcroot*)self, "The C++ module failed to load during registration for the unload events.\n");
    handler = new EventHandler(domainUnload);
    registerUnloadHandler(handler);
  }

  internal static void runAppExitCallbacks()
  {
    _app_exit_callback();
  }

  internal static unsafe int uninitializeDefaultDomain(void* cookie)
  {
    Debug.Assert(AppDomain.CurrentDomain.IsDefaultAppDomain(), "This function must be called in the default domain");
    // Exit callbacks run before the flags are cleared. _cexit runs only when nativeExitNeeded, and
    // that flag is then cleared, so native shutdown runs at most once per initialization and the
    // native startup state returns to uninitialized for a later start.
    _exit_callback();
    perProcessInitialized = false;
    if (nativeExitNeeded)
    {
      _cexit();
      __native_startup_state = __enative_startup_state.__uninitialized;
      nativeExitNeeded = false;
    }
    nativeInitializedInDomain = false;
    return 0;
  }

  [PrePrepareMethod]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static void domainUnload(object source, EventArgs arguments)
  {
    // initialized must be nonzero and this call must be the one that flips unloading from 0 to 1;
    // every later event for the domain skips the body.
    if (initialized != 0 && Interlocked.Exchange(ref unloading, 1) == 0)
    {
      int last;
      if (Interlocked.Decrement(ref domainCount) == 0)
      {
        last = 1;
      }
      else
      {
        last = 0;
      }
      bool isLast = last != 0;
      // Per-domain exit callbacks run for every domain; the default-domain teardown runs only when
      // this decrement brought domainCount to 0.
      runAppExitCallbacks();
      if (isLast)
      {
        uninitializeInDefaultDomain();
      }
    }
  }

  /// <summary>
  /// Undoes initialize's domainCount increment after a later stage failed, with the same
  /// last-domain logic as domainUnload. If cleanup itself fails, the original failure is rethrown
  /// with the cleanup failure attached, or null for a non-Exception throw.
  /// </summary>
  [DebuggerStepThrough]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static unsafe void cleanup(CrtImplementationDetails.LanguageSupport* self, Exception innerException)
  {
    Exception exception = null;
    bool isLast;
    try
    {
      int last;
      if (Interlocked.Decrement(ref domainCount) == 0)
      {
        last = 1;
      }
      else
      {
        last = 0;
      }
      isLast = last != 0;
      runAppExitCallbacks();
      if (isLast)
      {
        uninitializeInDefaultDomain();
      }
    }
    catch (Exception caught)
    {
      exception = caught;
      throwNestedModuleLoadException(innerException, exception);
    }
    catch
    {
      throwNestedModuleLoadException(innerException, null);
    }
  }

  /// <summary>
  /// Counts the domain, runs initializeStages, and turns any failure into a module-load exception
  /// carrying the last stage message. Cleanup runs only if the count was actually raised, so
  /// domainCount never drops for a domain it never counted.
  /// </summary>
  [DebuggerStepThrough]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static unsafe void initialize(CrtImplementationDetails.LanguageSupport* self)
  {
    bool registered;
    Exception exception = null;
    registered = false;
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
      gcrootAssign((gcroot*)self, "The C++ module failed to load.\n");
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
      }
      finally
      {
        // The increment sits in the finally of an empty constrained try, which a thread abort does
        // not interrupt, so domainCount and registered stay in step.
        Interlocked.Increment(ref domainCount);
        registered = true;
      }
      // Each stage overwrites the gcroot message, so the error thrown on failure names the last
      // stage reached.
      initializeStages(self);
    }
    catch (Exception caught)
    {
      exception = caught;
      if (registered)
      {
        cleanup(self, exception);
      }
      // Even after cleanup returns normally, loading still fails with the stage message and the
      // original exception.
      throwModuleLoadException(gcrootGet((gcroot*)self), exception);
    }
    catch
    {
      if (registered)
      {
        cleanup(self, null);
      }
      throwModuleLoadException(gcrootGet((gcroot*)self), null);
    }
  }

  internal static unsafe CrtImplementationDetails.LanguageSupport* languageSupportConstruct(CrtImplementationDetails.LanguageSupport* self)
  {
    // The gcroot sits at offset 0 and must be constructed before initialize calls gcrootAssign on
    // it.
    gcrootConstruct((gcroot*)self);
    return self;
  }

  internal static unsafe void languageSupportDestruct(CrtImplementationDetails.LanguageSupport* self)
  {
    gcrootDestruct((gcroot*)self);
  }

  [DebuggerStepThrough]
  internal static unsafe gcroot* gcrootConstruct(gcroot* self)
  {
    // A normal GCHandle with a null target is allocated, and its value is stored as a 32-bit
    // integer at offset 0.
    IntPtr handle = (IntPtr)GCHandle.Alloc(null);
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [DebuggerStepThrough]
  internal static unsafe void gcrootDestruct(gcroot* self)
  {
    IntPtr pointer = new IntPtr(*(int*)self);
    GCHandle handle = (GCHandle)pointer;
    // After the free, the slot is zeroed so it no longer holds the released handle value.
    handle.Free();
    *(int*)self = 0;
  }

  [DebuggerStepThrough]
  internal static unsafe gcroot* gcrootAssign(gcroot* self, string value)
  {
    IntPtr pointer = new IntPtr(*(int*)self);
    GCHandle handle = (GCHandle)pointer;
    // The existing handle is retargeted; no new handle is allocated.
    handle.Target = value;
    return self;
  }

  internal static unsafe string gcrootGet(gcroot* self)
  {
    IntPtr pointer = new IntPtr(*(int*)self);
    GCHandle handle = (GCHandle)pointer;
    // The cast to string holds for the messages gcrootAssign stores.
    return (string)handle.Target;
  }

  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static unsafe int terminateFilter(_EXCEPTION_POINTERS* pExPtrs)
  {
    int result;
    // The first word of the pointers block holds the exception record's address, and the record's
    // first int is compared with a fixed code.
    EHExceptionRecord* record = (EHExceptionRecord*)*(int*)pExPtrs;
    if (*(int*)record != -529697949)
    {
    }
    else
    {
      // terminate is called only for records carrying that code; other exceptions fall through and
      // the filter returns 0.
      terminate();
    }
    result = 0;
    return result;
  }

  [DebuggerStepThrough]
  internal static unsafe ValueType getLockHandle()
  {
    ValueType handle;
    // A handle is rebuilt from the raw value and boxed; with no stored value the result is null.
    if (lockHandle != null)
    {
      IntPtr pointer = new IntPtr(lockHandle);
      handle = GCHandle.FromIntPtr(pointer);
    }
    else
    {
      handle = null;
    }
    return handle;
  }

  [DebuggerStepThrough]
  internal static unsafe void setLock(object value)
  {
    // The field is cleared before setLockHandle stores the new object.
    lockHandle = null;
    setLockHandle(value);
  }

  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool isLockInitialized()
  {
    int hasLock;
    if (getLockObject() != null)
    {
      hasLock = 1;
    }
    else
    {
      hasLock = 0;
    }
    bool result = hasLock != 0;
    return result;
  }

  [DebuggerStepThrough]
  internal static void addLockReference()
  {
    // The first reference creates a fresh monitor object and resets the count, so it reads 1 after
    // that call. Three calls leave a count of 3 with one object.
    if (!isLockInitialized())
    {
      setLock(new object());
      lockRefCount = 0;
    }
    lockRefCount = lockRefCount + 1;
  }

  [DebuggerStepThrough]
  internal static void removeLockReference()
  {
    byte positive;
    if (lockRefCount > 0)
    {
      positive = 1;
    }
    else
    {
      positive = 0;
    }

    // The check runs because DEBUG is defined at the top; the decrement happens either way.
    Debug.Assert(positive != 0, "Reference count must be greater than zero");
    lockRefCount -= 1;
    // At zero the handle is freed, so the next addLockReference creates a new object.
    if (lockRefCount == 0)
    {
      Debug.Assert(isLockInitialized(), "Lock must be initialized");
      freeLockHandle();
    }
  }

  [DebuggerStepThrough]
  internal static void enterLock()
  {
    // Both calls lock on the object from getLockObject, so the lock must exist when they run.
    Monitor.Enter(getLockObject());
  }

  [DebuggerStepThrough]
  internal static void exitLock()
  {
    Monitor.Exit(getLockObject());
  }

  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool tryEnterLock()
  {
    // Returns false without blocking when no lock exists. Callers should call tryExitLock only
    // after a true result; _atexit_helper does so through a finally inside its if.
    bool entered = false;
    if (isLockInitialized())
    {
      enterLock();
      entered = true;
    }
    return entered;
  }

  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool tryExitLock()
  {
    bool exited = false;
    if (isLockInitialized())
    {
      exitLock();
      exited = true;
    }
    return exited;
  }

  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool initializeLock()
  {
    // A reference is always added, and the result tells whether a lock object exists afterward.
    addLockReference();
    return isLockInitialized();
  }

  [DebuggerStepThrough]
  internal static void releaseLock()
  {
    removeLockReference();
  }

  /// <summary>
  /// Appends func to an encoded callback list under the shared lock, growing the HGlobal block when
  /// full. It returns -1 for a null func, when the lock does not exist, or after an out-of-memory
  /// failure, and 0 once func is stored. Slots are 4 bytes and the list size is counted in slots.
  /// </summary>
  internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
  {
    bool lockTaken = true;
    delegate*<void>* end, begin;
    uint growth, extra;
    int result;
    delegate*<void> registered = null;
    if (func == null)
    {
      result = -1;
    }
    else
    {
      if (tryEnterLock() == lockTaken)
      {
        try
        {
          try
          {
            // Both list pointers are stored encoded and must be decoded before any pointer math.
            begin = (delegate*<void>*)_decode_pointer((void*)*(int*)__ponexitbegin_e);
            end = (delegate*<void>*)_decode_pointer((void*)*(int*)__ponexitend_e);
            // Growth happens when the entry count reaches the size. Size 32 with 32 entries: 31 >=
            // 32 fails, so the block grows. With 31 entries: 31 >= 31 holds, and the new entry
            // fills slot 32.
            if (!((uint)(*(int*)__pexit_list_size - 1) >= (nuint)((nint)end - (nint)begin) / 4))
            {
              nint oldBlock, fallbackSize, block, newSize;
              IntPtr fallbackBlock;
              try
              {
                // The extra bytes equal the current byte size, capped at 2048. Size 32 gives 128
                // extra, a 256-byte block; size 1024 gives 2048 extra, a 6144-byte block.
                if ((uint)(*(int*)__pexit_list_size * 4) < 2048)
                {
                  extra = (uint)(*(int*)__pexit_list_size * 4);
                }
                else
                {
                  extra = 2048;
                }
                newSize = new IntPtr(*(int*)__pexit_list_size * 4 + (int)extra);
                block = new IntPtr((void*)begin);
                IntPtr newBlock = Marshal.ReAllocHGlobal(block, newSize);
                // end is rebased onto the new block using its old byte offset, and this must
                // happen before begin is replaced, because the offset needs the old begin.
                end = (delegate*<void>*)((nint)newBlock.ToPointer() + ((nint)end - (nint)begin));
                begin = (delegate*<void>*)newBlock.ToPointer();
                // The slot growth matches the bytes added (extra / 4, at most 512): size 32
                // becomes 64, size 1024 becomes 1536.
                if (512 < (uint)(*(int*)__pexit_list_size))
                {
                  growth = 512;
                }
                else
                {
                  growth = (uint)(*(int*)__pexit_list_size);
                }
                *(int*)__pexit_list_size = *(int*)__pexit_list_size + (int)growth;
              }
              catch (OutOfMemoryException)
              {
                // If the doubled block cannot be had, a second try asks for just 8 more bytes, and
                // the size field is raised by the same 2 slots.
                fallbackSize = new IntPtr(*(int*)__pexit_list_size * 4 + 8);
                oldBlock = new IntPtr((void*)begin);
                fallbackBlock = Marshal.ReAllocHGlobal(oldBlock, fallbackSize);
                end = (delegate*<void>*)((nint)fallbackBlock.ToPointer() + ((nint)end - (nint)begin));
                begin = (delegate*<void>*)fallbackBlock.ToPointer();
                *(int*)__pexit_list_size = *(int*)__pexit_list_size + 2;
              }
            }
            *end = func;
            // One 4-byte step moves past the slot just written.
            end = (delegate*<void>*)((nint)end + 4);
            // A non-null registered is what turns the result into 0; it stays null if an
            // out-of-memory exception skips this line.
            registered = func;
            *(int*)__ponexitbegin_e = (int)_encode_pointer((void*)begin);
            *(int*)__ponexitend_e = (int)_encode_pointer((void*)end);
          }
          catch (OutOfMemoryException)
          {
          }
        }
        finally
        {
          // The lock is released on every path once tryEnterLock has entered it.
          tryExitLock();
        }
      }
      int status;
      if (registered == null)
      {
        status = -1;
      }
      else
      {
        status = 0;
      }
      result = status;
    }
    return result;
  }

  [DebuggerStepThrough]
  internal static unsafe int _initatexit_m()
  {
    bool lockTaken = true;
    Debug.Assert(AppDomain.CurrentDomain.IsDefaultAppDomain(), "This function must be called in the default domain");
    int done = 0;
    int result;
    if (initializeLock() == lockTaken)
    {
      // 128 bytes hold 32 four-byte slots. begin and end start equal, meaning an empty list, and
      // the result is 1 only when the lock exists, so on 0 the list is left untouched.
      IntPtr block = Marshal.AllocHGlobal(128);
      __onexitbegin_m = _encode_pointer(block.ToPointer());
      __onexitend_m = __onexitbegin_m;
      __exit_list_size = 32;
      done = 1;
    }
    result = done;
    return result;
  }

  [DebuggerStepThrough]
  internal static unsafe int _initatexit_app_domain()
  {
    bool lockTaken = true;
    int result;
    // Same setup as _initatexit_m for the per-domain list, but the result is 1 even when no lock
    // exists and nothing was set up.
    if (initializeLock() == lockTaken)
    {
      IntPtr block = Marshal.AllocHGlobal(128);
      __onexitbegin_app_domain = _encode_pointer(block.ToPointer());
      __onexitend_app_domain = __onexitbegin_app_domain;
      __exit_list_size_app_domain = 32;
    }
    result = 1;
    return result;
  }

  [DebuggerStepThrough]
  internal static ModuleHandle getThisModuleHandle()
  {
    // The module is taken from a type defined in this assembly, so tokens resolve against this
    // module's metadata.
    ModuleHandle handle = typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    return handle;
  }

  [DebuggerStepThrough]
  internal static unsafe delegate*<void*> resolveMethodPointer(delegate*<void*> methodToken)
  {
    delegate*<void*> pointer;
    IntPtr functionPointer;
    RuntimeMethodHandle method;
    ModuleHandle module = getThisModuleHandle();
    // The incoming pointer value is really a metadata token: it is cast to int, resolved to a
    // method in this module, and that method's entry address is returned as the function pointer.
    method = module.ResolveMethodHandle((int)methodToken);
    functionPointer = method.GetFunctionPointer();
    pointer = (delegate*<void*>)functionPointer.ToPointer();
    return pointer;
  }
}
