/*
 * The public Get methods drain the lazy Enumerate iterators into lists. The Enumerate methods pick
 * a parent resource from the caches and hand it to EnumerateLan. EnumerateLan runs the native
 * enumeration below that parent, yields one item per entry, and records domain and server entries
 * as it goes. OpenNetHoodEnum opens each enumeration and swaps in a fresh 128 KB buffer for that
 * node. EnumerateComputers runs the domain pass itself when none has run, but EnumerateShares
 * yields nothing unless an earlier computer pass has recorded the computer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Priritix.Interop;
using Priritix.Logging;

namespace Priritix.Undelete.UI.DataInterface
{
  /// <summary>
  /// Walks the Windows network neighbourhood (provider, then domains, then computers, then shares)
  /// and caches each domain and computer by name, because the computer and share lookups need those
  /// cached records as parents. The native buffers it allocates are kept until the same node is
  /// enumerated again, or until Dispose.
  /// </summary>
  public class NetHoodEnumerator : IDisposable
  {
    /// <summary>
    /// Domain resources keyed by display name, which is the remote name with any leading double
    /// backslash removed. Filled by EnumerateLan and read by EnumerateComputers.
    /// </summary>
    private readonly Dictionary<string, NetHoodNativeMethods.NETRESOURCE> _domainResourceDict;
    /// <summary>
    /// Server resources keyed by the same stripped display name. Filled by EnumerateLan and read by
    /// EnumerateShares.
    /// </summary>
    private readonly Dictionary<string, NetHoodNativeMethods.NETRESOURCE> _computerResourceDict;
    /// <summary>
    /// Buffers for computer enumerations, keyed by the parent domain's remoteName. There is one per
    /// domain, freed when that domain is enumerated again or at Dispose.
    /// </summary>
    private readonly Dictionary<string, IntPtr> _computerBufferDict;
    /// <summary>
    /// Buffers for share enumerations, keyed by the parent computer's remoteName as returned,
    /// leading backslashes included.
    /// </summary>
    private readonly Dictionary<string, IntPtr> _shareBufferDict;

    /// <summary>
    /// Set by EnumerateLan when it meets the network entry of the Microsoft provider. It stays null
    /// until then, which is what InitNetworkProvider tests.
    /// </summary>
    private NetHoodNativeMethods.NETRESOURCE _providerResource;
    private IntPtr _providerBufferPointer;
    /// <summary>
    /// Non-zero once a domain enumeration has opened. EnumerateComputers and EnumerateShares use it
    /// as the sign that domains were listed.
    /// </summary>
    private IntPtr _domainBufferPointer;

    public NetHoodEnumerator()
    {
      _domainResourceDict = new Dictionary<string, NetHoodNativeMethods.NETRESOURCE>();
      _computerResourceDict = new Dictionary<string, NetHoodNativeMethods.NETRESOURCE>();
      _computerBufferDict = new Dictionary<string, IntPtr>();
      _shareBufferDict = new Dictionary<string, IntPtr>();
      _domainBufferPointer = IntPtr.Zero;
      _providerBufferPointer = IntPtr.Zero;
    }

    /// <summary>
    /// Runs the whole domain enumeration at once, so the domain cache is complete when this
    /// returns.
    /// </summary>
    public List<FileSystemItem> GetDomains()
    {
      List<FileSystemItem> domains = new List<FileSystemItem>();
      foreach (FileSystemItem item in EnumerateDomains())
      {
        domains.Add(item);
      }
      return domains;
    }

    public List<FileSystemItem> GetComputers(string domainName)
    {
      List<FileSystemItem> computers = new List<FileSystemItem>();
      foreach (FileSystemItem item in EnumerateComputers(domainName))
      {
        computers.Add(item);
      }
      return computers;
    }

    public List<FileSystemItem> GetShares(string path)
    {
      List<FileSystemItem> shares = new List<FileSystemItem>();
      foreach (FileSystemItem item in EnumerateShares(path))
      {
        shares.Add(item);
      }
      return shares;
    }

    /// <summary>
    /// Lazy: nothing, not even the provider lookup, runs until the caller starts iterating.
    /// </summary>
    public IEnumerable<FileSystemItem> EnumerateDomains()
    {
      InitNetworkProvider();
      foreach(FileSystemItem item in EnumerateLan(FileSystemObjectType.Domain, _providerResource))
      {
        yield return item;
      }
    }

    public IEnumerable<FileSystemItem> EnumerateComputers(string domainName)
    {
      //make sure the domain list is present
      if (_domainBufferPointer == IntPtr.Zero)
      {
        // GetDomains is used rather than a partial iteration, so every domain is cached before the
        // lookup below.
        GetDomains();
      }

      // The lookup uses the default case-sensitive string comparer, and a name the domain pass did
      // not record yields nothing rather than throwing.
      if (_domainResourceDict.ContainsKey(domainName))
      {
        NetHoodNativeMethods.NETRESOURCE domainResource = _domainResourceDict[domainName];
        foreach (FileSystemItem item in EnumerateLan(FileSystemObjectType.Computer, domainResource))
        {
          yield return item;
        }
      }
    }

    public IEnumerable<FileSystemItem> EnumerateShares(string computer)
    {
      // The name must be the stripped form recorded by an earlier computer pass. No other call
      // here fills that cache.
      if (_domainBufferPointer != IntPtr.Zero)
      {
        if (_computerResourceDict.ContainsKey(computer))
        {
          NetHoodNativeMethods.NETRESOURCE computerResource = _computerResourceDict[computer];
          foreach (FileSystemItem item in EnumerateLan(FileSystemObjectType.NetworkShare, computerResource))
          {
            yield return item;
          }
        }
      }
    }

    private void InitNetworkProvider()
    {
      // Once a provider resource is recorded, later calls skip the native enumeration.
      if (_providerResource != null)
      {
        return;
      }

      // A null parent opens the top level. Only the first yielded item is taken; leaving the
      // foreach disposes the iterator, which runs EnumerateLan's finally and closes the handle.
      // The effect kept is _providerResource being set.
      foreach (FileSystemItem item in EnumerateLan(FileSystemObjectType.NetworkProvider, null))
      {
        break;
      }
    }

    private IEnumerable<FileSystemItem> EnumerateLan(FileSystemObjectType desiredNodeType, NetHoodNativeMethods.NETRESOURCE netResource)
    {
      // Must equal the allocation in OpenNetHoodEnum, since the native call is told the buffer
      // holds this many bytes.
      int buffSize = 128 * 1024;
      IntPtr enumHandle;
      IntPtr bufferHandle;
      bool hasEnumHandle = OpenNetHoodEnum(desiredNodeType, netResource, out bufferHandle, out enumHandle);
      if (hasEnumHandle)
      {
        try
        {
          // -1 asks for as many entries as fit. Because it is passed by ref, it comes back as the
          // count actually written, which bounds the for loop.
          int numItems = -1;
          NetHoodNativeMethods.ResourceDisplayType resourceType;
          while (true)
          {
            // Any code other than success, including the end-of-list code, ends the while loop.
            SystemErrorCode err = (SystemErrorCode)NetHoodNativeMethods.WNetEnumResource(enumHandle, ref numItems, bufferHandle, ref buffSize);
            if (err == SystemErrorCode.None)
            {
              for (int i = 0; i < numItems; ++i)
              {
                // Entries sit back to back in the buffer, so entry 2 starts at base + 2 *
                // NetResourceSize.
                IntPtr pOffset = new IntPtr(bufferHandle.ToInt64() + (NetHoodNativeMethods.NetResourceSize * i));
                // The parameter variable is reused here after OpenNetHoodEnum has already consumed
                // the parent.
                netResource = (NetHoodNativeMethods.NETRESOURCE)Marshal.PtrToStructure(pOffset, NetHoodNativeMethods.NetResourceType);
                resourceType = (NetHoodNativeMethods.ResourceDisplayType)netResource.dwDisplayType;

                if (resourceType == NetHoodNativeMethods.ResourceDisplayType.Network)
                {
                  // Network entries from other providers are skipped.
                  if (netResource.provider != NetHoodNativeMethods.MicrosoftNetworkProvider)
                  {
                    continue;
                  }
                  _providerResource = netResource;
                  yield return new FileSystemItem(netResource.remoteName, desiredNodeType);
                  // The break leaves only the for loop; the while loop then asks WNetEnumResource
                  // for another batch.
                  break;
                }
                else
                {
                
                  // "\\SERVER" becomes "SERVER", and a name without the prefix is kept as it is.
                  string name = netResource.remoteName.StartsWith(@"\\") ? netResource.remoteName.Substring(2) : netResource.remoteName;
                  FileSystemItem item = new FileSystemItem(name, desiredNodeType);
                  if (resourceType == NetHoodNativeMethods.ResourceDisplayType.Domain)
                  {
                    // Indexer assignment is used, so a duplicate name keeps the last entry seen.
                    _domainResourceDict[item.Name] = netResource;
                  }
                  else if (resourceType == NetHoodNativeMethods.ResourceDisplayType.Server)
                  {
                    _computerResourceDict[item.Name] = netResource;
                  }
                  yield return item;
                }
              }
            }
            else
            {
              break;
            }       
          }
        }
        finally
        {
          // The enumeration handle is closed when the loop ends or the caller stops iterating.
          NetHoodNativeMethods.WNetCloseEnum(enumHandle);
        }
      }
    }

    /// <summary>
    /// Returns false with a zero buffer when the native open fails, and EnumerateLan then yields
    /// nothing. On success the enumeration handle must be closed by the caller.
    /// </summary>
    private bool OpenNetHoodEnum(FileSystemObjectType desiredNodeType, NetHoodNativeMethods.NETRESOURCE parentResource, out IntPtr bufferHandle, out IntPtr enumHandle)
    {
      bufferHandle = IntPtr.Zero;
      int result = NetHoodNativeMethods.WNetOpenEnum(
          2u,
          0u,
          0u,
          parentResource,
          out enumHandle);

      if (result != 0)
      {
        LogHelper.Log(LogLevel.Info, "No network items found for: " + (parentResource == null ? null : parentResource.remoteName) + " Error Code: " + result);
        return false;
      }

      try
      {
        // 131072 bytes, matching buffSize in EnumerateLan. The buffer outlives the enumeration and
        // belongs to the field or dictionary entry set below.
        bufferHandle = Marshal.AllocHGlobal((128*1024));
        IntPtr oldBufferHandle;
        // A buffer recorded by an earlier enumeration of the same node is freed before it is
        // replaced.
        switch(desiredNodeType)
        {
          case FileSystemObjectType.NetworkProvider:
            ReleaseMemory(_providerBufferPointer, desiredNodeType);
            _providerBufferPointer = bufferHandle;
            break;
          case FileSystemObjectType.Domain:
            ReleaseMemory(_domainBufferPointer, desiredNodeType);
            _domainBufferPointer = bufferHandle;
            break;
          case FileSystemObjectType.Computer:
            // The key is the parent's remoteName.
            if (_computerBufferDict.TryGetValue(parentResource.remoteName, out oldBufferHandle)) ReleaseMemory(oldBufferHandle, desiredNodeType);
            _computerBufferDict[parentResource.remoteName] = bufferHandle;
            break;
          case FileSystemObjectType.NetworkShare:
            if (_shareBufferDict.TryGetValue(parentResource.remoteName, out oldBufferHandle)) ReleaseMemory(oldBufferHandle, desiredNodeType);
            _shareBufferDict[parentResource.remoteName] = bufferHandle;
            break;
        }
      }
      catch (Exception ex)
      {
        // Exceptions here are logged and reported as false, so the caller yields nothing.
        LogHelper.Log(ex, "Failed to enumerate network neighborhood. Node Type: " + desiredNodeType);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Frees every recorded buffer and zeroes the pointers, so a second call has nothing left to
    /// free.
    /// </summary>
    public void Dispose()
    {
      //release all allocated memory
      foreach (IntPtr bufferHandle in _shareBufferDict.Values)
      {
        ReleaseMemory(bufferHandle, FileSystemObjectType.NetworkShare);
      }
      foreach (IntPtr bufferHandle in _computerBufferDict.Values)
      {
        ReleaseMemory(bufferHandle, FileSystemObjectType.Computer);
      }
      ReleaseMemory(_domainBufferPointer, FileSystemObjectType.Domain);
      ReleaseMemory(_providerBufferPointer, FileSystemObjectType.NetworkProvider);

      _domainBufferPointer = IntPtr.Zero;
      _providerBufferPointer = IntPtr.Zero;
      _domainResourceDict.Clear();
      _computerBufferDict.Clear();
      _shareBufferDict.Clear();
    }

    /// <summary>
    /// A zero pointer is skipped, so unset fields pass through. Failures to free are logged rather
    /// than thrown.
    /// </summary>
    private void ReleaseMemory(IntPtr bufferHandle, FileSystemObjectType nodeType)
    {
      if (bufferHandle == IntPtr.Zero)
      {
        return;
      }
      try
      {
        Marshal.FreeHGlobal(bufferHandle);
      }
      catch (Exception ex)
      {
        LogHelper.Log(ex, "Failed to release memory allocated for network neightborhood enumeration. Node Type: " + nodeType);
      }
    }

    /// <summary>
    /// Calls to this method are compiled only when DEBUG is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    private void WriteDebugInfo(NetHoodNativeMethods.NETRESOURCE netResource)
    {
      string message = "Network Neighborhood Item:" + Environment.NewLine +
          "        Local:    " + netResource.localName + Environment.NewLine +
          "        Remote:   " + netResource.remoteName + Environment.NewLine +
          "        Provider: " + netResource.provider + Environment.NewLine +
          "        Comment:  " + netResource.comment + Environment.NewLine +
          "        Display:  " + netResource.dwDisplayType + Environment.NewLine +
          "        Type:     " + netResource.dwType + Environment.NewLine +
          "        Sever:    " + ((NetHoodNativeMethods.ResourceDisplayType)netResource.dwDisplayType) + Environment.NewLine +
          "        Usage:    " + netResource.dwUsage + Environment.NewLine;
    }
  }
}
