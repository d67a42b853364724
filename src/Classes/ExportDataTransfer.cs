/*
 * Declares two callback signatures: one reports an error text with its exception, the other a
 * movement record.
 */
using System;

namespace AnvizT50SDKWrapper
{
    public delegate void ErrorReceivedEventHandler(object sender, string error, Exception occurredException);
    public delegate void NewMovimentEventHandler(object sender, string DeviceID, string enrollNumber, string status, DateTime movementDate);
}
