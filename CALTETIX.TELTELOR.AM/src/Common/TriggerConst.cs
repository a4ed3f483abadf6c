/*
 * Builds the registry key paths for event-trigger reporting by appending fixed segments to
 * AMCommVar.NVBASERegKeyRoot, and looks up localized error text from the AM resources.
 */
namespace CALTETIX.TELTELOR.AM.Common
{
    class TriggerConst
    {
        /// <summary>
        /// Static initializers run in textual order, so EventTriggerReport must stay above the
        /// fields built from it. Otherwise they would concatenate a null and hold only their own
        /// suffix.
        /// </summary>
        public readonly static string EventTriggerReport = AMCommVar.NVBASERegKeyRoot + @"\AlertViewer\ReportTable\EventTriggerReport";
        public readonly static string ReportSetting = EventTriggerReport + @"\ReportSetting";
        public readonly static string MailBaseSetting = ReportSetting + @"\Mail";
        public readonly static string MSTeamsBaseSetting = ReportSetting + @"\MS Teams";
        public readonly static string EventSetting = EventTriggerReport + @"\EventSetting";
        public const string MailReportID = "Mail";
        /// <summary>
        /// Both IDs equal the last segments of MailBaseSetting and MSTeamsBaseSetting.
        /// </summary>
        public const string MSTeamsReportID = "MS Teams";
    }
    /// <summary>
    /// エラーメッセージを返却します。
    /// </summary>
    public class ErrorMessage
    {
        internal static string GetErrorMessage(string errorMsg)
        {
            return Resources.AM.ResourceManager.GetString(errorMsg, Resources.AM.Culture);
        }
    }
}
