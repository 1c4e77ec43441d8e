/*
 * Purchase records decoded from a native buffer by the Allocator base: the meta part holds an iOS
 * receipt string and flag, and each content entry holds four C strings. The gacct clients send the
 * same container back out in SendVerify.
 */
using System;
using System.Runtime.InteropServices;

namespace brameren.Payment {
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct MetaPurchase {
    [MarshalAs(UnmanagedType.LPStr)]
    public string iOSStoreReceipt;
    /// <summary>
    /// Marshaled as a 4-byte BOOL.
    /// </summary>
    [MarshalAs(UnmanagedType.Bool)]
    public bool iOSDeprecatedReceipt;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
    public string reserved;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct Purchase {
    [MarshalAs(UnmanagedType.LPStr)]
    public string orderId;
    [MarshalAs(UnmanagedType.LPStr)]
    public string productId;
    [MarshalAs(UnmanagedType.LPStr)]
    public string data;
    [MarshalAs(UnmanagedType.LPStr)]
    public string androidSignature;
  }

  public class PurchaseContainer : Allocator<MetaPurchase, Purchase> {
    // Constructor
    public PurchaseContainer(IntPtr ptr) : base(ptr) { }
  }
}
