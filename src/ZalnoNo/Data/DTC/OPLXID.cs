/*
 * Holds a transaction id in managed form: format id, the two branch lengths, and their bytes in
 * Data, gtrid first.
 */
namespace ZalnoNo.Data.DTC
{
	public class OPLXID
	{
		public readonly int FormatId, GtridLength, BqualLength;
		public readonly byte[] Data;

		public OPLXID(int formatId, int gtridLength, int bqualLength, byte[] data)
		{
			FormatId = formatId;
			GtridLength = gtridLength;
			BqualLength = bqualLength;
			Data = data;
		}
	}
}
