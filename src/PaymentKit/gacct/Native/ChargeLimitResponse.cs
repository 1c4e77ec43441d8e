/*
 * Mirrors the native charge-limit response: the meta struct carries an age and the error, and each
 * content entry carries a price with an active flag, all decoded by the Allocator base.
 */
using System;
using System.Runtime.InteropServices;

namespace brameren.gacct {
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct MetaChargeLimit {
    public int age;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
    public string reserved;
    public GACCTError error;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct ChargeLimit {
    public double price;
    /// <summary>
    /// Marshaled as a 4-byte BOOL.
    /// </summary>
    [MarshalAs(UnmanagedType.Bool)]
    public bool active;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
    public string reserved;
  }

  public class ChargeLimitResponse : Payment.Allocator<MetaChargeLimit, ChargeLimit> {
    // Constructor
    public ChargeLimitResponse(IntPtr ptr) : base(ptr) { }
  }
}
