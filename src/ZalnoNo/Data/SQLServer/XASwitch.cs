/*
 * Declares the XA calls a data provider implements. Open and close take an info string, and the
 * branch calls take an OPLXID. xa_recover hands back an array by ref, with count as the most
 * entries asked for.
 */
using ZalnoNo.Data.DTC;

namespace ZalnoNo.Data.SQLServer
{
	// The data provider's XA switch: each member returns the XA code.
	public interface XASwitch
	{
		int xa_open(string xa_info, int rmid, int flags);
		int xa_close(string xa_info, int rmid, int flags);
		int xa_start(OPLXID xid, int rmid, int flags);
		int xa_end(OPLXID xid, int rmid, int flags);
		int xa_rollback(OPLXID xid, int rmid, int flags);
		int xa_prepare(OPLXID xid, int rmid, int flags);
		int xa_commit(OPLXID xid, int rmid, int flags);
		int xa_forget(OPLXID xid, int rmid, int flags);
		int xa_recover(ref OPLXID[] xids, int count, int rmid, int flags);
	}
}
