namespace TALBEZO.AS.Common.TalbezoUtil
{
    /// <summary>
    /// 共通定義クラス
    /// </summary>
    public static class TalbezoDefinition
    {
        #region パブリック変数

        /// <summary>
        /// メイン名前空間
        /// </summary>
        public const string WmiNameSpace = @"root/TELTELOR/AS";

        /// <summary>
        /// TALBEZO AgentService イベントログソース(DoDファイル用)
        /// </summary>
        public static string EventSourceMain
        {
            // The value is fixed text, so every caller gets the same event log source name for
            // this agent.
            get { return "LanneFenService"; }
        }
        #endregion
    }
}
