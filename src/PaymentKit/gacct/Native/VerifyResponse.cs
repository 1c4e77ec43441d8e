/*
 * Mirrors the native verify response: the meta struct holds four coin counters plus the error, and
 * each content entry holds an order id and product id pair, decoded by the Allocator base.
 */
using System;
using System.Runtime.InteropServices;

namespace brameren.gacct {
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct MetaVerify {
    public int CurrentFreeCoin;
    public int CurrentPaidCoin;
    public int AdditionalFreeCoin;
    public int AdditionalPaidCoin;
    public GACCTError error;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct Verify {
    [MarshalAs(UnmanagedType.LPStr)]
    public string orderId;
    [MarshalAs(UnmanagedType.LPStr)]
    public string productId;
  };

  public class VerifyResponse : Payment.Allocator<MetaVerify, Verify> {
    // Constructor
    public VerifyResponse(IntPtr ptr) : base(ptr) { }
  }
}
