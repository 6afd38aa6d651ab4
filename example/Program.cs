// Stand-in for the transaction manager (Main) and the data provider (its XASwitch).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalnoNo.Data.DTC;
using ZalnoNo.Data.SQLServer;
using ZalnoNo.Data.Support.SQLServer;

public unsafe class Program : XASwitch
{
	/// <summary>
	/// Maps each prepared xid, keyed by its Show text, to the xid itself. xa_prepare adds to it,
	/// Done removes from it, and xa_recover reads it. An equal xid prepared twice keeps one entry.
	/// </summary>
	Dictionary<string, OPLXID> prepared = new Dictionary<string, OPLXID>();

	/// <summary>
	/// Writes the format id, then the gtrid bytes and the bqual bytes as hyphenated hex. For
	/// example, format 2 with gtrid 2 over C1 C2 D1 D2 D3 gives "2 C1-C2 D1-D2-D3".
	/// </summary>
	static string Show(OPLXID x) => $"{x.FormatId} {BitConverter.ToString(x.Data, 0, x.GtridLength)} {BitConverter.ToString(x.Data, x.GtridLength, x.BqualLength)}";

	/// <summary>
	/// Prints the call and returns 0, the XA success code. The tests override it to record calls
	/// and return other codes.
	/// </summary>
	protected virtual int Log(string call, int rmid, int flags, OPLXID xid = null)
	{
		Console.WriteLine($"{call} rmid {rmid} flags {flags} {(xid == null ? "" : Show(xid))}");
		return 0;
	}

	int Done(string call, OPLXID xid, int rmid, int flags)
	{
		// Remove does nothing for a missing key, so xa_forget after xa_rollback of the same xid
		// succeeds.
		prepared.Remove(Show(xid));
		return Log(call, rmid, flags, xid);
	}

	public int xa_open(string xa_info, int rmid, int flags) => Log("xa_open " + xa_info, rmid, flags);
	public int xa_close(string xa_info, int rmid, int flags) => Log("xa_close " + xa_info, rmid, flags);
	public int xa_start(OPLXID xid, int rmid, int flags) => Log("xa_start", rmid, flags, xid);
	public int xa_end(OPLXID xid, int rmid, int flags) => Log("xa_end", rmid, flags, xid);
	/// <summary>
	/// The assignment stores the xid and also passes it on to Log.
	/// </summary>
	public int xa_prepare(OPLXID xid, int rmid, int flags) => Log("xa_prepare", rmid, flags, prepared[Show(xid)] = xid);
	public int xa_commit(OPLXID xid, int rmid, int flags) => Done("xa_commit", xid, rmid, flags);
	public int xa_rollback(OPLXID xid, int rmid, int flags) => Done("xa_rollback", xid, rmid, flags);
	public int xa_forget(OPLXID xid, int rmid, int flags) => Done("xa_forget", xid, rmid, flags);

	public virtual int xa_recover(ref OPLXID[] xids, int count, int rmid, int flags)
	{
		xids = prepared.Values.Take(count).ToArray();
		// Log returns 0 here, so the result is the number of xids handed back.
		return Log("xa_recover", rmid, flags) + xids.Length;
	}

	protected static xid_t Xid(int formatID, int gtrid, params byte[] data)
	{
		// The bytes after the first gtrid make up bqual. For example, Xid(1, 4, six bytes) gives
		// gtrid 4 and bqual 2.
		var x = new xid_t { formatID = formatID, gtrid_length = gtrid, bqual_length = data.Length - gtrid };
		for (int i = 0; i < data.Length; i++)
			x.data[i] = data[i];
		return x;
	}

	static void Print(int code) => Console.WriteLine("  returned " + code);

	static void Main()
	{
		XAProvider.xasw = new Program();
		var a = Xid(1, 4, 0xA1, 0xA2, 0xA3, 0xA4, 0xB1, 0xB2);
		var b = Xid(2, 2, 0xC1, 0xC2, 0xD1, 0xD2, 0xD3);
		// p is pinned room for four recovered xids, and info is a NUL-terminated ASCII string.
		fixed (xid_t* p = new xid_t[4])
		fixed (byte* info = Encoding.ASCII.GetBytes("db=example\0"))
		{
			Print(Module.XaOpen((sbyte*)info, 1, 0));
			foreach (var x in new[] { &a, &b })
			{
				Print(Module.XaStart(x, 1, 0));
				Print(Module.XaEnd(x, 1, 0));
				Print(Module.XaPrepare(x, 1, 0));
			}
			// Both a and b are prepared by now, so n is 2.
			int n = Module.XaRecover(p, 4, 1, 0);
			Print(n);
			for (int i = 0; i < n; i++)
				Console.WriteLine("  read back " + Show(Module.ToOplXid(p + i)));
			Print(Module.XaCommit(&a, 1, 0));
			Print(Module.XaRollback(&b, 1, 0));
			// a and b are already gone from prepared, so the next recover returns 0.
			Print(Module.XaForget(&b, 1, 0));
			Print(Module.XaRecover(p, 4, 1, 0));
			Print(Module.XaClose((sbyte*)info, 1, 0));
		}
	}
}
