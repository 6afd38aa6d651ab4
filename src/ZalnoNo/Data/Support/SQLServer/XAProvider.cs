/*
 * Holds the process-wide XASwitch through which Module forwards each XA call.
 */
using ZalnoNo.Data;
using ZalnoNo.Data.SQLServer;
using ZalnoNo.Data.DTC;

namespace ZalnoNo.Data.Support.SQLServer
{
	public class XAProvider
	{
		public static XASwitch xasw;

		public XAProvider()
		{
		}
	}
}
