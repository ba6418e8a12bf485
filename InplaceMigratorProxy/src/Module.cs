/*
 * Declares native entry points and adds managed helpers around them: string marshalling between
 * managed strings and HGlobal wide strings, raw construction and walking of linked-list nodes, and
 * wrappers that drive a migration engine from a uint handle. Nodes and iterators are read and
 * written as 32-bit slots, with the next link at offset 0, the previous link at offset 4 and the
 * value from offset 8, so every node helper depends on that layout. All Msi_ methods except
 * Msi_InitMigrationEngine call InitMigrationEngine with the handle, do their step only when it
 * returns non-zero, then call ReleaseMigrationEngine. Msi_InitMigrationEngine instead releases on
 * a non-zero result, and Msi_RestorePlatforms calls InitRestorePhase before initialising.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module
{
	/// <summary>
	/// SuppressUnmanagedCodeSecurity skips the runtime's stack walk for the unmanaged-code
	/// permission on each call, and MethodImplOptions.Unmanaged with PreserveSig marks the body as
	/// native with its signature used as written, so a return value is handed back unchanged rather
	/// than turned into an exception.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void delete(void* p0, void* p1);

	/// <summary>
	/// MarshalAs U1 reads the native return value as a single byte, where zero is false and any
	/// other value is true.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool mo(std.b* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void mp(std.c* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void mq(std.b* p0, bool p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void mr(std.c* p0, bool p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.b* ms(std.b* p0, uint p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* mt(std.c* p0, uint p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void mu(std.b* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void mv(std.c* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void mw(std.b* p0, uint p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void mx(std.c* p0, uint p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void my(std.logic_error* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe sbyte* mz(std.logic_error* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe sbyte* na(std.b* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* nb(std.logic_error* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool nc(std.b* p0, uint p1, bool p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool nd(std.c* p0, uint p1, bool p2);

	/// <summary>
	/// Several names below (ne, nf, ng, nh, ni, ny, nz, oa, oe, pm) are overloaded and differ only
	/// in parameter types or count, so the argument types at each call site select which native
	/// routine runs.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.b* ne(std.b* p0, std.b* p1, uint p2, uint p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.b* ne(std.b* p0, sbyte* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* nf(std.c* p0, std.c* p1, uint p2, uint p3);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.b* ng(std.b* p0, std.b* p1);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.b* ng(std.b* p0, sbyte* p1);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* nh(std.c* p0, std.c* p1);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.logic_error* ni(std.logic_error* p0, std.logic_error* p1);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.logic_error* ni(std.logic_error* p0, std.b* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* nj(std.length_error* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void nk(std.length_error* p0);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.length_error* nl(std.length_error* p0, std.length_error* p1);

	/// <summary>
	/// The __Cxx routines hook into the native C++ exception machinery: registering and
	/// unregistering an in-flight exception object, querying its size, detecting a rethrow and
	/// filtering a catch.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern int __CxxQueryExceptionSize();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int __CxxDetectRethrow(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	/// <summary>
	/// Returns the native runtime's DLL initialisation result as an int.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern int __crt_dll_initialize();

	/// <summary>
	/// GlobalHandle maps a pointer from GlobalLock back to its handle, so a caller holding only the
	/// locked pointer can still call GlobalUnlock and GlobalFree on it.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* GlobalFree(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* GlobalHandle(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int GlobalUnlock(void* p0);

	/// <summary>
	/// A null module name returns the handle of the calling process's executable; the returned
	/// handle is not reference counted, so it is never freed.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe HINSTANCE__* GetModuleHandleW(ushort* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void nm(ILogHandler* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* nn(ILogHandler* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void no(vmsirecord* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool np(std.c* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool nq(std.c* p0, ushort* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.bo._Node** nr(std.bo._Node* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int ns(std.c* p0, uint p1, uint p2, ushort* p3, uint p4);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe ushort* nt(std.c* p0);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* nh(std.c* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.bo._Node* nu(std.bn* p0, std.bo._Node* p1, std.bo._Node* p2, ILogHandler** p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* tstr(std.c* p0, std.b* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool nv(std.c* p0, ushort* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void nw(ILogHandler* p0, int p1, vexception* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void nx(vexception.CallStackInfo* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* nf(std.c* p0, ushort* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* nf(std.c* p0, ushort* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* ny(std.c* p0, std.c* p1, uint p2, uint p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* ny(std.c* p0, ushort* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void delete(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* nz(std.c* p0, ushort* p1);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* nh(std.c* p0, ushort* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* ny(std.c* p0, std.c* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* ny(std.c* p0, ushort* p1);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe vexception.CallStackInfo* oa(vexception.CallStackInfo* p0, vexception.CallStackInfo* p1);

	/// <summary>
	/// Frees memory from the local heap, such as a buffer that FormatMessageW allocates itself when
	/// asked to.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* LocalFree(void* p0);

	/// <summary>
	/// The seventh argument is the insert-argument array; the fifth is either a caller buffer or,
	/// when the function allocates the buffer, the address where the new buffer pointer is written.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, ushort* p4, uint p5, sbyte** p6);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe vexception.CallStackInfo* oa(vexception.CallStackInfo* p0, std.c* p1, std.b* p2, int p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* nz(std.c* p0, std.c* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* ob(std.c* p0, ushort* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void oc(std.bv* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void od(std.bn* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* oe(std.c* p0, std.c* p1, ushort* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* oe(std.c* p0, std.c* p1, std.c* p2);

	/// <summary>
	/// Must be read straight after the failing Win32 call, because later calls can overwrite the
	/// thread's last-error value.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern uint GetLastError();

	/// <summary>
	/// The first argument is the allocation flags and the second the size in bytes.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* GlobalAlloc(uint p0, uint p1);

	/// <summary>
	/// Each successful GlobalLock has to be balanced by GlobalUnlock before the block is freed.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* GlobalLock(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void of(vmsirecord* p0, uint p1, std.c* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void og(vmsirecord* p0, uint p1, int p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void oh(vmsi* p0, std.c* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void oi(vmsi* p0, std.c* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int oj(vmsi* p0, std.c* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void ok(vmsi* p0, std.c* p1, std.c* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* ol(vmsi* p0, std.c* p1, std.c* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void om(vmsi* p0, std.c* p1, std.c* p2, int p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool oo(vmsi* p0, std.c* p1, int p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void op(std.bn* p0, std.bn.iterator p1, ILogHandler** p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void oq(std.bv* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.bw._Node* os(std.bv* p0, std.bw._Node* p1, std.bw._Node* p2, vexception.CallStackInfo* p3);

	/// <summary>
	/// Copies the given number of bytes and, unlike memcpy, gives the right result when source and
	/// destination overlap.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* memmove(void* p0, void* p1, uint p2);

	/// <summary>
	/// The fourth argument receives the byte count actually read; a null OVERLAPPED pointer makes
	/// the read synchronous, so it blocks on an empty pipe.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int ReadFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

	/// <summary>
	/// Looks at a pipe without removing data; the fifth argument receives the total bytes waiting,
	/// which lets a caller avoid a blocking ReadFile when it is zero.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int PeekNamedPipe(void* p0, void* p1, uint p2, uint* p3, uint* p4, uint* p5);

	/// <summary>
	/// Blocks the calling thread until the user dismisses the box, and returns the button pressed.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int MessageBoxW(HWND__* p0, ushort* p1, ushort* p2, uint p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void ot(std.bv* p0, std.bv.iterator p1, vexception.CallStackInfo* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void ou(std.bv* p0);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe vmsi* ov(vmsi* p0, uint p1, bool p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void ow(vmsi* p0, int p1, vexception* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* ox(vmsi* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void oy(vmsi* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void oz(LogManager* p0, ILogHandler* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void pa(std.bn* p0, ILogHandler** p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.bn.iterator* pb(std.bn* p0, std.bn.iterator* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.bn.iterator* pc(std.bn* p0, std.bn.iterator* p1, std.bn.iterator p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void pd(std.bp* p0, std.bo._Node* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void pe(std.bo._Node* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe ILogHandler** pf(std.bo._Node* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void pg(vmsi* p0, int p1, std.c* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void pj(std.bv* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe vexception* pk(vexception* p0, vexception.CallStackInfo* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void pl(vexception* p0);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe vexception* pm(vexception* p0, _com_error* p1, std.c* p2, std.b* p3, int p4);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.c* pn(vexception* p0, std.c* p1);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe vexception* pm(vexception* p0, std.c* p1, vexception.CallStackInfo* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void po(ThreadCancelation.CancelationPoint* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe ThreadCancelation.CancelationPoint* pp(ThreadCancelation.CancelationPoint* p0, int p1);

	/// <summary>
	/// Native allocation of the given byte count; the result is paired with delete, not with
	/// GlobalFree or LocalFree.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* @new(uint p0);

	/// <summary>
	/// Raises a native C++ exception from an object and its throw descriptor; control does not
	/// return to the caller.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	/// <summary>
	/// Opens the key if it already exists or creates it otherwise; the last argument reports which
	/// of the two happened.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegCreateKeyExW(HKEY__* p0, ushort* p1, uint p2, ushort* p3, uint p4, uint p5, _SECURITY_ATTRIBUTES* p6, HKEY__** p7, uint* p8);

	/// <summary>
	/// Creates one anonymous pipe and returns its read and write handles, each to be closed with
	/// CloseHandle; a size of zero requests the default buffer size.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int CreatePipe(void** p0, void** p1, _SECURITY_ATTRIBUTES* p2, uint p3);

	/// <summary>
	/// Enumerates by index starting at 0 until it returns ERROR_NO_MORE_ITEMS; the name and data
	/// sizes are in-out, so they must be reset before each call.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegEnumValueW(HKEY__* p0, uint p1, ushort* p2, uint* p3, uint* p4, uint* p5, byte* p6, uint* p7);

	/// <summary>
	/// Reports value counts and maximum name and data lengths, which a caller can use to size
	/// buffers before enumerating values.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegQueryInfoKeyW(HKEY__* p0, ushort* p1, uint* p2, uint* p3, uint* p4, uint* p5, uint* p6, uint* p7, uint* p8, uint* p9, uint* p10, _FILETIME* p11);

	/// <summary>
	/// The Reg functions here return a Win32 error code directly, with 0 for success, rather than
	/// setting the last-error value.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegCloseKey(HKEY__* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int CloseHandle(void* p0);

	/// <summary>
	/// Counts 16-bit units before the first null, not bytes; an unterminated buffer runs past its
	/// end.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe uint wcslen(ushort* p0);

	/// <summary>
	/// The last argument is the data size in bytes, which for a string value includes the
	/// terminating null, i.e. (characters + 1) * 2.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegSetValueExW(HKEY__* p0, ushort* p1, uint p2, uint p3, byte* p4, uint p5);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegDeleteValueW(HKEY__* p0, ushort* p1);

	/// <summary>
	/// The last argument is in-out: it gives the buffer size and receives the needed or written
	/// size, and a null data pointer queries the size alone.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegQueryValueExW(HKEY__* p0, ushort* p1, uint* p2, uint* p3, byte* p4, uint* p5);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int DllMain(HINSTANCE__* p0, uint p1, void* p2);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe _com_error* pq(_com_error* p0, _com_error* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* pr(_com_error* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void ps(_com_error* p0);

	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe std.out_of_range* pt(std.out_of_range* p0, std.out_of_range* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* pu(std.out_of_range* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void pv(std.out_of_range* p0);

	/// <summary>
	/// Releases the engine and reports 0 regardless of what ReleaseMigrationEngine did, so the
	/// return value says nothing about whether release worked.
	/// </summary>
	public static int TerminateDll()
	{
		ReleaseMigrationEngine();
		return 0;
	}

	/// <summary>
	/// Allocates a null-terminated copy in unmanaged memory with StringToHGlobalAuto, which
	/// produces UTF-16 on Windows; a null string gives a null pointer. The caller owns the memory
	/// and must release it with FreeNativeString, which uses the matching FreeHGlobal, not delete
	/// or LocalFree.
	/// </summary>
	public static unsafe ushort* StringToNative(string original)
	{
		IntPtr intPtr = Marshal.StringToHGlobalAuto(original);
		return (ushort*)intPtr.ToPointer();
	}

	/// <summary>
	/// Reads characters up to the first null; a null pointer yields a null string. The native
	/// buffer is not freed here, so ownership stays with the caller.
	/// </summary>
	public static unsafe string NativeToString(ushort* original)
	{
		IntPtr intPtr;
		intPtr = default(IntPtr);
		intPtr = new IntPtr(original);
		return Marshal.PtrToStringAuto(intPtr);
	}

	/// <summary>
	/// A null pointer is ignored, so the result of StringToNative(null) can be passed in; any other
	/// pointer must come from StringToNative and must be passed only once.
	/// </summary>
	public static unsafe void FreeNativeString(ushort* original)
	{
		if (original != null)
		{
			IntPtr intPtr;
			intPtr = default(IntPtr);
			intPtr = new IntPtr(original);
			Marshal.FreeHGlobal(intPtr);
		}
	}

	/// <summary>
	/// Sets the field ll to 1; Msi_RestorePlatforms calls this before InitMigrationEngine so the
	/// value is already in place while the engine initialises.
	/// </summary>
	public static void InitRestorePhase()
	{
		ll = 1;
	}

	/// <summary>
	/// Forwards with a second argument of 0; the Msi_ wrappers that call this treat a non-zero
	/// result as the go-ahead for their step.
	/// </summary>
	public static int InitMigrationEngine(uint hInstall)
	{
		return InitMigrationEngine1(hInstall, 0);
	}

	/// <summary>
	/// Stores the node pointer in the iterator's first 4 bytes and returns the same iterator so the
	/// call can be chained.
	/// </summary>
	[SpecialName]
	public static unsafe std.bn.iterator* InitLogHandlerIterator(std.bn.iterator* _this, std.bo._Node* _Pnode)
	{
		*(int*)_this = (int)_Pnode;
		return _this;
	}

	/// <summary>
	/// Compares the stored node pointers only: two iterators at the same node give false and any
	/// difference gives true. num is 0 or 1, so the byte cast leaves it unchanged.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool LogHandlerIteratorNotEqual(std.bn.const_iterator* _this, std.bn.const_iterator* _Right)
	{
		int num;
		if (*(int*)_this == *(int*)_Right)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		return (byte)num != 0;
	}

	/// <summary>
	/// Reads the current node pointer from the iterator and returns what pf gives for that node,
	/// typed as a pointer to an ILogHandler pointer; the iterator must hold a valid node.
	/// </summary>
	public static unsafe ILogHandler** DerefLogHandlerIterator(std.bn.iterator* _this)
	{
		return pf(*(std.bo._Node**)_this);
	}

	public static unsafe std.bo._Node* GetLogHandlerNode(std.bn.const_iterator* _this)
	{
		return *(std.bo._Node**)_this;
	}

	/// <summary>
	/// Advances in place: nr is given the current node and returns the address of a node-pointer
	/// slot, and the node read from that slot becomes the iterator's new position. The iterator
	/// must hold a valid node before the call.
	/// </summary>
	public static unsafe std.bn.iterator* IncrementLogHandlerIterator(std.bn.iterator* _this)
	{
		std.bo._Node** ptr = nr(*(std.bo._Node**)_this);
		*(int*)_this = (int)(*ptr);
		return _this;
	}

	/// <summary>
	/// Writes the next link at offset 0, the previous link at 4 and, at 8, the ILogHandler pointer
	/// read from *_Myvalarg; only the pointer is copied, so the node and the caller refer to the
	/// same handler object. For a handler at address H, the node's slot at offset 8 holds H.
	/// </summary>
	[SpecialName]
	public static unsafe std.bo._Node* InitLogHandlerNode(std.bo._Node* _this, std.bo._Node* _Nextarg, std.bo._Node* _Prevarg, ILogHandler** _Myvalarg)
	{
		*(int*)_this = (int)_Nextarg;
		*(int*)((byte*)_this + 4) = (int)_Prevarg;
		*(int*)((byte*)_this + 8) = *(int*)_Myvalarg;
		return _this;
	}

	/// <summary>
	/// Returns the raw node pointer held in the iterator's first 4 bytes, without checking it.
	/// </summary>
	public static unsafe std.bw._Node* GetCallStackNode(std.bv.const_iterator* _this)
	{
		return *(std.bw._Node**)_this;
	}

	/// <summary>
	/// Sets the links at offsets 0 and 4 as in InitLogHandlerNode, but the value is a CallStackInfo
	/// held inline from offset 8, so oa is called on that slot with the source instead of a 4-byte
	/// copy.
	/// </summary>
	[SpecialName]
	public static unsafe std.bw._Node* InitCallStackNode(std.bw._Node* _this, std.bw._Node* _Nextarg, std.bw._Node* _Prevarg, vexception.CallStackInfo* _Myvalarg)
	{
		*(int*)_this = (int)_Nextarg;
		*(int*)((byte*)_this + 4) = (int)_Prevarg;
		oa((vexception.CallStackInfo*)((byte*)_this + 8), _Myvalarg);
		return _this;
	}

	[SpecialName]
	public static unsafe std.bv.iterator* InitCallStackIterator(std.bv.iterator* _this, std.bw._Node* _Pnode)
	{
		*(int*)_this = (int)_Pnode;
		return _this;
	}

	/// <summary>
	/// Always destroys the inline value first, then frees the node memory only when bit 0 of
	/// __flags is set: 1 or 3 destroy and free, 0 or 2 destroy only. _this is returned even when
	/// freed, so it must not be dereferenced afterwards.
	/// </summary>
	public static unsafe void* DeleteCallStackNode(std.bw._Node* _this, uint __flags)
	{
		DestroyCallStackNode(_this);
		if ((__flags & 1u) != 0u)
		{
			delete(_this);
		}
		return _this;
	}

	/// <summary>
	/// Passes only the inline CallStackInfo at offset 8 to nx; the links at offsets 0 and 4 are
	/// left as they are and the node memory is not freed.
	/// </summary>
	public static unsafe void DestroyCallStackNode(std.bw._Node* _this)
	{
		nx((vexception.CallStackInfo*)((byte*)_this + 8));
	}

	/// <summary>
	/// Initialises with a second argument of 1; a non-zero result releases the engine at once and
	/// returns 0, while a zero result leaves the engine as it is and returns 1.
	/// </summary>
	public static uint Msi_InitMigrationEngine(uint hInstall)
	{
		if (InitMigrationEngine1(hInstall, 1) != 0)
		{
			ReleaseMigrationEngine();
			return 0u;
		}
		return 1u;
	}

	/// <summary>
	/// Always returns 0: HasMailPlatform's result is discarded, and release happens only on the
	/// branch where initialisation returned non-zero.
	/// </summary>
	public static uint Msi_HasMailPlatform(uint hInstall)
	{
		if (InitMigrationEngine(hInstall) != 0)
		{
			HasMailPlatform();
			ReleaseMigrationEngine();
		}
		return 0u;
	}

	/// <summary>
	/// Same pattern as Msi_HasMailPlatform: HasIISPlatform's result is dropped and the method
	/// returns 0 on every path.
	/// </summary>
	public static uint Msi_HasIISPlatform(uint hInstall)
	{
		if (InitMigrationEngine(hInstall) != 0)
		{
			HasIISPlatform();
			ReleaseMigrationEngine();
		}
		return 0u;
	}

	/// <summary>
	/// Maps the migration result onto the return value: 0 gives 1 and any non-zero value gives 0,
	/// so a return of 5 reports 0. The engine is released before the mapping, so release happens
	/// whatever the migration returned; if initialisation returns 0, no migration runs and 0 is
	/// returned.
	/// </summary>
	public static unsafe uint Msi_DoMigrateIISPlatform(uint hInstall)
	{
		if (InitMigrationEngine(hInstall) != 0)
		{
			int num = DoMigrateIISPlatform(0);
			ReleaseMigrationEngine();
			int num2;
			if (num == 0)
			{
				num2 = 1;
			}
			else
			{
				num2 = 0;
			}
			return (uint)num2;
		}
		return 0u;
	}

	/// <summary>
	/// Same mapping as Msi_DoMigrateIISPlatform: DoMigrateMailPlatform returning 0 yields 1 and
	/// anything else yields 0, with release done first; an initialisation result of 0 skips
	/// migration and returns 0.
	/// </summary>
	public static unsafe uint Msi_DoMigrateMailPlatform(uint hInstall)
	{
		if (InitMigrationEngine(hInstall) != 0)
		{
			int num = DoMigrateMailPlatform(0);
			ReleaseMigrationEngine();
			int num2;
			if (num == 0)
			{
				num2 = 1;
			}
			else
			{
				num2 = 0;
			}
			return (uint)num2;
		}
		return 0u;
	}

	public static unsafe uint Msi_RestorePlatforms(uint hInstall)
	{
		// Has to run before InitMigrationEngine; it runs even when initialisation then fails, so
		// ll is 1 either way.
		InitRestorePhase();
		if (InitMigrationEngine(hInstall) != 0)
		{
			// RestorePlatforms' result is discarded, and the method returns 0 on every path.
			RestorePlatforms(0);
			ReleaseMigrationEngine();
		}
		return 0u;
	}

	/// <summary>
	/// Release is reached only through a successful InitMigrationEngine, so an initialisation
	/// result of 0 leaves nothing to release and the call does nothing else.
	/// </summary>
	public static uint Msi_ReleaseMigrationEngine(uint hInstall)
	{
		if (InitMigrationEngine(hInstall) != 0)
		{
			ReleaseMigrationEngine();
		}
		return 0u;
	}

	/// <summary>
	/// ConfigurePlatforms runs between initialisation and release, and its result is discarded, so
	/// the caller always receives 0.
	/// </summary>
	public static uint Msi_ConfigurePlatforms(uint hInstall)
	{
		if (InitMigrationEngine(hInstall) != 0)
		{
			ConfigurePlatforms();
			ReleaseMigrationEngine();
		}
		return 0u;
	}
}
