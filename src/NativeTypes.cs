// The native types that Module1 works on, as a decompiler writes them: fieldless structs that only
// have a size (32-bit layouts; shared/design.md lists the offsets that the code reads).
using System.Runtime.InteropServices;

namespace std
{
  /// <summary>
  /// The block is opaque to C#: Bridge declares one on its stack and passes only its address to
  /// stringConstruct, stringCStr and stringDestruct, so these 32 bytes are all the room the native
  /// string code gets.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 32)]
  internal struct basic_string
  {
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Has_debug_it { }
  }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct basic_istream { }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct basic_ostream
  {
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct sentry { }
  }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct basic_ios { }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct basic_streambuf { }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct allocator { }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct ca { }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct ce { }

  // The input file stream: the stand-in keeps its file and stream state in these bytes.
  [StructLayout(LayoutKind.Sequential, Size = 16)]
  internal struct basic_ifstream { }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct basic_stringstream { }

  [StructLayout(LayoutKind.Sequential, Size = 20)]
  internal struct vector { }

  [StructLayout(LayoutKind.Sequential, Size = 20)]
  internal struct _Vector_val { }

  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct _Vector_iterator { }

  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct _Vector_const_iterator { }

  [StructLayout(LayoutKind.Sequential, Size = 8)]
  internal struct _Ranit { }

  [StructLayout(LayoutKind.Sequential, Size = 8)]
  internal struct _Ranit_base { }

  [StructLayout(LayoutKind.Sequential, Size = 8)]
  internal struct _Container_base_aux_alloc_empty { }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct _Lockit { }

  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct exception { }

  [StructLayout(LayoutKind.Sequential, Size = 44)]
  internal struct logic_error { }

  [StructLayout(LayoutKind.Sequential, Size = 44)]
  internal struct runtime_error { }

  [StructLayout(LayoutKind.Sequential, Size = 8)]
  internal struct _Iterator_base { }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct _Container_base_secure { }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct ios_base { }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct random_access_iterator_tag { }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct _Scalar_ptr_iterator_tag { }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct _Range_checked_iterator_tag { }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct _Unchanged_checked_iterator_base_type_tag { }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct _Undefined_move_tag { }
}

namespace CrtImplementationDetails
{
  internal static class Progress
  {
    /// <summary>
    /// nativeState, perProcessState and perAppDomainState each move from Started to Completed
    /// inside initializeStages; the tests expect all three at Completed once the module has loaded.
    /// </summary>
    internal enum State
    {
      Uninitialized,
      Started,
      Completed
    }
  }

  /// <summary>
  /// The static constructor builds one on its stack for initialize, and initializeStages casts its
  /// address to gcroot* to store each stage's failure message, so it relies on gcroot fitting in
  /// these 4 bytes.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct LanguageSupport { }

  internal static class ThisModule { }
}

/// <summary>
/// Four bytes, the room initializeStages writes into through the LanguageSupport pointer when it
/// assigns each failure message.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct gcroot { }

/// <summary>
/// Bridge allocates sizeof(Toker), 84 bytes, through Module1.@new and passes that memory to
/// tokerConstruct, then hands the same pointer to tokerAttach, tokerGetTok and tokerDestroy, so
/// this Size decides how much the native tokenizer receives.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct Toker { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _EXCEPTION_POINTERS { }

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct EHExceptionRecord { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _s__ThrowInfo { }

/// <summary>
/// Members take 0, 1 and 2 in this order; StartupTests casts plain ints to them, so reordering
/// changes what those test rows mean. initializeStages sets __initialized and domainUnload is
/// expected to return it to __uninitialized.
/// </summary>
internal enum __enative_startup_state
{
  __uninitialized,
  __initializing,
  __initialized
}
