/*
 * Mirrors the native age response: the meta struct holds only the error, each content entry a
 * reserved field, and AgeResponse decodes both from one pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace brameren.gacct {
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct MetaAge {
    public GACCTError error;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct Age {
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
    public string reserved;
  }

  public class AgeResponse : Payment.Allocator<MetaAge, Age> {
    // Constructor
    public AgeResponse(IntPtr ptr) : base(ptr) { }
  }
}
