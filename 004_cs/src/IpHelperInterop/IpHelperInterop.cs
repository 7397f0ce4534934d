/*
 * Maps Windows IP Helper structures onto raw native memory by byte offset and wraps the IP Helper
 * calls that fill them. Each struct class derives from NativeStruct and computes its field offsets
 * in static initializers, each from the previous offset plus that field's size, with pointer-sized
 * fields using StructBase.PTR_SIZE. Each class reports its total through Size and reads or writes
 * at those offsets. NativeIpHelper constructs a struct whose constructor runs the native query
 * into the struct's memory, wraps interior pointers in non-owning structs, follows the chained
 * entries and joins the results into strings. AdapterInfoConverter maps both adapter list formats
 * onto one AdapterInfo record.
 */
using System; 
using System.Security; 
using System.Text; 
using System.Runtime; 
using System.Runtime.InteropServices; 
using System.Net; 
using System.Net.Sockets;
 using nsoftware.Sys.Internal.Public;

namespace IpHelperInterop {
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class UnicastAddressEntry : NativeStruct {
#region Fields

/// <summary>
/// Static initializers run in textual order, so each offset below builds on the one above it;
/// moving a line above the one it depends on would make it read 0 instead. With PTR_SIZE 8, this
/// gives Next 8, Address 16, PrefixOrigin 32, DadState 40, ValidLifetime 44, PrefixLength 56 and
/// StructSize 60.
/// </summary>
internal static int Length = 0;
internal static int Flags = Length + 4;
internal static int NextOffset = Flags + 4;
internal static int AddressOffset = NextOffset + StructBase.PTR_SIZE;
/// <summary>
/// Two pointer widths are skipped past AddressOffset before the prefix origin field.
/// </summary>
internal static int PrefixOriginOffset = AddressOffset + StructBase.PTR_SIZE + StructBase.PTR_SIZE;
internal static int SuffixOriginOffset = PrefixOriginOffset + 4;
internal static int DadStateOffset = SuffixOriginOffset + 4;
internal static int ValidLifetimeOffset = DadStateOffset + 4;
internal static int PreferredLifetimeOffset = ValidLifetimeOffset + 4;
internal static int OnLinkPrefixLengthOffset = PreferredLifetimeOffset + 4;
internal static int PrefixLengthOffset = OnLinkPrefixLengthOffset + 4;
internal static int StructSize = PrefixLengthOffset + 4;

#endregion
#region Properties

protected override int Size
{
 get { return StructSize; }
}

#endregion
#region Constructors

/// <summary>
/// ownsMemory tells the base whether this wrapper is responsible for the memory at pointer; entries
/// reached through NextAddress come from the value that c returns.
/// </summary>
internal UnicastAddressEntry(bool ownsMemory, IntPtr pointer) : base(ownsMemory, pointer) {

}

#endregion
#region Getters/Setters

[System.Runtime.CompilerServices.SpecialName]
internal UnicastAddressEntry NextAddress() { 
 // Returns whatever c makes of the next-entry pointer read at NextOffset; the converter loop stops
 // when this yields null.
 return c(ReadIntPtr(NextOffset)); 
}

[System.Runtime.CompilerServices.SpecialName]
internal System.Net.IPAddress Address() { 
 return a(AddressOffset); 
}

[System.Runtime.CompilerServices.SpecialName]
internal DadState DadState() { 
 // The 32-bit value is cast straight to the DadState enum, so values with no named member pass
 // through unchanged and DadStateName turns them into an empty string.
 return (DadState)ReadInt32(DadStateOffset); 
} // IpDadState DadState

[System.Runtime.CompilerServices.SpecialName]
internal ulong ValidLifetime() { 
 // Reads 4 bytes as a long and widens it to ulong, so the result lies in 0 to 4294967295 seconds.
 return (ulong)ReadLong(ValidLifetimeOffset, 4); 
}

[System.Runtime.CompilerServices.SpecialName]
internal ulong PreferredLifetime() { 
 return (ulong)ReadLong(OnLinkPrefixLengthOffset, 4); 
} // uint PreferredLifetime

[System.Runtime.CompilerServices.SpecialName]
internal uint PrefixLength() { 
 // Only one byte is read, so the result is 0 to 255 even though it is returned as uint.
 return ReadByte(PrefixLengthOffset); 
} // byte PrefixLength

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class AdapterHeader : NativeStruct {
#region Fields

/// <summary>
/// Layout only: no constructor or getters, just the offsets and total size. With PTR_SIZE 8,
/// AdapterName sits at 16 and TotalSize is 32.
/// </summary>
internal static int Length = 0;
internal static int IfIndex = Length + 4;
internal static int NextOffset = IfIndex + 4;
internal static int AdapterNameOffset = NextOffset + StructBase.PTR_SIZE;
internal static int TotalSize = AdapterNameOffset + StructBase.PTR_SIZE + StructBase.PTR_SIZE;

#endregion
#region Properties

protected override int Size
{
 get { return TotalSize; }
}

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class AddressListHeader : NativeStruct {
#region Fields

/// <summary>
/// Same header shape as AdapterHeader: two 4-byte fields, a next pointer, then two pointer widths
/// for the address, giving TotalSize 32 with PTR_SIZE 8.
/// </summary>
internal static int Length = 0;
internal static int Flags = Length + 4;
internal static int NextOffset = Flags + 4;
internal static int AddressOffset = NextOffset + StructBase.PTR_SIZE;
internal static int TotalSize = AddressOffset + StructBase.PTR_SIZE + StructBase.PTR_SIZE;

#endregion
#region Properties

protected override int Size
{
 get { return TotalSize; }
}

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class GatewayEntry : NativeStruct {
#region Fields

/// <summary>
/// Same layout as AddressListHeader; NextGateway and GatewayAddress read at NextOffset and
/// AddressOffset.
/// </summary>
internal static int Length = 0;
internal static int Flags = Length + 4;
internal static int NextOffset = Flags + 4;
internal static int AddressOffset = NextOffset + StructBase.PTR_SIZE;
internal static int TotalSize = AddressOffset + StructBase.PTR_SIZE + StructBase.PTR_SIZE;

#endregion
#region Properties

protected override int Size
{
 get { return TotalSize; }
}

#endregion
#region Constructors

internal GatewayEntry(bool ownsMemory, IntPtr pointer) : base(ownsMemory, pointer) {

}

#endregion
#region Getters/Setters

[System.Runtime.CompilerServices.SpecialName]
internal GatewayEntry NextGateway() { 
 // The converter loops over DNS servers and gateways until the value U returns for this pointer is
 // null.
 return U(ReadIntPtr(NextOffset)); 
}

[System.Runtime.CompilerServices.SpecialName]
internal System.Net.IPAddress GatewayAddress() { 
 return a(AddressOffset); 
}

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class TableHeader : NativeStruct {
#region Fields

/// <summary>
/// Here the two pointer widths after NextOffset are reserved, and a 4-byte field follows at
/// DataOffset; with PTR_SIZE 8, TotalSize is 36.
/// </summary>
internal static int Length = 0;
internal static int Flags = Length + 4;
internal static int NextOffset = Flags + 4;
internal static int ReservedOffset = NextOffset + StructBase.PTR_SIZE;
internal static int DataOffset = ReservedOffset + StructBase.PTR_SIZE + StructBase.PTR_SIZE;
internal static int TotalSize = DataOffset + 4;

#endregion
#region Properties

protected override int Size
{
 get { return TotalSize; }
}

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class HostNameBuffer : NativeStruct {
#region Fields

/// <summary>
/// A pointer followed by a fixed 256-byte name buffer; TotalSize is PTR_SIZE + 256.
/// </summary>
internal static int NextOffset = 0;
internal static int HostName = NextOffset + StructBase.PTR_SIZE;
internal static int TotalSize = HostName + 256;

#endregion
#region Properties

protected override int Size
{
 get { return TotalSize; }
}

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class FixedNetworkInfo : NativeStruct {
#region Fields

/// <summary>
/// The host and domain name buffers are each 128 + 4 bytes, so with any pointer size DomainName
/// starts at 132 and the DNS server pointer at 264.
/// </summary>
internal static int HostNameOffset = 0;
internal static int DomainNameOffset = HostNameOffset + 128 + 4;
internal static int DnsServerOffset = DomainNameOffset + 128 + 4;
internal static int DnsServerChainOffset = DnsServerOffset + StructBase.PTR_SIZE;
internal static int NodeTypeOffset = DnsServerChainOffset + IpAddrString.B;
/// <summary>
/// ScopeId spans 256 + 4 bytes, so RoutingEnabled sits 260 bytes after it and the three flags
/// follow at 4-byte steps.
/// </summary>
internal static int ScopeIdOffset = NodeTypeOffset + 4;
internal static int RoutingEnabledOffset = ScopeIdOffset + 256 + 4;
internal static int ProxyEnabledOffset = RoutingEnabledOffset + 4;
internal static int DnsEnabledOffset = ProxyEnabledOffset + 4;
internal static int StructSize = DnsEnabledOffset + 4;

#endregion
#region Properties

protected override int Size
{
 get {
  return StructSize;
 }
}

#endregion
#region Constructors

/// <summary>
/// Two-pass size negotiation: the first call uses StructSize, and a buffer-overflow result (111)
/// reports the needed size in size. The buffer is then reallocated and the call repeated once. Any
/// other nonzero result, or a failure on the retry, throws CSystemException carrying the Win32
/// code.
/// </summary>
internal FixedNetworkInfo() {
	int size = StructSize;
	int result = NativeIpHelper.GetNetworkParams(((StructBase)this).p, ref size);
	if (result == NativeIpHelper.ErrorBufferOverflow) {
		ReAlloc(size);
		result = NativeIpHelper.GetNetworkParams(((StructBase)this).p, ref size);
	}
	if (result != 0) {
		throw new CSystemException(result);
	}
}

#endregion
#region Getters/Setters

[System.Runtime.CompilerServices.SpecialName]
internal string HostName() { 
 // The maximum length is the distance to the next field, 132 bytes, so a name that fills its
 // buffer cannot run into DomainName.
 return ReadCString(HostNameOffset, DomainNameOffset - HostNameOffset); 
 } // char HostName[MAX_HOSTNAME_LEN + 4]

[System.Runtime.CompilerServices.SpecialName]
internal string DomainName() { 
 return ReadCString(DomainNameOffset, DnsServerOffset - DomainNameOffset); 
 } // char DomainName[MAX_DOMAIN_NAME_LEN + 4]

[System.Runtime.CompilerServices.SpecialName]
internal IpAddrString PrimaryDnsServer() { 
 // PrimaryDnsServer can be null, which callers check before falling back to DnsServerChain.
 return L(ReadIntPtr(DnsServerOffset)); 
 } // IP_ADDR_STRING * CurrentDnsServer

[System.Runtime.CompilerServices.SpecialName]
internal IpAddrString DnsServerChain() { 
 // Unlike PrimaryDnsServer, this passes the embedded list's offset to D, not a pointer read from
 // memory.
 return D(DnsServerChainOffset); 
 } // IP_ADDR_STRING DnsServerList

[System.Runtime.CompilerServices.SpecialName]
internal int NodeType() { 
 return ReadInt32(NodeTypeOffset); 
 } // UINT NodeType

[System.Runtime.CompilerServices.SpecialName]
internal string ScopeId() { 
 return ReadCString(ScopeIdOffset, RoutingEnabledOffset - ScopeIdOffset); 
 } // char ScopeId[MAX_SCOPE_ID_LEN + 4]

[System.Runtime.CompilerServices.SpecialName]
internal bool RoutingEnabled() { 
 // Any nonzero 32-bit value counts as true, as with the other two flags.
 return ReadInt32(RoutingEnabledOffset) != 0;
 } // UINT EnableRouting

[System.Runtime.CompilerServices.SpecialName]
internal bool ProxyEnabled() { 
 return ReadInt32(ProxyEnabledOffset) != 0;
 } // UINT EnableProxy

[System.Runtime.CompilerServices.SpecialName]
internal bool DnsEnabled() { 
 return ReadInt32(DnsEnabledOffset) != 0;
 } // UINT EnableDns

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class IpAddressString : NativeStruct {
#region Fields

/// <summary>
/// One 4-byte field followed by a 256-byte name buffer, 260 bytes in all; AdapterInfoTable steps
/// through its array by this size.
/// </summary>
internal static int Reserved = 0;
internal static int AddressBuffer = Reserved + 4;
internal static int TotalSize = AddressBuffer + 256;

#endregion
#region Properties

protected override int Size
{
 get { return TotalSize; }
}

#endregion
#region Constructors

/// <summary>
/// Built with ownsMemory false by AdapterInfoTable, so these entries point into the table's buffer
/// and are valid only while that table's memory is.
/// </summary>
internal IpAddressString(bool ownsMemory, IntPtr pointer) : base(ownsMemory, pointer) {

}

#endregion
#region Getters/Setters

[System.Runtime.CompilerServices.SpecialName]
internal string Address() { 
 // The name length is limited to the 256-byte buffer.
 return ReadCString(AddressBuffer, TotalSize - AddressBuffer, false); 
}

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class AdapterInfoTable : NativeStruct {
#region Fields

/// <summary>
/// A 4-byte count followed by the entry array; StructSize leaves room for one entry for the first
/// call.
/// </summary>
internal static int CountOffset = 0;
internal static int EntriesOffset = CountOffset + 4;
internal static int StructSize = EntriesOffset + IpAddressString.TotalSize;

/// <summary>
/// Starts empty so Count and Entries return a zero-length array rather than null.
/// </summary>
private IpAddressString[] entries = new IpAddressString[0];

#endregion
#region Properties

protected override int Size
{
 get {
  return StructSize;
 }
}

#endregion
#region Constructors

/// <summary>
/// Same two-pass sizing as FixedNetworkInfo, but here the retry is triggered by
/// ERROR_INSUFFICIENT_BUFFER (122). After success the count at offset 0 sizes the array, and each
/// entry is a non-owning view at p + 4 + i * 260; for example, entry 2 sits at p + 524.
/// </summary>
internal AdapterInfoTable() {
	int size = StructSize;
	int result = NativeIpHelper.GetInterfaceInfo(((StructBase)this).p, ref size);
	if (result == NativeIpHelper.ErrorInsufficientBuffer) {
		ReAlloc(size);
		result = NativeIpHelper.GetInterfaceInfo(((StructBase)this).p, ref size);
	}
	if (result != 0) {
		throw new CSystemException(result);
	}
	entries = new IpAddressString[ReadInt32(CountOffset)];
	long start = ((IntPtr)((StructBase)this).p).ToInt64() + EntriesOffset;
	for (int i = 0; i < entries.Length; ++i) {
		IntPtr entry = new IntPtr(start + i * IpAddressString.TotalSize);
		entries[i] = new IpAddressString(false, entry);
	}
}

#endregion
#region Getters/Setters

[System.Runtime.CompilerServices.SpecialName]
internal int Count() { 
 return entries.Length; 
} // ULONG NumAdapters

[System.Runtime.CompilerServices.SpecialName]
internal IpAddressString[] Entries() { 
 return entries; 
} // IP_ADAPTER_INDEX_MAP Adapter

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class SockAddrIn : NativeStruct {
#region Fields

/// <summary>
/// 16 bytes in all: a 2-byte family, a 2-byte port, the 4-byte address at offset 4 and 8 zero
/// bytes.
/// </summary>
internal static int Family = 0;
internal static int Port = Family + 2;
internal static int AddressOffset = Port + 2;
internal static int ZeroOffset = AddressOffset + 4;
internal static int StructSize = ZeroOffset + 8;

#endregion
#region Constructors

internal SockAddrIn(IntPtr pointer) : base(false, pointer) {

}

#endregion
#region Properties

protected override int Size
{
 get { return StructSize; }
}

#endregion
#region Getters/Setters

[System.Runtime.CompilerServices.SpecialName]
internal void SetAddress(System.Net.IPAddress address) {
	byte[] bytes = address.GetAddressBytes();
	// Copies at most 4 address bytes, so an IPv6 address passed here would be cut to its first 4
	// bytes.
	WriteBString(AddressOffset, bytes, Math.Min(bytes.Length, 4));
}

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class SockAddrIn6 : NativeStruct {
#region Fields

/// <summary>
/// 28 bytes in all: family, port, 4-byte flow info, the 16-byte address at offset 8 and the scope
/// id at 24.
/// </summary>
internal static int Family = 0;
internal static int Port = Family + 2;
internal static int FlowInfo = Port + 2;
internal static int AddressOffset = FlowInfo + 4;
internal static int ScopeIdOffset = AddressOffset + 16;
internal static int StructSize = ScopeIdOffset + 4;

#endregion
#region Constructors

internal SockAddrIn6(IntPtr pointer) : base(false, pointer) {

}

#endregion
#region Properties

protected override int Size
{
 get { return StructSize; }
}

#endregion
#region Getters/Setters

[System.Runtime.CompilerServices.SpecialName]
internal void SetAddress(System.Net.IPAddress address) {
	byte[] bytes = address.GetAddressBytes();
	WriteBString(AddressOffset, bytes, Math.Min(bytes.Length, 16));
	// ScopeId is a long in IPAddress and is cast to int for the 4-byte field.
	WriteInt32(ScopeIdOffset, (int)address.ScopeId);
} // UInt32 sin6_scope_id

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class SocketAddress : NativeStruct {
#region Fields

/// <summary>
/// All three offsets are 0 because the IPv4 and IPv6 forms overlay the same memory; the size is the
/// larger IPv6 form, 28 bytes.
/// </summary>
internal static int FamilyOffset = 0;
internal static int Ipv4Offset = 0;
internal static int Ipv6Offset = 0;
internal static int StructSize = SockAddrIn6.StructSize;

#endregion
#region Constructors

internal SocketAddress(IntPtr pointer) : base(false, pointer) {

}

#endregion
#region Properties

protected override int Size
{
 get { return StructSize; }
}

#endregion
#region Getters/Setters

[System.Runtime.CompilerServices.SpecialName]
internal SockAddrIn Ipv4Address() { 
 return new SockAddrIn(ReadStruct(Ipv4Offset, SockAddrIn.StructSize)); 
 }

[System.Runtime.CompilerServices.SpecialName]
internal SockAddrIn6 Ipv6Address() { 
 return new SockAddrIn6(ReadStruct(Ipv6Offset, SockAddrIn6.StructSize)); 
 }

[System.Runtime.CompilerServices.SpecialName]
internal void SetAddress(System.Net.IPAddress address) {
	// The family is written as a 16-bit value before the family-specific form is filled in; any
	// family other than IPv4 or IPv6 gets only this field.
	WriteInt16(FamilyOffset, (short)address.AddressFamily);
	switch (address.AddressFamily) {
		case System.Net.Sockets.AddressFamily.InterNetwork:
		{
			this.Ipv4Address().SetAddress(address);
			break;
		}
		case System.Net.Sockets.AddressFamily.InterNetworkV6:
		{
			this.Ipv6Address().SetAddress(address);
			break;
		}
	}

} // UInt16 sin_family

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class ArpTableRow : NativeStruct {
#region Fields

/// <summary>
/// The offsets build on SocketAddress.StructSize (28): index at 28, PhysicalAddressLength at 32,
/// PhysicalAddress at 40, then Type at 72, State at 76 and StructSize 86.
/// </summary>
internal static int AddressOffset = 0;
internal static int IndexOffset = AddressOffset + SocketAddress.StructSize;
internal static int PhysicalAddressLengthOffset = IndexOffset + 4;
internal static int PhysicalAddressOffset = PhysicalAddressLengthOffset + 8;
internal static int TypeOffset = PhysicalAddressOffset + 32;
internal static int StateOffset = TypeOffset + 4;
internal static int ReservedOffset = StateOffset + 4;
internal static int FillerOffset = ReservedOffset + 2;
internal static int StructSize = FillerOffset + 4;

#endregion
#region Properties

protected override int Size
{
 get { return StructSize; }
}

#endregion
#region Getters/Setters

[System.Runtime.CompilerServices.SpecialName]
internal SocketAddress AddressEntry() { 
 return new SocketAddress(ReadStruct(AddressOffset, SocketAddress.StructSize)); 
 } // SOCKADDR_STORAGE addr

[System.Runtime.CompilerServices.SpecialName]
internal void SetAddress(System.Net.IPAddress address) {
	// Writes through a SocketAddress view at offset 0 of this row.
	this.AddressEntry().SetAddress(address);

} // SOCKADDR_STORAGE addr

[System.Runtime.CompilerServices.SpecialName]
internal void SetIndex(int index) { 
 WriteInt32(IndexOffset, index);
 } // ULONG if_index

[System.Runtime.CompilerServices.SpecialName]
internal byte[] PhysicalAddressBytes() { 
 // The byte count comes from PhysicalAddressLength, so both read the row as it stands after the
 // native call.
 return ReadBString(PhysicalAddressOffset, PhysicalAddressLength());
 } // BYTE mac_addr[MAX_MAC_ADDR_LENGTH]

[System.Runtime.CompilerServices.SpecialName]
internal int PhysicalAddressLength() { 
 return ReadInt32(TypeOffset);
 } // ULONG mac_addr_len

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class NativeIpHelper {
#region Fields

/// <summary>
/// ERROR_BUFFER_OVERFLOW, returned by GetNetworkParams when the buffer is too small;
/// ERROR_INSUFFICIENT_BUFFER below plays the same role for GetInterfaceInfo.
/// </summary>
internal const int ErrorBufferOverflow = 111;
internal const int ErrorInsufficientBuffer = 122;

#endregion
#region Constructors

internal NativeIpHelper() {
}

#endregion
#region Natives

[DllImport("IPHlpAPI.dll", EntryPoint="GetNetworkParams", CharSet=CharSet.Auto)]
internal static extern int GetNetworkParams(IntPtr info, ref int size); // (PFIXED_INFO, PULONG)

[DllImport("IPHlpAPI.dll", EntryPoint="GetAdaptersInfo", CharSet=CharSet.Auto)]
internal static extern int GetAdaptersInfo(IntPtr info, ref int size); // (PIP_ADAPTER_INFO, PULONG)

[DllImport("IPHlpAPI.dll", EntryPoint="GetAdaptersAddresses", CharSet=CharSet.Auto)]
internal static extern uint GetAdaptersAddresses(uint family, uint flags, IntPtr reserved, IntPtr addresses, ref uint size); // (ULONG, ULONG, PVOID, PIP_ADAPTER_ADDRESSES, PULONG)

[DllImport("IPHlpAPI.dll", EntryPoint="IpReleaseAddress", CharSet=CharSet.Auto)]
internal static extern int IpReleaseAddress(IntPtr adapter); // (PIP_ADAPTER_INDEX_MAP)

[DllImport("IPHlpAPI.dll", EntryPoint="GetPerAdapterInfo", CharSet=CharSet.Auto)]
internal static extern int GetPerAdapterInfo(int index, IntPtr info, ref int size); // (ULONG, PIP_PER_ADAPTER_INFO, PULONG)

[DllImport("IPHlpAPI.dll", EntryPoint="IpRenewAddress", CharSet=CharSet.Auto)]
internal static extern int IpRenewAddress(IntPtr adapter); // (PIP_ADAPTER_INDEX_MAP)

[DllImport("IPHlpAPI.dll", EntryPoint="SendARP", CharSet=CharSet.Auto)]
internal static extern int SendARP(int destination, int source, byte[] macAddress, ref int length); // (IPAddr, IPAddr, PULONG, PULONG)

[DllImport("IPHlpAPI.dll", EntryPoint="ResolveIpNetEntry2", CharSet=CharSet.Auto)]
internal static extern int ResolveIpNetEntry2(IntPtr row, IntPtr source); // (PMIB_IPNET_ROW2, SOCKADDR_INET *)

[DllImport("IPHlpAPI.dll", EntryPoint="GetInterfaceInfo", CharSet=CharSet.Auto)]
internal static extern int GetInterfaceInfo(IntPtr table, ref int size); // (PIP_INTERFACE_INFO, PULONG)

#endregion
#region Methods

/// <summary>
/// Matches the name case-insensitively by upper-casing both sides and acts on the first matching
/// entry only. That entry's own memory, inside the table's buffer, is what the native call
/// receives, and a nonzero Win32 result throws CSystemException. If no entry matches, a generic
/// Exception is thrown.
/// </summary>
internal static void ReleaseOrRenew(string adapterName, bool release) {
	AdapterInfoTable table = new AdapterInfoTable();
	adapterName = adapterName.ToUpper();
	for (int i = 0; i < table.Count(); ++i) {
		IpAddressString entry = table.Entries()[i];
		// Only a match found after the first character counts, because IndexOf returning 0 fails
		// this test.
		if (entry.Address().ToUpper().IndexOf(adapterName) > 0) {
			int result = 0;
			if (release) {
				result = IpReleaseAddress((IntPtr)(StructBase)table.Entries()[i]);
			} else {
				result = IpRenewAddress((IntPtr)(StructBase)table.Entries()[i]);
			}
			if (result != 0) {
				throw new CSystemException(result);
			}
			return;
		}
	}
	throw new Exception("Could not find an adapter matching the given name.");
}

/// <summary>
/// Accepts either a literal address or a host name for remoteHost; a name is resolved through DNS
/// and its first address used. An empty or unparsable localAddress means no source address. Major
/// version above 5 uses ResolveIpNetEntry2, which handles IPv4 and IPv6. Earlier versions use
/// SendARP, which is IPv4 only. The MAC bytes are formatted as two-digit hex pairs joined by
/// dashes.
/// </summary>
internal static string ResolveMacAddress(string remoteHost, string localAddress) {
	IPAddress remote = null;
	if (!IPAddress.TryParse(remoteHost, out remote))
		remote = null;
	IPAddress local = null;
	if (!(localAddress != null && localAddress.Length > 0 && IPAddress.TryParse(localAddress, out local)))
		local = null;
	if (remote == null) {
		IPHostEntry hostEntry = Dns.Resolve(remoteHost);
		if (hostEntry.AddressList.Length == 0)
			throw new Exception("Cannot resolve IP address \"" + remoteHost + "\".");
		remote = hostEntry.AddressList[0];
	}
	// 32 bytes is the buffer size passed to SendARP as the in/out length; the ResolveIpNetEntry2
	// path replaces it with the row's reported length.
	int macLength = 32;
	byte[] mac = new byte[macLength];
	int result = 0;
	if (Environment.OSVersion.Version.Major > 5) {
		ArpTableRow row = new ArpTableRow();
		System.Collections.ArrayList adapters = new System.Collections.ArrayList();
		FillAdapterList(adapters, false);
		// Without a local address the first adapter's index is taken; with one, the adapter whose
		// IPv4 or IPv6 string equals it is used.
		foreach (AdapterInfo adapter in adapters) {
			if (local != null) {
				if (local.AddressFamily == AddressFamily.InterNetwork) {
					if (!adapter.IpAddress.Equals(local.ToString()))
						continue;
				} else {
					if (!adapter.IpV6Address.Equals(local.ToString()))
						continue;
				}
			}
			row.SetIndex((short)adapter.Index);
			break;
		}
		// Setting the remote address also writes its family at offset 0 of the row.
		row.SetAddress(remote);
		IntPtr source = IntPtr.Zero;
		if (local != null)
			source = NativeStruct.p(local);
		result = ResolveIpNetEntry2(((StructBase)row).p, source);
		// The source pointer is released with FreeHGlobal after the native call whenever it is
		// nonzero.
		if (source != IntPtr.Zero)
			Marshal.FreeHGlobal(source);
		if (result == 0) {
			macLength = row.PhysicalAddressLength();
			Array.Copy(row.PhysicalAddressBytes(), mac, macLength);
		}
	} else {
		if (remote.AddressFamily == AddressFamily.InterNetwork) {
			// IPAddress.Address yields the IPv4 address as a 32-bit value, which is what SendARP
			// takes for both endpoints; 0 as source lets it pick one.
			int destination = (int)remote.Address;
			int sourceAddress = 0;
			if (local != null) {
				sourceAddress = (int)local.Address;
			}
			result = SendARP(destination, sourceAddress, mac, ref macLength);
		} else {
			throw new Exception("IPv6 MAC address resolution is only supported in Windows 6 (Vista) and higher.");
		}
	}
	if (result != 0) {
		throw new CSystemException(result);
	}
	StringBuilder text = new StringBuilder();
	if (macLength > 0) {
		// Each byte below 16 gets a leading zero so every pair is two digits: bytes 0x0A, 0x1B,
		// 0x2C give "0A-1B-2C". A zero length yields an empty string.
		text.Append(String.Format("{0}{1:X}", mac[0] < 16 ? "0" : "", mac[0]));
		for (int i = 1; i < macLength; ++i) {
			text.Append(String.Format("-{0}{1:X}", mac[i] < 16 ? "0" : "", mac[i]));
		}
	}
	return text.ToString();
}

/// <summary>
/// Prefers the current DNS server pointer, falls back to the first entry of the embedded list and
/// returns null when both are null.
/// </summary>
internal static string GetPrimaryDnsServer() {
	FixedNetworkInfo info = new FixedNetworkInfo();
	if (info.PrimaryDnsServer() != null) {
		return info.PrimaryDnsServer().D().e();
	} else if (info.DnsServerChain() != null) {
		return info.DnsServerChain().D().e();
	} else {
		return null;
	}
}

internal static NetworkParameters GetNetworkParameters() {
	FixedNetworkInfo info = new FixedNetworkInfo();
	NetworkParameters parameters = new NetworkParameters();
	parameters.hostName = info.HostName();
	parameters.domainName = info.DomainName();
	parameters.nodeType = info.NodeType();
	// Whichever source supplied dnsServer, servers ends up at the list that JoinDnsServers formats
	// as otherDNSServers.
	IpAddrString servers = info.PrimaryDnsServer();
	if (servers != null) {
		parameters.dnsServer = servers.D().e();
		servers = info.DnsServerChain();
	} else {
		servers = info.DnsServerChain();
		if (servers != null) {
			parameters.dnsServer = servers.D().e();
		}
		servers = servers.e();
	}
	parameters.otherDNSServers = NativeIpHelper.JoinDnsServers(servers);
	parameters.scopeId = info.ScopeId();
	parameters.routingEnabled = info.RoutingEnabled();
	parameters.proxyEnabled = info.ProxyEnabled();
	parameters.dnsEnabled = info.DnsEnabled();
	return parameters;
}

/// <summary>
/// Uses the legacy adapter list when the OS major version is 4 or lower or when legacy is
/// requested. The list is cleared only after the first native struct has been constructed, so a
/// constructor that throws leaves the caller's list as it was.
/// </summary>
internal static void FillAdapterList(System.Collections.IList adapters, bool legacy) {
	if (Environment.OSVersion.Version.Major <= 4 || legacy) {
		LegacyAdapterInfo first = new LegacyAdapterInfo();
		adapters.Clear();
		// The loop advances with e() on LegacyAdapterInfo and with L() on AdapterAddresses below,
		// and stops at null.
		for (LegacyAdapterInfo current = first; current != null; current = current.e()) {
			adapters.Add(AdapterInfoConverter.ToAdapterInfo(current));
		}
	} else {
		AdapterAddresses first = new AdapterAddresses();
		adapters.Clear();
		for (AdapterAddresses current = first; current != null; current = current.L()) {
			adapters.Add(AdapterInfoConverter.ToAdapterInfo(current));
		}
	}
}

/// <summary>
/// Includes the first entry as well as the rest.
/// </summary>
internal static string JoinDnsServers(IpAddrString list) {
	return JoinAddressList(list, true);
}

/// <summary>
/// Returns "" for a null list or a zero pointer. When includeFirst is false only the following
/// entries are joined, which is how the legacy converter keeps the first address out of
/// OtherIPAddresses. Entries are separated by single spaces, entries whose D() is null are skipped,
/// and the walk stops when e() is null or its pointer equals the current one.
/// </summary>
internal static string JoinAddressList(IpAddrString list, bool includeFirst) {
	if (list == null || ((StructBase)list).p == IntPtr.Zero) {
		return "";
	}
	StringBuilder text = new StringBuilder();
	if (includeFirst && list.D() != null) {
		text.Append(list.D().e());
	}
	while (list.e() != null && ((StructBase)list.e()).p != ((StructBase)list).p) {
		list = list.e();
		if (list.D() != null) {
			if (text.Length > 0) {
				text.Append(" ");
			}
			text.Append(list.D().e());
		}
	}
	return text.ToString();
}

#endregion
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class AdapterInfoConverter {
#region Fields

/// <summary>
/// Numeric interface-type codes compared against the adapter's type value; codes not listed are
/// reported as the number itself.
/// </summary>
private const int IfTypeOther = 1;
private const int IfTypeEthernet = 6;
private const int IfTypeTokenRing = 9;
private const int IfTypeFddi = 15;
private const int IfTypePpp = 23;
private const int IfTypeLoopback = 24;
private const int IfTypeSlip = 28;
private const int IfTypeAtm = 37;
private const int IfTypeWireless = 71;
private const int IfTypeTunnel = 131;
private const int IfTypeFirewire = 144;
/// <summary>
/// Bit tested in adapter.p() to set DhcpEnabled.
/// </summary>
private const int AdapterDhcpEnabled = 4;

#endregion
#region Constructors

internal AdapterInfoConverter() {

}

#endregion
#region Methods

/// <summary>
/// Dispatches on the runtime type; any other object yields a default AdapterInfo rather than
/// throwing.
/// </summary>
internal static AdapterInfo ToAdapterInfo(object source) {
	if (source is LegacyAdapterInfo) {
		return FromLegacyAdapterInfo((LegacyAdapterInfo) source);
	} else if (source is AdapterAddresses) {
		return FromAdapterAddresses((AdapterAddresses) source);
	} else {
		return new AdapterInfo();
	}
}

private static AdapterInfo FromAdapterAddresses(AdapterAddresses adapter) {
	AdapterInfo info = new AdapterInfo();
	info.AdapterName = adapter.w();
	int type = adapter.i();
	if (type == IfTypeEthernet) {
		info.AdapterType = "ETHERNET";
	} else if (type == IfTypeTokenRing) {
		info.AdapterType = "TOKENRING";
	} else if (type == IfTypePpp) {
		info.AdapterType = "PPP";
	} else if (type == IfTypeLoopback) {
		info.AdapterType = "LOOPBACK";
	} else if (type == IfTypeOther) {
		info.AdapterType = "OTHER";
	} else if (type == IfTypeWireless) {
		info.AdapterType = "WIRELESS";
	} else if (type == IfTypeTunnel) {
		info.AdapterType = "TUNNEL";
	} else if (type == IfTypeFirewire) {
		info.AdapterType = "FIREWIRE";
	} else if (type == IfTypeAtm) {
		info.AdapterType = "ATM";
	} else {
		// An unlisted type becomes its decimal string; type 53, for example, gives "53".
		info.AdapterType = "" + adapter.i();
	}
	info.Description = adapter.c();
	byte[] mac = adapter.U();
	StringBuilder macText = new StringBuilder();
	for (int i = 0; i < adapter.a(); ++i) {
		// Same formatting as ResolveMacAddress: each byte is two hex digits and a dash goes before
		// every byte after the first.
		macText.Append(String.Format("{0}{1}{2:X}", i > 0 ? "-" : "", mac[i] < 16 ? "0" : "", mac[i]));
	}
	info.PhysicalAddress = macText.ToString();
	info.Index = adapter.D();
	info.Luid = adapter.f();
	UnicastAddressEntry address = adapter.B();
	while (address != null) {
		// Only the first IPv4 address fills IpAddress, its DAD state, lease times and mask, and
		// only the first IPv6 address fills IpV6Address. Any further address of either family goes
		// into the space-separated OtherIPAddresses and OtherDadStates.
		if (info.IpAddress.Length == 0 && address.Address().AddressFamily == AddressFamily.InterNetwork) {
			info.IpAddress = address.Address().ToString();
			info.DadState = DadStateName(address.DadState());
			// Lease times are derived from now: expiry is now plus ValidLifetime seconds, and the
			// obtained time is that expiry minus the PreferredLifetime() value in seconds.
			DateTime expires = DateTime.Now.AddSeconds(address.ValidLifetime());
			info.LeaseExpires = expires.ToString();
			info.LeaseObtained = expires.Subtract(TimeSpan.FromSeconds(address.PreferredLifetime())).ToString();
			if (info.SubnetMask.Length == 0 && address.PrefixLength() < 32) {
				UInt32 mask = ~(UInt32.MaxValue >> (int)address.PrefixLength());
				info.SubnetMask = info.SubnetMask + ((mask >> 24) & 0xff) + ".";
				info.SubnetMask = info.SubnetMask + ((mask >> 16) & 0xff) + ".";
				info.SubnetMask = info.SubnetMask + ((mask >> 8) & 0xff) + ".";
				info.SubnetMask += (mask & 0xff);
			}
		} else if (info.IpV6Address.Length == 0 && address.Address().AddressFamily == AddressFamily.InterNetworkV6) {
			info.IpV6Address = address.Address().ToString();
			info.IpV6DadState = DadStateName(address.DadState());
		} else {
			if (info.OtherIPAddresses.Length > 0) {
				info.OtherIPAddresses += " ";
				info.OtherDadStates += " ";
			}
			info.OtherIPAddresses += address.Address().ToString();
			info.OtherDadStates += DadStateName(address.DadState());
		}
		address = address.NextAddress();
	}
	info.DhcpEnabled = (adapter.p() & AdapterDhcpEnabled) == AdapterDhcpEnabled;
	// The DNS server chain has the same layout as a gateway chain, so GatewayEntry is reused to
	// walk it.
	GatewayEntry dnsServer = adapter.s();
	while (dnsServer != null) {
		if (info.DnsServers.Length > 0) {
			info.DnsServers += " ";
		}
		info.DnsServers += dnsServer.GatewayAddress().ToString();
		dnsServer = dnsServer.NextGateway();
	}
	info.ZoneId = adapter.G()[1];
	// DHCP, WINS and gateway fields are read only when adapter.e() is at least
	// AdapterAddresses.Dx; otherwise they keep their defaults.
	if (adapter.e() >= AdapterAddresses.Dx) {
		if (adapter.y() != null) {
			info.DhcpServers = adapter.y().ToString();
		}
		info.UsesWINS = adapter.x() != null;
		if (info.UsesWINS) {
			info.PrimaryWINSServer = adapter.x().D().ToString();
			if (adapter.x().e() != null) {
				info.SecondaryWINSServer = adapter.x().e().D().ToString();
			}
		}
		GatewayEntry gateway = adapter.N();
		while (gateway != null) {
			if (info.Gateways.Length > 0) {
				info.Gateways += " ";
			}
			info.Gateways += gateway.GatewayAddress().ToString();
			gateway = gateway.NextGateway();
		}
	}
	return info;
}

private static AdapterInfo FromLegacyAdapterInfo(LegacyAdapterInfo adapter) {
	AdapterInfo info = new AdapterInfo();
	info.AdapterName = adapter.L();
	info.ComboIndex = adapter.D();
	int type = adapter.U();
	if (type == IfTypeEthernet) {
		info.AdapterType = "ETHERNET";
	} else if (type == IfTypeTokenRing) {
		info.AdapterType = "TOKENRING";
	} else if (type == IfTypeFddi) {
		info.AdapterType = "FDDI";
	} else if (type == IfTypePpp) {
		info.AdapterType = "PPP";
	} else if (type == IfTypeLoopback) {
		info.AdapterType = "LOOPBACK";
	} else if (type == IfTypeSlip) {
		info.AdapterType = "SLIP";
	} else if (type == IfTypeOther) {
		info.AdapterType = "OTHER";
	} else {
		info.AdapterType = "" + adapter.U();
	}
	info.Description = adapter.w();
	byte[] mac = adapter.s();
	StringBuilder macText = new StringBuilder();
	for (int i = 0; i < adapter.B(); ++i) {
		macText.Append(String.Format("{0}{1}{2:X}", i > 0 ? "-" : "", mac[i] < 16 ? "0" : "", mac[i]));
	}
	info.PhysicalAddress = macText.ToString();
	info.Index = adapter.c();
	info.DhcpEnabled = adapter.a();
	IpAddrString addresses = adapter.p();
	if (addresses != null) {
		if (addresses.D() != null) {
			info.IpAddress = addresses.D().e();
		}
		if (addresses.L() != null) {
			info.SubnetMask = addresses.L().e();
		}
		// includeFirst is false because the first address has already gone into IpAddress.
		info.OtherIPAddresses = NativeIpHelper.JoinAddressList(addresses, false);
	}
	info.Gateways = NativeIpHelper.JoinDnsServers(adapter.i());
	info.DhcpServers = NativeIpHelper.JoinDnsServers(adapter.G());
	// The per-adapter query may throw; any exception falls back to the system-wide DNS servers,
	// joined by one space.
	try {
		PerAdapterInfo perAdapter = new PerAdapterInfo(info.Index);
		info.DnsServers = NativeIpHelper.JoinDnsServers(perAdapter.e());
	} catch (Exception) {
		NetworkParameters parameters = NativeIpHelper.GetNetworkParameters();
		info.DnsServers = parameters.dnsServer + " " + parameters.otherDNSServers;
	}
	info.UsesWINS = adapter.x();
	if (info.UsesWINS) {
		if (adapter.N() != null) {
			info.PrimaryWINSServer = adapter.N().D().e();
		}
		if (adapter.f() != null) {
			info.SecondaryWINSServer = adapter.f().D().e();
		}
	}
	info.LeaseObtained = adapter.y().ToString();
	info.LeaseExpires = adapter.au().ToString();
	return info;
}

/// <summary>
/// Maps each named DAD state to a word; any other value maps to an empty string.
/// </summary>
private static string DadStateName(DadState state) {
	if (state == DadState.IpDadStateInvalid) {
		return "Invalid";
	} else if (state == DadState.IpDadStateTentative) {
		return "Tentative";
	} else if (state == DadState.IpDadStateDuplicate) {
		return "Duplicate";
	} else if (state == DadState.IpDadStateDeprecated) {
		return "Deprecated";
	} else if (state == DadState.IpDadStatePreferred) {
		return "Preferred";
	} else {
		return "";
	}
}

#endregion
}

} // end IpHelperInterop namespace

namespace nsoftware.Sys.Internal.Public {
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
public class CInteropBase : IDisposable {
#region Fields

/// <summary>
/// Evaluated once at type initialization: true on any platform other than Win32NT.
/// </summary>
protected static bool IsWin9x = !(Environment.OSVersion.Platform == PlatformID.Win32NT);

#endregion
#region Constructors

/// <summary>
/// The finalizer runs Dispose, so an override may run on the finalizer thread and must not rely on
/// other managed objects still being usable.
/// </summary>
~CInteropBase() {
	Dispose();
}

public CInteropBase() {
}

#endregion
#region IDisposable

/// <summary>
/// Does nothing here; derived classes override it to release what they hold.
/// </summary>
public virtual void Dispose() {
}

#endregion
}


} // end nsoftware.Sys.Internal.Public namespace
