/*
 * Declares the single Report method that EventLog implements, which returns success.
 */
using TALBEZO.AS.Common.TraceLog;
using TALBEZO.AS.Common.TalbezoUtil;

namespace TALBEZO.AS.Common.Alert
{
    internal interface IReport
    {
        bool Report();
    }
}
