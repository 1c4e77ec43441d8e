/*
 * Product detail records decoded from a native buffer by the Allocator base: the meta part holds
 * only a reserved field, and each product holds five C strings plus a numeric price.
 */
using System;
using System.Runtime.InteropServices;

namespace brameren.Payment {
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct MetaProduct {
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
    public string reserved;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct Product {
    [MarshalAs(UnmanagedType.LPStr)]
    public string id;
    [MarshalAs(UnmanagedType.LPStr)]
    public string localizedTitle;
    [MarshalAs(UnmanagedType.LPStr)]
    public string localizedDescription;
    [MarshalAs(UnmanagedType.LPStr)]
    public string localizedPrice;
    [MarshalAs(UnmanagedType.LPStr)]
    public string currency;
    /// <summary>
    /// The only numeric field, kept alongside the localizedPrice text.
    /// </summary>
    public double price;
  }

  public class ProductContainer : Allocator<MetaProduct, Product> {
    public ProductContainer(IntPtr ptr) : base(ptr) { }
  }
}
