using System.Collections;
using System.Runtime.InteropServices;

// The ADSI COM interfaces ADSIProvider uses (the type library activeds.tlb, which no package serves),
// declared by hand with the IIDs ADSIProvider binds them by. Dual interfaces: the members stand in
// the order of the native vtable, base members first.
namespace ActiveDs
{
	/// <summary>
	/// Each Guid here must equal the IID that ADSIProvider passes to ADsGetObject, since casts to
	/// these interfaces query for it.
	/// </summary>
	[ComImport]
	[Guid("FD8256D0-FD15-11CE-ABC4-02608C9E7553")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IADs
	{
		string Name { get; }
		string Class { get; }
		string GUID { get; }
		string ADsPath { get; }
		string Parent { get; }
		string Schema { get; }
		void GetInfo();
		void SetInfo();
		object Get(string name);
		void Put(string name, object value);
		object GetEx(string name);
		void PutEx(int controlCode, string name, object value);
		void GetInfoEx(object properties, int reserved);
	}

	[ComImport]
	[Guid("C8F93DD0-4AE0-11CF-9E73-00AA004A5691")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IADsClass : IADs
	{
		/// <summary>
		/// Repeated with new because a ComImport interface gets no slots for inherited members.
		/// Without them, every later member would call the wrong vtable slot.
		/// </summary>
		new string Name { get; }
		new string Class { get; }
		new string GUID { get; }
		new string ADsPath { get; }
		new string Parent { get; }
		new string Schema { get; }
		new void GetInfo();
		new void SetInfo();
		new object Get(string name);
		new void Put(string name, object value);
		new object GetEx(string name);
		new void PutEx(int controlCode, string name, object value);
		new void GetInfoEx(object properties, int reserved);
		string PrimaryInterface { get; }
		string CLSID { get; set; }
		string OID { get; set; }
		bool Abstract { get; set; }
		bool Auxiliary { get; set; }
		object MandatoryProperties { get; set; }
		object OptionalProperties { get; set; }
		object NamingProperties { get; set; }
		object DerivedFrom { get; set; }
		object AuxDerivedFrom { get; set; }
		object PossibleSuperiors { get; set; }
		object Containment { get; set; }
		bool Container { get; set; }
	}

	[ComImport]
	[Guid("001677D0-FD16-11CE-ABC4-02608C9E7553")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IADsContainer : IEnumerable
	{
		int Count { get; }
		/// <summary>
		/// DispId -4 is DISPID_NEWENUM. The custom marshaler turns the returned IEnumVARIANT into
		/// an IEnumerator.
		/// </summary>
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler))]
		new IEnumerator GetEnumerator();
		object Filter { get; set; }
		object Hints { get; set; }
		/// <summary>
		/// Returned as IDispatch, so callers cast it to the interface they need.
		/// </summary>
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetObject(string className, string relativeName);
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object Create(string className, string relativeName);
		void Delete(string className, string relativeName);
	}
}
