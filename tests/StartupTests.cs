/*
 * Checks Module1's start-up and unload state by reading and setting its statics directly, after
 * the static constructor has already run initializeStages. The first test confirms each stage
 * finished and that a second domainUnload leaves domainCount at 0. The others drive the lock count
 * and the checks isSafeToInitialize and isInitializationNeeded, putting back what they change so
 * the shared statics keep their start-up values.
 */
using System;
using Xunit;

public class StartupTests
{
  [Fact]
  public void StartRunsEveryStageAndUnloadRunsOnce()
  {
    Assert.Equal(1, Module1.initialized);
    Assert.True(Module1.domainInitialized);
    Assert.Equal(CrtImplementationDetails.Progress.State.Completed, Module1.nativeState);
    Assert.Equal(CrtImplementationDetails.Progress.State.Completed, Module1.perProcessState);
    Assert.Equal(CrtImplementationDetails.Progress.State.Completed, Module1.perAppDomainState);
    Assert.Equal(__enative_startup_state.__initialized, Module1.__native_startup_state);
    Assert.Equal(1, Module1.domainCount);

    Module1.domainUnload(null, EventArgs.Empty);
    Assert.Equal(0, Module1.domainCount);
    Assert.False(Module1.perProcessInitialized);
    Assert.Equal(__enative_startup_state.__uninitialized, Module1.__native_startup_state);

    Module1.domainUnload(null, EventArgs.Empty);
    Assert.Equal(0, Module1.domainCount);
  }

  [Fact]
  public void LockCountRisesAndFallsToRelease()
  {
    // held counts references taken before this test: with held 1, initializeLock raises it to 2,
    // two releases bring it to 0 so the lock is gone, and one initializeLock restores 1.
    int held = Module1.lockRefCount;
    Assert.True(Module1.initializeLock());
    Assert.Equal(held + 1, Module1.lockRefCount);
    for (int i = 0; i <= held; i++)
    {
      Module1.releaseLock();
    }
    Assert.False(Module1.isLockInitialized());
    Assert.False(Module1.tryEnterLock());
    for (int i = 0; i < held; i++)
    {
      Module1.initializeLock();
    }
    Assert.Equal(held, Module1.lockRefCount);
  }

  /// <summary>
  /// A dllmain reason of 0 or 1 makes the check fail only while the vcclrit reason holds its start
  /// value 0xFFFFFFFF; a dllmain reason of 2, or a vcclrit reason of 1, passes.
  /// </summary>
  [Theory]
  [InlineData(0xFFFFFFFF, 0xFFFFFFFF, true)]
  [InlineData(1u, 0xFFFFFFFF, false)]
  [InlineData(0u, 0xFFFFFFFF, false)]
  [InlineData(2u, 0xFFFFFFFF, true)]
  [InlineData(1u, 1u, true)]
  public void InitializingIsSafeOutsideProcessAttachAndDetach(uint dllMainReason, uint vcclritReason, bool safe)
  {
    try
    {
      Module1.__native_dllmain_reason = dllMainReason;
      Module1.__native_vcclrit_reason = vcclritReason;
      Assert.Equal(safe, Module1.isSafeToInitialize());
    }
    finally
    {
      Module1.__native_dllmain_reason = 0xFFFFFFFF;
      Module1.__native_vcclrit_reason = 0xFFFFFFFF;
    }
  }

  /// <summary>
  /// The rows show start-up is needed when per-process start-up hasn't run, or when native start-up
  /// hasn't run in the domain and the state is still uninitialized.
  /// </summary>
  [Theory]
  // state: 0 uninitialized, 1 initializing, 2 initialized
  [InlineData(false, true, 2, true)]
  [InlineData(true, false, 0, true)]
  [InlineData(true, false, 1, false)]
  [InlineData(true, true, 0, false)]
  public void InitializationIsNeededUntilBothStartsHaveRun(bool perProcess, bool native, int state, bool needed)
  {
    bool perProcessWas = Module1.perProcessInitialized, nativeWas = Module1.nativeInitializedInDomain;
    __enative_startup_state startup = Module1.__native_startup_state;
    try
    {
      Module1.perProcessInitialized = perProcess;
      Module1.nativeInitializedInDomain = native;
      Module1.__native_startup_state = (__enative_startup_state)state;
      Assert.Equal(needed, Module1.isInitializationNeeded());
    }
    finally
    {
      Module1.perProcessInitialized = perProcessWas;
      Module1.nativeInitializedInDomain = nativeWas;
      Module1.__native_startup_state = startup;
    }
  }
}
