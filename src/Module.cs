/*
 * Bridges native XA resource-manager calls to the managed XASwitch held in XAProvider.xasw,
 * passing rmid and flags through unchanged. Transaction ids arrive as xid_t structures and are
 * rebuilt as OPLXID by ToOplXid. XaRecover goes the other way, using CopyToXid to write the
 * returned ids into the caller's array. xasw is shared static state and must be assigned before
 * any of these calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

using ZalnoNo.Data.DTC;

internal class Module
{

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeHelper(void* buffer, uint length, void* context);

	public unsafe static int XaOpen(sbyte* xa_info, int rmid, int flags)
	{
		// xa_info is read as a null-terminated ANSI string before it is forwarded.
		return ZalnoNo.Data.Support.SQLServer.XAProvider.xasw.xa_open(new string(xa_info), rmid, flags);
	}

	public unsafe static int XaClose(sbyte* xa_info, int rmid, int flags)
	{
		return ZalnoNo.Data.Support.SQLServer.XAProvider.xasw.xa_close(new string(xa_info), rmid, flags);
	}

	public unsafe static int XaStart(xid_t* xid, int rmid, int flags)
	{
		OPLXID xiD = ToOplXid(xid);

		return ZalnoNo.Data.Support.SQLServer.XAProvider.xasw.xa_start(xiD, rmid, flags);
	}

	public unsafe static int XaEnd(xid_t* xid, int rmid, int flags)
	{
		OPLXID xiD = ToOplXid(xid);

		return ZalnoNo.Data.Support.SQLServer.XAProvider.xasw.xa_end(xiD, rmid, flags);
	}

	public unsafe static int XaRollback(xid_t* xid, int rmid, int flags)
	{
		OPLXID xiD = ToOplXid(xid);

		return ZalnoNo.Data.Support.SQLServer.XAProvider.xasw.xa_rollback(xiD, rmid, flags);
	}

	public unsafe static int XaPrepare(xid_t* xid, int rmid, int flags)
	{
		OPLXID xiD = ToOplXid(xid);

		return ZalnoNo.Data.Support.SQLServer.XAProvider.xasw.xa_prepare(xiD, rmid, flags);
	}

	public unsafe static int XaCommit(xid_t* xid, int rmid, int flags)
	{
		OPLXID xiD = ToOplXid(xid);

		return ZalnoNo.Data.Support.SQLServer.XAProvider.xasw.xa_commit(xiD, rmid, flags);
	}

	public unsafe static int XaRecover(xid_t* xids, int count, int rmid, int flags)
	{
		OPLXID[] xIDs = null;
		int ret;
		int i;
		xid_t* xid;

		// xa_recover fills xIDs and returns the number of ids found; a non-positive result is
		// passed back untouched.
		ret = ZalnoNo.Data.Support.SQLServer.XAProvider.xasw.xa_recover(ref xIDs, count, rmid, flags);
		if (ret <= 0)
		{
			return ret;
		}

		i = 0;
		if (i < ret)
		{
			xid = xids;
			do
			{
				// Each OPLXID goes into the next xid_t slot, so the caller's array needs room for
				// ret entries; with ret = 3, slots 0, 1 and 2 are written.
				CopyToXid(xIDs[i], xid);
				i += 1;
				xid += 1;
			}
			while (i < ret);
		}
		return ret;
	}

	public unsafe static int XaForget(xid_t* xid, int rmid, int flags)
	{
		OPLXID xiD = ToOplXid(xid);

		return ZalnoNo.Data.Support.SQLServer.XAProvider.xasw.xa_forget(xiD, rmid, flags);
	}

	public unsafe static OPLXID ToOplXid(xid_t* xid)
	{
		byte[] arr;
		// Layout: formatID at byte 0, gtrid length at byte 4, bqual length at byte 8, and data
		// from byte 12. For example, lengths 6 and 4 mean 10 data bytes are copied.
		int num = *((int*)xid + 1) + *((int*)xid + 2);

		arr = new byte[num];
		if (num != 0)
		{
			IntPtr intPtr = new IntPtr((byte*)xid + 12);
			Marshal.Copy(intPtr, arr, 0, num);
		}
		return new OPLXID(*(int*)xid, *((int*)xid + 1), *((int*)xid + 2), arr);
	}

	public unsafe static void CopyToXid(OPLXID oplXID, xid_t* xid)
	{
		*(int*)xid = oplXID.FormatId;
		*((int*)xid + 1) = oplXID.GtridLength;
		*((int*)xid + 2) = oplXID.BqualLength;

		int num = oplXID.GtridLength + oplXID.BqualLength;
		IntPtr intPtr = new IntPtr((byte*)xid + 12);

		// Only gtrid plus bqual bytes are written after the 12-byte header.
		Marshal.Copy(oplXID.Data, 0, intPtr, num);

	}
}
