/*
 * Adapts streams between .NET and COM and converts wide strings across the native boundary. YOC
 * and FPC each keep a private position over a stream that other wrappers may share, and before any
 * call that depends on the position they seek the shared stream under a common lock object. GPC
 * describes a file by name, and its subclasses hand out COM IStream views: HPC and IPC wrap a new
 * FPC in a PPC so each view has its own cursor, while QPC and RPC create child entries over their
 * stream without taking ownership of it. The marshaler classes choose a 2-byte or 4-byte character
 * layout from the operating system platform. PPC exposes a .NET Stream through IStream and KPC.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.ComponentModel;
using System.Threading;

namespace A
{
  public partial class YOC : ROC, IStream
	{
		/// <summary>
		/// The wrapped COM stream, which other wrappers may also use; calls that depend on its
		/// position first set that position from ak while holding aj.
		/// </summary>
		IStream ai;
		/// <summary>
		/// Lock object shared with other wrappers of the same stream. Passing null to the
		/// constructor gives this wrapper a private lock, which only serializes its own calls.
		/// </summary>
		readonly object aj;
		/// <summary>
		/// This wrapper's own position. Seek with Begin or Current changes only this value and
		/// leaves the wrapped stream where it is.
		/// </summary>
		long ak;
		
    public YOC(IStream stream, Object syncRoot)
		{
		  // Replacing a null syncRoot with a new object keeps lock(aj) from throwing.
		  if(syncRoot == null)
		    syncRoot = new Object();
		  ai  = stream;
		  aj  = syncRoot;
		  ak  = 0;
		}
		
    protected override void I(bool disposing)
		{
      base.I(disposing);
		}
		
    public void Clone(out IStream ppstm)
		{
      // The seek to ak and the clone happen under one lock, so the clone starts from this
      // wrapper's position and not from wherever another wrapper left the shared stream.
      lock(aj)
      {
        long position = APC.I(ai, ak, SeekOrigin.Begin);
        ai.Clone(out ppstm);
      }
		}
		
    public void Commit(int grfCommitFlags)
		{
		  // Commit, LockRegion, Revert, Stat and UnlockRegion pass straight through; they neither
		  // take aj nor read or change ak.
		  ai.Commit(grfCommitFlags);
		}
		
    public void CopyTo(IStream pstm, long cb, System.IntPtr pcbRead, System.IntPtr pcbWritten)
		{
      lock(aj)
      {
        // Seeking to ak and copying must share one lock so that no other wrapper moves the shared
        // stream between the two calls.
        long position = APC.I(ai, ak, SeekOrigin.Begin);
        ai.CopyTo(pstm, cb, pcbRead, pcbWritten);
        // ak takes the value APC.I returns for a zero move from SeekOrigin.Current, so this
        // wrapper's position moves along with however much CopyTo consumed.
        ak = APC.I(ai, 0, SeekOrigin.Current);
      }
		}
		
    public void LockRegion(long libOffset, long cb, int dwLockType)
		{
		  ai.LockRegion(libOffset, cb, dwLockType);
		}
		
    public void Revert()
		{
		  ai.Revert();
		}
		
    unsafe public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
      // Origins 0, 1 and 2 are Begin, Current and End; a value of 3 or more is ignored and
      // plibNewPosition is not written.
      if(dwOrigin < 3)
      {
        switch((SeekOrigin)dwOrigin)
        {
          default:
            break;
          // Begin and Current move only ak, so they do not disturb other wrappers; the wrapped
          // stream is moved at the next call that seeks to ak.
          case SeekOrigin.Begin:
            ak  = dlibMove;
            break;
            
          case SeekOrigin.Current:
            ak += dlibMove;
            break;
            
          case SeekOrigin.End:
            // End depends on the stream's length, so this case moves the wrapped stream itself
            // under the lock and keeps the value APC.I returns as ak.
            lock(aj)
            {
              ak = APC.I(ai, dlibMove, System.IO.SeekOrigin.End);
            }
            break;
        }
        
        // The new position is written only when the caller passed a pointer, because IStream::Seek
        // allows a null one.
        if(System.IntPtr.Zero != plibNewPosition)
        {
          *(long*)(void*)plibNewPosition = ak;
        }
      }
		}
		
    public void SetSize(long libNewSize)
		{
      lock(aj)
      {
        ai.SetSize(libNewSize);
        
        // A shrink below ak clamps the position. For example, SetSize(500) with ak at 800 leaves
        // ak at 500, the new end.
        if(libNewSize < ak)
        {
          ak = libNewSize;
        }
      }
		}
		
    public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
		{
		  ai.Stat(out pstatstg, grfStatFlag);
		}
		
    public void UnlockRegion(long libOffset, long cb, int dwLockType)
		{
		  ai.UnlockRegion(libOffset, cb, dwLockType);
		}
	}
	
  /// <summary>
  /// Stream view with its own Position over a base stream that several FPC instances may share.
  /// Each Read and Write seeks the base stream to this view's position under syncRoot. For example,
  /// views at 0 and at 100 read their own bytes and never move each other.
  /// </summary>
  public class FPC : Stream, UUK
	{
		/// <summary>
		/// Not owned by this view. Dispose only drops the reference, so the base stream stays open
		/// for the other views.
		/// </summary>
		Stream baseStream;
		/// <summary>
		/// Same lock for all views of one base stream; HPC and IPC pass in their own syncRoot for
		/// this purpose.
		/// </summary>
		object syncRoot;
		long position;

		public FPC(Stream stream, Object syncObject)
		{
		  if(syncObject == null)
		    syncObject = new Object();
		  
		  baseStream  = stream;
		  syncRoot    = syncObject;
		  position    = 0;
		}
		
		protected override void Dispose(bool disposing)
		{
		  if(disposing)
		  {
        // The reference is cleared under the lock, so a Read or Write already inside the lock
        // finishes before the field is nulled.
        lock(syncRoot)
        {
          Stream current = baseStream;
          
          if(current != null)
          {
            baseStream = null;
          }
        }
		  }
		  
      base.Dispose(disposing);
		}

    public override bool CanRead
    {
      get
      {
        return baseStream.CanRead;
      }
    }

    public override bool CanSeek
    {
      get
      {
        return baseStream.CanSeek;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return baseStream.CanWrite;
      }
    }

    public override void Flush()
    {
      baseStream.Flush();
    }

    public override long Length
    {
      get
      {
        return baseStream.Length;
      }
    }

    /// <summary>
    /// Get and set use only the field. Setting it takes no lock and does not move the base stream;
    /// the value is applied at the next Read or Write.
    /// </summary>
    public override long Position
    {
      get
      {
        return position;
      }
      set
      {
        position = value;
      }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      lock(syncRoot)
      {
        // Seek and Read run inside one lock because another view could otherwise move the base
        // stream between them. For example, position 100 and a Read that returns 10 bytes leave
        // position at 110; a Read that returns 0 at the end leaves it unchanged.
        long seekPosition = baseStream.Seek(position, SeekOrigin.Begin);
        int  read = baseStream.Read(buffer, offset, count);
        
        if(read > 0)
        {
          position += read;
        }
        
        return read;
      }
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      lock(syncRoot)
      {
        // Begin and Current are computed locally. End is passed to the base stream, because only
        // it knows the length, and this view adopts the position it returns. Any other origin
        // leaves position unchanged.
        switch(origin)
        {
          case SeekOrigin.Begin:
            position = offset;
            break;
            
          case SeekOrigin.Current:
            position += offset;
            break;
            
          case SeekOrigin.End:
            position = baseStream.Seek(offset, origin);
            break;
        }
      }
      
      return position;
    }

    public override void SetLength(long value)
    {
      lock(syncRoot)
      {
        baseStream.SetLength(value);
        
        // Same clamp as in YOC.SetSize: a length below the current position moves the position to
        // the new end.
        if(value < position)
        {
          position = value;
        }
      }
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      lock(syncRoot)
      {
        baseStream.Seek(position, SeekOrigin.Begin);
        baseStream.Write(buffer, offset, count);
        
        // The position advances by the requested count, since Stream.Write either writes every
        // byte or throws. A count of 0 leaves it unchanged.
        if(count > 0)
        {
          position += count;
        }
      }
    }
    
    /// <summary>
    /// LB and MB hand the base stream, not this view, to WUK.
    /// </summary>
    public VUK LB
    {
      get
      {
        return WUK.I(baseStream);
      }
    }
    
    public event ProgressChangedEventHandler MB
    {
      add
      {
        WUK.I(baseStream, value);
      }
      
      remove
      {
        WUK.Z(baseStream, value);
      }
    }
	}
		
  /// <summary>
  /// Describes a file or directory through a FileSystemInfo and keeps the name it was built with.
  /// The properties read the FileSystemInfo on every call. FB is false here, and the stream-backed
  /// subclasses override it to true.
  /// </summary>
  public class GPC: ROC, ZOC
	{
	  protected FileSystemInfo an;
	  /// <summary>
	  /// Keeps the name exactly as passed, which may be relative or null; an.FullName is the
	  /// absolute form produced by FileInfo.
	  /// </summary>
	  string path;
	  
	  public GPC(string fileName)
	  {
	    path = fileName;
	    // A null fileName leaves path null, but the FileInfo is built from the string TPC.I(827)
	    // returns, because FileInfo rejects null.
	    an = new FileInfo(fileName != null ? fileName: TPC.I(827));
		}
		
		public GPC(FileSystemInfo info)
		{
		  // path is set only for a non-null info; an takes info as given.
		  if(info != null)
        path = info.FullName;
      an = info;
    }
    
    public virtual string GB
    {
      get
      {
        return an.Name;
      }
    }
    
    public virtual string HB
    {
      get
      {
        return path;
      }
    }
    
    public virtual string IB
    {
      get
      {
        return an.Extension;
      }
    }
    
    public virtual long DB
    {
      get
      {
        // OQC.I is an "as" cast, so a DirectoryInfo yields null and DB reports -1 instead of
        // throwing.
        FileInfo file = OQC.I(an);
        return file != null ? file.Length: -1;
      }
    }
    
    public virtual bool EB
    {
      get
      {
        return an.Exists;
      }
    }
    
    public virtual DateTime JB
    {
      get
      {
        return an.CreationTime;
      }
    }

    public virtual DateTime KB
    {
      get
      {
        return an.LastWriteTime;
      }
    }

    public virtual bool FB
    {
      get
      {
        return false;
      }
    }
	}
	
  /// <summary>
  /// Entry backed by a .NET Stream. Each IStream it hands out gets its own position over that one
  /// stream, and all of them are coordinated through syncRoot.
  /// </summary>
  public class HPC : GPC, BPC, IDisposable
	{
	  /// <summary>
	  /// Shared by every FPC view created by BB, so their seek-then-read pairs never interleave.
	  /// </summary>
	  readonly object   syncRoot = new object();
	  Stream   stream;
	  bool     ownsStream;
	  
	  public HPC(Stream source, string fileName, bool ownsSource): base(fileName)
	  {
	    stream     = source;
	    ownsStream = ownsSource;
	  }
	  
	  protected override void I(bool disposing)
	  {
	    // The field is nulled before closing. Afterwards EB reports false, and a second call finds
	    // null and does nothing.
	    Stream current = stream;
	    
	    if(current != null)
	    {
	      stream = null;
	      
	      if(ownsStream)
	      {
	        current.Close();
	      }
	    }
	  }
	  
	  public System.Runtime.InteropServices.ComTypes.IStream BB(int mode)
	  {
	    // mode is not used. Each call creates a new FPC at position 0 and wraps it in a PPC that
	    // owns the FPC. Closing that PPC disposes only the view, which drops its reference and
	    // leaves this entry's stream open.
	    return new PPC(new FPC(stream, syncRoot), true);
	  }
	  
	  public override long DB
    {
      get
      {
        return stream.Length;
      }
    }

    public override bool EB
    {
      get
      {
        // False once disposed or when the stream cannot be read, whether or not a file with this
        // name exists.
        return stream != null && stream.CanRead;
      }
    }
    
    public override bool FB
    {
      get
      {
        return true;
      }
    }
	}

  /// <summary>
  /// Works like HPC but implements DPC through CB. After disposal, DB reports -1 instead of reading
  /// a null stream.
  /// </summary>
  public class IPC : GPC, DPC, IDisposable
	{
	  readonly object   syncRoot = new object();
	  Stream   stream;
	  bool     ownsStream;
	  
	  public IPC(Stream source, string fileName, bool ownsSource): base(fileName)
	  {
	    stream     = source;
	    ownsStream = ownsSource;
	  }
	  
	  /// <summary>
	  /// Same order as HPC: the field is cleared first, and the stream is closed only if this entry
	  /// owns it.
	  /// </summary>
	  protected override void I(bool disposing)
	  {
	    Stream current = stream;
	    
	    if(current != null)
	    {
	      stream = null;
	      
	      if(ownsStream)
	      {
	        current.Close();
	      }
	    }
	  }
	  
	  public System.Runtime.InteropServices.ComTypes.IStream CB(int mode)
	  {
	    // As in HPC.BB, mode is not used and every call returns an independent view that starts at
	    // position 0.
	    return new PPC(new FPC(stream, syncRoot), true);
	  }
	  
	  public override long DB
    {
      get
      {
        Stream current = stream;
        return current != null ? stream.Length: -1;
      }
    }

    public override bool EB
    {
      get
      {
        return stream != null && stream.CanRead;
      }
    }

    public override bool FB
    {
      get
      {
        return true;
      }
    }
	}
}

namespace System.Runtime.InteropServices
{
  /// <summary>
  /// Custom marshaler for BSTR strings that forwards every call to a platform-specific inner
  /// marshaler: UCS4BSTRMarshaler for Unix and MacOSX, where characters are handled as 4 bytes, and
  /// UCS2BSTRMarshaler for every other platform.
  /// </summary>
  public sealed class BSTRMarshaler: ICustomMarshaler
	{
	  /// <summary>
	  /// Created by the first GetInstance call; the cookie passed on later calls is ignored.
	  /// </summary>
	  static ICustomMarshaler instance = null;
	  
	  ICustomMarshaler inner;
		
		public BSTRMarshaler(string cookie)
		{
		  // Both Unix and MacOSX select the 4-byte layout; any other PlatformID value falls to the
		  // 2-byte layout.
		  switch(Environment.OSVersion.Platform)
		  {
		    case PlatformID.Unix:
		    case PlatformID.MacOSX:
		      inner = UCS4BSTRMarshaler.GetInstance(cookie);
		      break;
		      
		    default:
		      inner = UCS2BSTRMarshaler.GetInstance(cookie);
		      break;
		  }
		}

    public IntPtr MarshalManagedToNative(object managedObj)
    {
      return inner.MarshalManagedToNative(managedObj);
    }

    public object MarshalNativeToManaged(IntPtr pNativeData)
    {
      return inner.MarshalNativeToManaged(pNativeData);
    }

    public void CleanUpNativeData(IntPtr pNativeData)
    {
      inner.CleanUpNativeData(pNativeData);
    }

    public void CleanUpManagedData(object managedObj)
    {
      inner.CleanUpManagedData(managedObj);
    }

    public int GetNativeDataSize()
    {
      return inner.GetNativeDataSize();
    }
    
		/// <summary>
		/// The interop runtime calls this static GetInstance to obtain a custom marshaler. The
		/// first cookie decides the inner marshaler for the rest of the process.
		/// </summary>
		public static ICustomMarshaler GetInstance(string cookie)
		{
      if(instance == null)
      {
        instance = new BSTRMarshaler(cookie);
      }
      return instance;
		}
	}
	
  /// <summary>
  /// BSTR marshaler with 2-byte characters, built on Marshal.StringToBSTR, PtrToStringBSTR and
  /// FreeBSTR.
  /// </summary>
  sealed class UCS2BSTRMarshaler: ICustomMarshaler
	{
	  static ICustomMarshaler instance = null;
	  
	  public UCS2BSTRMarshaler(string cookie)
	  {
    }

    public IntPtr MarshalManagedToNative(object managedObj)
    {
      // Null maps to a null pointer. A StringBuilder is marshaled by its current text, and any
      // other type also yields IntPtr.Zero.
      if(managedObj == null)
      {
        return IntPtr.Zero;
      }
      
      string text = managedObj as string;
      System.Text.StringBuilder builder = managedObj as System.Text.StringBuilder;
      if(builder != null)
      {
        text = builder.ToString();
      }
      
      if(text != null)
      {
        return Marshal.StringToBSTR(text);
      }
      else
      {
        return IntPtr.Zero;
      }
    }

    public object MarshalNativeToManaged(IntPtr pNativeData)
    {
      if(pNativeData != IntPtr.Zero)
      {
        // PtrToStringBSTR takes the length from the BSTR prefix, so embedded zero characters are
        // kept.
        string text = Marshal.PtrToStringBSTR(pNativeData);
        return text;
      }
      return null;
    }

    public void CleanUpNativeData(IntPtr pNativeData)
    {
      if(pNativeData != IntPtr.Zero)
      {
        // A null pointer is skipped, so CleanUpNativeData is safe to call after a null string was
        // marshaled.
        Marshal.FreeBSTR(pNativeData);
      }
    }

    public void CleanUpManagedData(object managedObj)
    {
    }

    /// <summary>
    /// -1 tells the runtime that the native data has no fixed size, as ICustomMarshaler expects for
    /// reference data.
    /// </summary>
    public int GetNativeDataSize()
    {
      return -1;
    }
    
		public static ICustomMarshaler GetInstance(string cookie)
		{
      if(instance == null)
      {
        instance = new UCS2BSTRMarshaler(cookie);
      }
      return instance;
		}
	}

  sealed partial class UCS2Marshaler: ICustomMarshaler
	{
	  /// <summary>
	  /// Single instance returned by GetInstance; the cookie is not used.
	  /// </summary>
	  static ICustomMarshaler I= null;
		/// <summary>
		/// Maps native buffers to the managed object, normally a StringBuilder, that should receive
		/// their text. The dictionary is static, so every caller shares it.
		/// </summary>
		static Dictionary<IntPtr, object> ba= new Dictionary<IntPtr, object>();
		
		public UCS2Marshaler(string cookie)
		{
    }

    public object MarshalNativeToManaged(IntPtr pNativeData)
    {
      if(pNativeData != IntPtr.Zero)
      {
        unsafe
        {
          ushort* pNativeDataUsafe = (ushort*)(void*)pNativeData;
          
          // Scans for the 16-bit zero terminator. length is the byte count without the terminator:
          // for "Hi" stored as 48 00 69 00 00 00, the scan stops after two units, length is 4, and
          // Encoding.Unicode turns those 4 bytes into "Hi".
          while(*pNativeDataUsafe != 0)
          {
            ++pNativeDataUsafe;
          }
          int length = (int)((byte*)pNativeDataUsafe - (byte*)(void *)pNativeData);
          string text = new string((sbyte *)(void*)pNativeData,0, length, System.Text.Encoding.Unicode);
          
          object target;
          // When a StringBuilder is registered for this pointer, its contents are replaced with
          // the text, so the caller's builder sees the native result.
          if(ba.TryGetValue(pNativeData, out target))
          {
            if(target is System.Text.StringBuilder)
            {
              System.Text.StringBuilder builder = (System.Text.StringBuilder)target;
              builder.Length = 0;
              builder.Append(text);
            }
          }
          return text;
        }
      }
      else
      {
        return null;
      }
    }

    public void CleanUpNativeData(IntPtr pNativeData)
    {
      if(pNativeData != IntPtr.Zero)
      {
        // Only buffers registered in ba are released with FreeCoTaskMem; any other pointer is left
        // for its allocator to free.
        if(ba.ContainsKey(pNativeData))
        {
          ba.Remove(pNativeData);
          Marshal.FreeCoTaskMem(pNativeData);
        }
      }
    }

    public void CleanUpManagedData(object managedObj)
    {
    }

    public int GetNativeDataSize()
    {
      return -1;
    }

    public static ICustomMarshaler GetInstance(string cookie)
    {
      if(I == null)
      {
        I = new UCS2Marshaler(cookie);
      }
      return I;
    }
	}

  sealed partial class UCS4BSTRMarshaler: ICustomMarshaler
	{
	  static ICustomMarshaler I= null;
	  
	  public UCS4BSTRMarshaler(string cookie)
	  {
    }
    
    /// <summary>
    /// Same role as ba in UCS2Marshaler: native buffer to the StringBuilder that receives its text.
    /// </summary>
    static Dictionary<IntPtr, object> bb= new Dictionary<IntPtr, object>();

    public unsafe object MarshalNativeToManaged(IntPtr pNativeData)
    {
      if(pNativeData != IntPtr.Zero)
      {
        uint* bstr = (uint*)(void*)pNativeData;
        // The 32-bit word just before the pointer holds the byte length, as in a BSTR. For
        // example, a prefix of 8 describes two 4-byte characters.
        int length = (int)*(bstr - 1);
        
        // A length of 0 returns null rather than an empty string. A prefix above int.MaxValue
        // turns negative in the cast and also returns null.
        if(length > 0)
        {
          // UTF-32 decoding reads length bytes, so a prefix of 8 gives a 2-character string.
          string text = new string((sbyte *)(void*)pNativeData, 0, length, System.Text.Encoding.UTF32);
          
          object target;
          if(bb.TryGetValue(pNativeData, out target))
          {
            if(target is System.Text.StringBuilder)
            {
              System.Text.StringBuilder builder = (System.Text.StringBuilder)target;
              builder.Length = 0;
              builder.Append(text);
            }
          }
          return text;
        }
      }
      
      return null;
    }

    public void CleanUpNativeData(IntPtr pNativeData)
    {
      unsafe
      {
        if(pNativeData != IntPtr.Zero)
        {
          // Unlike the two zero-terminated marshalers, this frees every non-null pointer,
          // registered or not. It steps back 4 bytes so that the free starts at the length prefix,
          // where the allocation begins.
          bb.Remove(pNativeData);
          
          void* nativeMemory = (void *)((byte*)((void*)pNativeData)- 4);
          Marshal.FreeCoTaskMem(((IntPtr)nativeMemory));
        }
      }
    }

    public void CleanUpManagedData(object managedObj)
    {
    }

    public int GetNativeDataSize()
    {
      return -1;
    }
    
		public static ICustomMarshaler GetInstance(string cookie)
		{
      if(I == null)
      {
        I = new UCS4BSTRMarshaler(cookie);
      }
      return I;
		}
	}

  sealed partial class UCS4Marshaler: ICustomMarshaler
	{
	  static ICustomMarshaler I= null;
	  
	  public UCS4Marshaler(string cookie)
	  {
    }
    
    static Dictionary<IntPtr, object> bc= new Dictionary<IntPtr, object>();

    public unsafe object MarshalNativeToManaged(IntPtr pNativeData)
    {
      if(pNativeData != IntPtr.Zero)
      {
        // Scans for the 32-bit zero terminator. length counts bytes: "Hi" is two 4-byte units, so
        // length is 8.
        uint *uintnativeData = (uint *)(void*)pNativeData;
        
        while(*uintnativeData != 0)
        {
          ++uintnativeData;
        }
        int length = (int)((byte*)uintnativeData - (byte*)(void *)pNativeData);
        
        string text = new string((sbyte *)(void*)pNativeData, 0, length, System.Text.Encoding.UTF32);
        
        object target;
        if(bc.TryGetValue(pNativeData, out target))
        {
          if(target is System.Text.StringBuilder)
          {
            System.Text.StringBuilder builder = (System.Text.StringBuilder)target;
            builder.Length = 0;
            builder.Append(text);
          }
        }
        return text;
      }
      else
      {
        return null;
      }
    }

    public void CleanUpNativeData(IntPtr pNativeData)
    {
      if(pNativeData != IntPtr.Zero)
      {
        // As in UCS2Marshaler, only registered buffers are freed.
        if(bc.ContainsKey(pNativeData))
        {
          bc.Remove(pNativeData);
          Marshal.FreeCoTaskMem(pNativeData);
        }
      }
    }

    public void CleanUpManagedData(object managedObj)
    {
    }

    public int GetNativeDataSize()
    {
      return -1;
    }
    
		public static ICustomMarshaler GetInstance(string cookie)
		{
      if(I == null)
      {
        I = new UCS4Marshaler(cookie);
      }
      return I;
		}
	}

  /// <summary>
  /// Marshaler for zero-terminated wide strings. It forwards to UCS4Marshaler on Unix and MacOSX
  /// and to UCS2Marshaler elsewhere, and shares the first-cookie-wins singleton rule of
  /// BSTRMarshaler.
  /// </summary>
  public sealed class WSTRMarshaler: ICustomMarshaler
	{
	  static ICustomMarshaler instance = null;
	  
	  ICustomMarshaler inner;
		
		public WSTRMarshaler(string cookie)
		{
		  switch(Environment.OSVersion.Platform)
		  {
		    case PlatformID.Unix:
		    case PlatformID.MacOSX:
		      inner = UCS4Marshaler.GetInstance(cookie);
		      break;
		      
		    default:
		      inner = UCS2Marshaler.GetInstance(cookie);
		      break;
		  }
		}

    public IntPtr MarshalManagedToNative(object managedObj)
    {
      return inner.MarshalManagedToNative(managedObj);
    }

    public object MarshalNativeToManaged(IntPtr pNativeData)
    {
      return inner.MarshalNativeToManaged(pNativeData);
    }

    public void CleanUpNativeData(IntPtr pNativeData)
    {
      inner.CleanUpNativeData(pNativeData);
    }

    public void CleanUpManagedData(object managedObj)
    {
      inner.CleanUpManagedData(managedObj);
    }

    public int GetNativeDataSize()
    {
      return inner.GetNativeDataSize();
    }
    
		public static ICustomMarshaler GetInstance(string cookie)
		{
      if(instance == null)
      {
        instance = new WSTRMarshaler(cookie);
      }
      return instance;
		}
	}
}

namespace A
{
	/// <summary>
	/// COM-visible interface derived only from IUnknown, so it is called through its vtable and not
	/// through IDispatch; Z returns a BPC for a name.
	/// </summary>
	[Guid ("07C1737E-9D4C-4c73-8F73-4CCB37709C92")]
	[ComVisible(true)]
	[InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
  public interface CPC
  {
    BPC Z(string name);
  }

  /// <summary>
  /// Entry over a COM IStream. Child entries made by AB share that same stream without owning it.
  /// </summary>
  public class QPC : GPC, EPC
	{
	  readonly object   syncRoot = new object();
	  IStream  stream;
	  bool     ownsStream;
	  
	  public QPC(IStream source, string fileName, bool ownsSource): base(fileName)
	  {
	    stream     = source;
	    ownsStream = ownsSource;
	  }
	  
	  protected override void I(bool disposing)
	  {
	    // The COM reference is released only when owned. Nulling the field first makes a repeated
	    // call do nothing.
	    IStream current = stream;
	    
	    if(current != null)
	    {
	      stream = null;
	      
	      if(ownsStream)
	      {
	        Marshal.ReleaseComObject(current);
	      }
	    }
	  }
	  
	  public DPC AB(string name)
	  {
	    // The child path is this entry's full name joined with name; for example, C:\data\pack and
	    // a.txt give C:\data\pack\a.txt. Passing false keeps the child from releasing the shared
	    // stream.
	    return new XOC(stream, System.IO.Path.Combine(an.FullName, name), false);
	  }
	  
    public override bool FB
    {
      get
      {
        return true;
      }
    }
	}
	
  /// <summary>
  /// Same as QPC for a .NET Stream. Its children are IPC entries, and each IStream they hand out
  /// gets its own FPC cursor over this stream.
  /// </summary>
  public class RPC : GPC, EPC
	{
	  readonly object   syncRoot = new object();
	  Stream   stream;
	  bool     ownsStream;
	  
	  public RPC(Stream source, string fileName, bool ownsSource): base(fileName)
	  {
	    stream     = source;
	    ownsStream = ownsSource;
	  }
	  
	  protected override void I(bool disposing)
	  {
	    Stream current = stream;
	    
	    if(current != null)
	    {
	      stream = null;
	      
	      if(ownsStream)
	      {
	        current.Dispose();
	      }
	    }
	  }
	  
	  public DPC AB(string name)
	  {
	    // false leaves ownership with this entry, so disposing a child never disposes the shared
	    // stream.
	    return new IPC(stream, System.IO.Path.Combine(an.FullName, name), false);
	  }
	  
	  public override bool FB
    {
      get
      {
        return true;
      }
    }
	}

  sealed class AQC
  {
    internal static RuntimeTypeHandle I()
    {
      return typeof(IntPtr).TypeHandle;
    }
  }

  sealed class BQC
  {
    internal static nuint I(string[] items)
    {
      return (nuint)items.Length;
    }
  }

  sealed class CQC
  {
    internal static char[] I(int length)
    {
      return new char[length];
    }
  }

  sealed class DQC
  {
    internal static bool I(Guid left, Guid right)
    {
      return left == right;
    }
  }

  sealed class EQC
  {
    internal static Type[] I(int length)
    {
      return new Type[length];
    }
  }

  sealed class FQC
  {
    internal static object[] I(int length)
    {
      return new object[length];
    }
  }

  sealed class GQC
  {
    unsafe internal static IntPtr I(void * pointer)
    {
      return (IntPtr)pointer;
    }
  }

  sealed class IQC
  {
    internal static byte[] I(int length)
    {
      return new byte[length];
    }
  }

  /// <summary>
  /// A direct cast that throws InvalidCastException for a non-FileInfo value; OQC below uses "as"
  /// and returns null instead.
  /// </summary>
  sealed class KQC
  {
    internal static FileInfo I(object value)
    {
      return (FileInfo)value;
    }
  }

  sealed class LQC
  {
    internal static bool I(IntPtr left, IntPtr right)
    {
      return left != right;
    }
  }

  sealed class MQC
  {
    unsafe internal static void * I(IntPtr pointer)
    {
      return (void *)(IntPtr)pointer;
    }
  }

  sealed class OQC
  {
    internal static FileInfo I(object value)
    {
      return value as FileInfo;
    }
  }

  sealed class PQC
  {
    internal static nuint I(byte[] data)
    {
      return (nuint)data.Length;
    }
  }

  sealed class QQC
  {
    /// <summary>
    /// Resets every field of the caller's STATSTG to its default: zero, or null for the name.
    /// </summary>
    internal static void I(ref System.Runtime.InteropServices.ComTypes.STATSTG statistics)
    {
      statistics = default(System.Runtime.InteropServices.ComTypes.STATSTG);
    }
  }

  sealed class SQC
  {
    internal static OPC I(object value)
    {
      return value as OPC;
    }
  }

  sealed class TQC
  {
    internal static string I(object value)
    {
      return value as string;
    }
  }

  sealed class UPC
  {
    internal static Syromex.COM.IComObjectAlive I(object value)
    {
      return value as Syromex.COM.IComObjectAlive;
    }
  }

  sealed class UQC
  {
    internal static System.Text.StringBuilder I(object value)
    {
      return value as System.Text.StringBuilder;
    }
  }

  sealed class VPC
  {
    internal static IDisposable I(object value)
    {
      return value as IDisposable;
    }
  }

  sealed class VQC
  {
    internal static System.Text.StringBuilder I(object value)
    {
      return (System.Text.StringBuilder)value;
    }
  }

  sealed class WPC
  {
    internal static string I(string left, string right)
    {
      return left + right;
    }
  }

  sealed class WQC
  {
    internal static RuntimeTypeHandle I()
    {
      return typeof(ushort).TypeHandle;
    }
  }

  sealed class XPC
  {
    internal static System.EventHandler I(object value)
    {
      return (System.EventHandler)value;
    }
  }

  sealed class YPC
  {
    internal static System.Timers.Timer I(object value)
    {
      return (System.Timers.Timer)value;
    }
  }

  sealed class YQC
  {
    internal static RuntimeTypeHandle I()
    {
      return typeof(uint).TypeHandle;
    }
  }

  sealed class ZPC
  {
    internal static bool I(Guid left, Guid right)
    {
      return left != right;
    }
  }

  /// <summary>
  /// Static buffer shared process-wide; it is null until something assigns it.
  /// </summary>
  sealed class ARC
  {
    internal static byte[] I;
  }

	/// <summary>
	/// Dual interface, so clients can call it through the vtable or through IDispatch with the
	/// DispIds below.
	/// </summary>
	[Guid ("3C4C4614-EE1D-4db9-BC2D-A09746667975")]
	[ComVisible(true)]
	[InterfaceType (ComInterfaceType.InterfaceIsDual)]
  public interface COC
  {
		/// <summary>
		/// PreserveSig together with MarshalAs(Error) returns the HRESULT as an int instead of
		/// turning failure codes into exceptions.
		/// </summary>
		[DispId (1)]
    [MethodImpl (MethodImplOptions.PreserveSig)]
		[return: MarshalAs (UnmanagedType.Error)]
		int IsAlive ();

		[DispId (2)]
    [MethodImpl (MethodImplOptions.PreserveSig)]
		void Dispose ();
  }

	/// <summary>
	/// The implementations shown here ignore mode and return a fresh IStream view on each call.
	/// </summary>
	[Guid ("853B0356-7C37-4A8B-84C2-93B8B749E2D2")]
	[ComVisible(true)]
	[InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
  public interface DPC
  {
    IStream CB(int mode);
  }

	[Guid ("905BFB89-B8E7-4697-9D69-1E1550413A30")]
	[ComVisible(true)]
	[InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
  public interface BPC
  {
		/// <summary>
		/// The returned stream is marshaled as a plain interface pointer.
		/// </summary>
		[return: MarshalAs (UnmanagedType.Interface)]
    IStream BB(int mode);
  }

  /// <summary>
  /// Marker attribute with no data, allowed on classes, methods and the assembly.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Assembly)]
  public sealed class JPC: Attribute
  {
    public JPC()
    {
    }
  }
  
  /// <summary>
  /// Exposes a .NET Stream as a COM IStream and as KPC. Calls are serialized by syncRoot and use
  /// the stream's own position; for a private cursor over a shared stream, HPC and IPC pass in an
  /// FPC.
  /// </summary>
  public class PPC : ROC, IStream, KPC, UUK
  {
		protected Stream aw;
		/// <summary>
		/// The same stream cast to OPC, or null. When it is set, the pointer-based NB and OB go
		/// straight to it and skip the copy through a managed array.
		/// </summary>
		OPC nativeStream;
		bool   ownsStream;
    readonly object syncRoot = new object();

    public PPC(Stream stream) : this(stream, false)
    {
    }

    unsafe public PPC(Stream stream, bool ownsSource)
    {
      // TPC.I(838) supplies the parameter name for the exception.
      if(stream == null)
        throw new ArgumentNullException(TPC.I(838));
      
      aw = stream;
      nativeStream = SQC.I(stream);
      ownsStream = ownsSource;
    }

    public PPC(string path) : this(File.OpenRead(path), true)
    {
    }
    
    protected override void I(bool disposing)
    {
      // Both references are cleared before closing. The stream is closed only when owned, and a
      // second call finds aw null.
      nativeStream = null;
      
      Stream stream = aw;
      aw        = null;
      
      if(ownsStream)
      {
        if(stream != null)
        {
          stream.Close();
        }
      }
    }
    
    /// <summary>
    /// File.Create creates the file or truncates an existing one; HC below opens an existing file
    /// read-only. Both PPCs own their file.
    /// </summary>
    public static PPC CB(string path)
    {
      return new PPC(File.Create(path), true);
    }

    public static PPC HC(string path)
    {
      return new PPC(File.OpenRead(path), true);
    }
    
    /// <summary>
    /// Returns 0 for a null stream instead of throwing.
    /// </summary>
    public static long HC(KPC stream, long offset, System.IO.SeekOrigin origin)
    {
      return stream != null ? stream.PB(offset, origin): 0;
    }

    public void Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm)
    {
      // The out parameter must be assigned before throwing, as C# requires.
      ppstm = null;
      throw new NotSupportedException();
    }

    public void Commit(int grfCommitFlags)
    {
      // grfCommitFlags is ignored; committing just flushes the stream.
      lock(syncRoot)
        aw.Flush();
    }

    public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, nint pcbRead, nint pcbWritten)
    {
      lock(syncRoot)
      {
        // Reads from aw's current position in chunks of at most 4096 bytes. For example, cb 10000
        // gives 4096, 4096 and then 1808, and the loop stops early when a read returns 0. A cb of
        // 0 or less copies nothing and reports 0.
        int dwBufferSize = 4096;
        byte[]  pcbBuffer = new byte[dwBufferSize];
        long totalRead = 0;
        while(totalRead < cb)
        {
          int chunk = dwBufferSize;
          
          if(totalRead + chunk > cb)
          {
            chunk = (int)(cb - totalRead);
          }
          
          int read = NB(pcbBuffer, chunk);
          
          if(read == 0)
          {
            break;
          }
          
          // Passing IntPtr.Zero means the destination's own written count is not collected, so
          // totalRead is reported for both read and written.
          IntPtr cbWritten = IntPtr.Zero;
          pstm.Write(pcbBuffer, read, cbWritten);
          totalRead += read;
        }
        
        if(pcbRead != IntPtr.Zero)
        {
          // 64-bit writes match the ULARGE_INTEGER counters that IStream::CopyTo fills.
          Marshal.WriteInt64(pcbRead, totalRead);
        }
        
        if(pcbWritten != IntPtr.Zero)
        {
          Marshal.WriteInt64(pcbWritten, totalRead);
        }
      }
    }

    public Stream HC()
    {
      return aw;
    }

    /// <summary>
    /// LockRegion and UnlockRegion accept any range and do nothing.
    /// </summary>
    public void LockRegion(long libOffset, long cb, int dwLockType)
    {
    }

    unsafe public void Read(byte[] buffer, int length, IntPtr pcbRead)
    {
      lock(syncRoot)
      {
        // Fills buffer from index 0. pcbRead receives a 32-bit count, which is 0 at the end of the
        // stream.
        int read = aw.Read(buffer, 0, length);
        
        if(pcbRead != IntPtr.Zero)
        {
          *(int*)(void*)pcbRead = read;
        }
      }
    }

    public int NB(byte[] buffer, int count)
    {
      // The chunk reader that CopyTo uses; Monitor locks are reentrant, so calling it while CopyTo
      // holds syncRoot does not block.
      lock(syncRoot)
        return aw.Read(buffer, 0, count);
    }

    public void Revert()
    {
      throw new NotSupportedException();
    }

    unsafe public void Seek(long offset, int origin, IntPtr plibNewPosition)
    {
      // Values 0 to 2 map to SeekOrigin; a larger origin is ignored and plibNewPosition is left
      // untouched.
      if((SeekOrigin)origin <= SeekOrigin.End)
      {
        lock(syncRoot)
        {
          long position = aw.Seek(offset, (System.IO.SeekOrigin)origin);
          
          if(plibNewPosition != IntPtr.Zero)
          {
            *(long*)(void*)plibNewPosition = position;
          }
        }
      }
    }

    public void SetSize(long value)
    {
      lock(syncRoot)
        aw.SetLength(value);
    }

    unsafe public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
    {
      // Only type, cbSize and grfLocksSupported are filled. pwcsName stays null, and grfStatFlag
      // is not used.
      pstatstg = default(System.Runtime.InteropServices.ComTypes.STATSTG);
      
      pstatstg.type            = (int)System.Runtime.InteropServices.ComTypes.STGTY.STGTY_STREAM;
      pstatstg.cbSize          = aw.Length;
      pstatstg.grfLocksSupported = (int)System.Runtime.InteropServices.ComTypes.LOCKTYPE.LOCK_EXCLUSIVE;
    }

    public void UnlockRegion(long libOffset, long cb, int dwLockType)
    {
    }

    unsafe public void Write(byte[] buffer, int length, IntPtr pcbWritten)
    {
      lock(syncRoot)
      {
        aw.Write(buffer, 0, length);
        
        // length is reported as written because Stream.Write writes every byte or throws.
        if(pcbWritten != IntPtr.Zero)
        {
          *(int*)(void*)pcbWritten = length;
        }
      }
    }

    public int NB(System.IntPtr destination, int count)
    {
      lock(syncRoot)
      {
        if(nativeStream != null)
        {
          return nativeStream.NB(destination, count);
        }
        else
        {
          // The fallback allocates count bytes on every call and copies only the l bytes actually
          // read. For example, count 4096 with 100 bytes left copies 100 and returns 100.
          byte[] buffer = new byte[count];
          int l = aw.Read(buffer, 0, count);
          Marshal.Copy(buffer, 0, destination, l);
          
          return l;
        }
      }
    }

    public int OB(System.IntPtr source, int count)
    {
      lock(syncRoot)
      {
        if(nativeStream != null)
        {
          return nativeStream.OB(source, count);
        }
        else
        {
          // Copies count bytes from native memory into a new array, writes them, and returns
          // count.
          byte[] buffer = new byte[count];
          Marshal.Copy(source, buffer, 0, count);
          aw.Write(buffer, 0, count);
          
          return count;
        }
      }
    }

    public long PB(long offset, System.IO.SeekOrigin origin)
    {
      // An origin past End returns aw.Position without seeking or taking the lock.
      if(origin <= SeekOrigin.End)
      {
        lock(syncRoot)
        {
          return aw.Seek(offset, origin);
        }
      }
      else
      {
        return aw.Position;
      }
    }

    public KPC RB()
    {
      throw new NotSupportedException();
    }
    
    /// <summary>
    /// LB and MB hand the wrapped stream to WUK.
    /// </summary>
    public VUK LB
    {
      get
      {
        return WUK.I(aw);
      }
    }
    
    public event ProgressChangedEventHandler MB
    {
      add
      {
        WUK.I(aw, value);
      }
      
      remove
      {
        WUK.Z(aw, value);
      }
    }
  }
}
