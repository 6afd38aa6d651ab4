/*
 * Exercises Module's native entry points with this subclass installed as the switch. Log is
 * overridden to append each call's name, rmid and flags to calls, keep the last xid in got, and
 * return ret. Each test can then check what Module passed on and that the switch's code comes
 * back. xa_recover is overridden to hand back a fixed three-entry array.
 */
using System.Text;
using Xunit;
using ZalnoNo.Data.DTC;
using ZalnoNo.Data.Support.SQLServer;

// The example's switch, recording what Module hands on and returning ret.
public unsafe class ModuleTests : Program
{
	string calls;
	OPLXID got, recovered;
	int ret = 7;

	/// <summary>
	/// Matches the shape of Module's branch calls, so each one can be bound by name through
	/// reflection.
	/// </summary>
	delegate int Branch(xid_t* xid, int rmid, int flags);

	public ModuleTests()
	{
		// xUnit builds a new instance for each test, so every test installs fresh fields.
		XAProvider.xasw = this;
	}

	protected override int Log(string call, int rmid, int flags, OPLXID xid = null)
	{
		(calls, got) = (calls + $"{call} {rmid} {flags};", xid);
		return ret;
	}

	public override int xa_recover(ref OPLXID[] xids, int count, int rmid, int flags)
	{
		xids = new[] { got, got, recovered };
		return ret;
	}

	[Fact]
	public void OpenAndCloseHandOnInfo()
	{
		// The expected call text shows that only the text before the NUL is passed on.
		fixed (byte* s = Encoding.ASCII.GetBytes("db=x\0y"))
		{
			Assert.Equal(7, Module.XaOpen((sbyte*)s, 3, 5));
			Assert.Equal(7, Module.XaClose((sbyte*)s, 4, 6));
		}
		Assert.Equal("xa_open db=x 3 5;xa_close db=x 4 6;", calls);
	}

	[Theory]
	[InlineData("XaStart")]
	[InlineData("XaEnd")]
	[InlineData("XaPrepare")]
	[InlineData("XaCommit")]
	[InlineData("XaRollback")]
	[InlineData("XaForget")]
	public void BranchCallsHandOnXid(string name)
	{
		var x = Xid(9, 3, 0, 1, 2, 3, 4);
		// This byte lies past gtrid plus bqual, so the expected Data shows that only those five
		// bytes are copied.
		x.data[5] = 5;
		Assert.Equal(7, ((Branch)typeof(Module).GetMethod(name).CreateDelegate(typeof(Branch)))(&x, 3, 5));
		// With underscores removed, "xa_start" compares equal to the lowercased "XaStart".
		Assert.Equal((name.ToLower() + " 3 5;", 9, 3, 2), (calls.Replace("_", ""), got.FormatId, got.GtridLength, got.BqualLength));
		Assert.Equal(new byte[] { 0, 1, 2, 3, 4 }, got.Data);
	}

	[Fact]
	public void RecoverWritesEach140BytesApart()
	{
		(ret, got, recovered) = (3, new OPLXID(1, 1, 1, new byte[2]), new OPLXID(4, 2, 1, new byte[] { 50, 60, 70 }));
		var xs = new xid_t[3];
		// This byte stays 4, which shows that only bqual plus gtrid bytes are written.
		xs[2].data[3] = 4;
		fixed (xid_t* p = xs)
			Assert.Equal(3, Module.XaRecover(p, 3, 0, 0));
		var e = xs[2];
		Assert.Equal((4, 2, 1), (e.formatID, e.gtrid_length, e.bqual_length));
		Assert.Equal(new byte[] { 50, 60, 70, 4 }, new[] { e.data[0], e.data[1], e.data[2], e.data[3] });
	}

	[Fact]
	public void NothingToRecoverAndEmptyXid()
	{
		var x = Xid(8, 0);
		Module.XaStart(&x, 0, 0);
		Assert.Empty(got.Data);
		// Zero and negative switch codes both come back unchanged, even though the switch's array
		// holds three entries.
		foreach (var code in new[] { 0, -3 })
		{
			ret = code;
			Assert.Equal(code, Module.XaRecover(&x, 1, 0, 0));
		}
		Assert.Equal(8, x.formatID);
	}
}
