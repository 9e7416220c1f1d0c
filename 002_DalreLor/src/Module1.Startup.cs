/*
 * Handles module startup and shutdown. It counts loaded app domains, runs exit callbacks when a
 * domain unloads, and reports load failures with a message kept in a GC handle slot. Each exit
 * list is a 256-byte unmanaged block whose start pointer is stored encoded by EncodePointer, and
 * begin equals end while the list is empty. A lock object is created on demand and counted by
 * LockDepth, and the monitor helpers act only while that object exists.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
	[FixedAddressValueType]
	internal static int ExitInProgress;

	[FixedAddressValueType]
	internal static int ExitHandlersInstalled;

	[FixedAddressValueType]
	internal static unsafe void* ThreadStateHandle;

	[FixedAddressValueType]
	internal static int LockDepth;

	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* EncodePointer(void* _Ptr);

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	[SecurityCritical]
	internal static void OnDomainUnload(object sender, EventArgs e)
	{
		// The Exchange lets this body run at most once even if several unload events arrive, and
		// only after handlers were installed. The domain count drops before the exit callbacks
		// run, and only the last domain also tears down the default domain.
		if (ExitHandlersInstalled != 0 && Interlocked.Exchange(ref ExitInProgress, 1) == 0)
		{
			bool lastDomain = Interlocked.Decrement(ref AppDomainCount) == 0;
			ExitAppCallback();
			if (lastDomain)
			{
				UninitializeDefaultDomain();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal static unsafe void ReleaseAfterFault(CrtImplementationDetails.LanguageSupport* languageSupport, Exception innerException)
	{
		try
		{
			bool lastDomain = Interlocked.Decrement(ref AppDomainCount) == 0;
			ExitAppCallback();
			if (lastDomain)
			{
				UninitializeDefaultDomain();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedLoadFailure(innerException, ex);
		}
		catch
		{
			ThrowNestedLoadFailure(innerException, null);
		}
	}

	[SecurityCritical]
	internal static unsafe CrtImplementationDetails.LanguageSupport* AllocHandleSlot(CrtImplementationDetails.LanguageSupport* languageSupport)
	{
		AllocGcHandle((SlotBlock*)languageSupport);
		return languageSupport;
	}

	[SecurityCritical]
	internal static unsafe void ReleaseHandleSlot(CrtImplementationDetails.LanguageSupport* languageSupport)
	{
		FreeGcHandle((SlotBlock*)languageSupport);
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal static unsafe void InvokeGuarded(CrtImplementationDetails.LanguageSupport* languageSupport)
	{
		// flag records that AppDomainCount was raised, so failure cleanup lowers the count only
		// when it was actually incremented.
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// The slot is preloaded with a failure message, so the catch blocks can read it back
			// when they throw the load error.
			WriteHandleString((SlotBlock*)languageSupport, "The C++ module failed to load.\n");
			// The increment sits in the finally block of an empty try inside a constrained region,
			// so the count and flag are set together without being interrupted by a thread abort.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref AppDomainCount);
				flag = true;
			}
			InitializeModule(languageSupport);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				ReleaseAfterFault(languageSupport, ex);
			}
			ThrowModuleLoadFailureWithInner(ReadHandleString((SlotBlock*)languageSupport), ex);
		}
		catch
		{
			if (flag)
			{
				ReleaseAfterFault(languageSupport, null);
			}
			ThrowModuleLoadFailureWithInner(ReadHandleString((SlotBlock*)languageSupport), null);
		}
	}

	[SecuritySafeCritical]
	internal unsafe static string ReadHandleString(SlotBlock* slot)
	{
		// The slot's first 8 bytes hold the GCHandle as a raw integer, which is turned back into a
		// handle to reach its string target.
		IntPtr intPtr = new IntPtr(*(long*)slot);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (string)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static SlotBlock* WriteHandleString(SlotBlock* slot, string t)
	{
		IntPtr intPtr = new IntPtr(*(long*)slot);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		return slot;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeGcHandle(SlotBlock* slot)
	{
		IntPtr intPtr = new IntPtr(*(long*)slot);
		GCHandle gCHandle = (GCHandle)intPtr;
		// The slot is zeroed after Free, so it no longer holds the released handle value.
		gCHandle.Free();
		*(long*)slot = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static SlotBlock* AllocGcHandle(SlotBlock* slot)
	{
		// A handle with a null target is allocated here; WriteHandleString sets the target later.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)slot = (long)intPtr.ToPointer();
		return slot;
	}

	internal unsafe static void RegisterExitCallback()
	{
		_atexit_m((delegate*<void>)&ExitCallbackThunk);
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static ValueType GetThreadState()
	{
		if (ThreadStateHandle != null)
		{
			IntPtr intPtr = new IntPtr(ThreadStateHandle);
			return (ValueType)GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void SetThreadState(object value)
	{
		ThreadStateHandle = null;
		StoreThreadState(value);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockObjectSet()
	{
		return (GetLockObject() != null) ? true : false;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void IncrementLockDepth()
	{
		// The first entry creates a fresh lock object and restarts the depth at 0 before counting,
		// so a depth of 1 means one outstanding InitLockObject.
		if (!IsLockObjectSet())
		{
			SetThreadState(new object());
			LockDepth = 0;
		}
		LockDepth++;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void DecrementLockDepth()
	{
		// Reaching 0 destroys the lock object. Each decrement must pair with an earlier increment;
		// otherwise the count passes 0 and the object is kept.
		LockDepth--;
		if (LockDepth == 0)
		{
			DestroyLockObject();
		}
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void EnterMonitor()
	{
		Monitor.Enter(GetLockObject());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitMonitor()
	{
		Monitor.Exit(GetLockObject());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterMonitor()
	{
		bool result = false;
		if (IsLockObjectSet())
		{
			EnterMonitor();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitMonitor()
	{
		bool result = false;
		if (IsLockObjectSet())
		{
			ExitMonitor();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	[SecurityCritical]
	internal static bool InitLockObject()
	{
		IncrementLockDepth();
		return IsLockObjectSet();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseLockDepth()
	{
		DecrementLockDepth();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitLockObject())
		{
			// 256 bytes hold 32 eight-byte function pointers, matching ExitListSize of 32. Begin
			// and end start equal, which marks the list as empty.
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			ExitListBegin = (delegate*<void>*)(void*)EncodePointer(intPtr.ToPointer());
			ExitListEnd = ExitListBegin;
			ExitListSize = 32uL;
			result = 1;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitLockObject())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		// Returns 1 even when no lock object was set, whereas _initatexit_m returns 0 in that
		// case.
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetHostModuleHandle()
	{
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		// The pointer value is taken as a metadata method token, resolved in this module, and its
		// native entry point is returned.
		return (delegate*<void*>)GetHostModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer().ToPointer();
	}
}
