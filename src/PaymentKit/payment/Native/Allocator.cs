/*
 * Decodes a native result buffer into managed structs and then releases it. The buffer starts with
 * a Header whose size fields drive all the pointer arithmetic, followed by one meta record and
 * contentCount content records at a fixed stride. Header.dataBlock points to a table of further
 * allocations, and every response and container class shown derives from this class.
 */
using System;
using System.Runtime.InteropServices;

namespace brameren.Payment {
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct Header {
    public IntPtr dataBlock;
    public uint headerSize;
    public uint metaSize;
    public uint contentSize;
    public uint contentCount;
    public uint dataBlockCount;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
    public string reserved;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public class Allocator<MetaData, ContentType> {
    // Accessor
    public MetaData Meta { get; protected set; }
    public ContentType[] Contents { get; protected set; }
    public int Length { get { return this.Contents.Length; } }
    public ContentType this[int index] { get { return this.Contents[index]; } }

    public Allocator(IntPtr ptr) {
      IntPtr current = ptr;

      // Header
      Header header = (Header)Marshal.PtrToStructure(current, typeof(Header));
      current = (IntPtr)((long)current + header.headerSize);

      // Meta Data
      this.Meta = (MetaData)Marshal.PtrToStructure(current, typeof(MetaData));
      current = (IntPtr)((long)current + header.metaSize);

      // Contents
      this.Contents = new ContentType[header.contentCount];
      for (var i = 0; i < header.contentCount; i++) {
        // Strides come from the native header rather than from Marshal.SizeOf: with headerSize 40,
        // metaSize 8 and contentSize 48, entry 2 sits 40 + 8 + 96 = 144 bytes past ptr.
        var ptr_tmp = (IntPtr)((long)current + header.contentSize * i);
        this.Contents[i] = (ContentType)Marshal.PtrToStructure(ptr_tmp, typeof(ContentType));
      }

      // Memory Free
      for (var i = 0; i < header.dataBlockCount; i++) {
        // Each pointer in the table is read and freed before the table itself, and the buffer at
        // ptr is freed last, so ptr is invalid once the constructor returns and must not be
        // decoded twice.
        var ptr_tmp = (IntPtr)((long)header.dataBlock + IntPtr.Size * i);
        Marshal.FreeHGlobal(Marshal.ReadIntPtr(ptr_tmp));
      }
      Marshal.FreeHGlobal(header.dataBlock);
      Marshal.FreeHGlobal(ptr);
    }
  }
}
