/*
 * Native error record embedded in every gacct meta struct: reason text, status code and a 4-byte
 * BOOL flag.
 */
using System.Runtime.InteropServices;

namespace brameren.gacct {
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct GACCTError {
    [MarshalAs(UnmanagedType.LPStr)]
    public string reasons;
    public int statusCode;
    [MarshalAs(UnmanagedType.Bool)]
    public bool isError;
  }
}
