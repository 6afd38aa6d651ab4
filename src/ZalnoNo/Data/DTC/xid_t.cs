/*
 * The native xid: three ints and 128 data bytes, 140 bytes in all.
 */
namespace ZalnoNo.Data.DTC
{
	public unsafe struct xid_t
	{
		public int formatID;
		public int gtrid_length;
		public int bqual_length;
		public fixed byte data[128];
	}
}
