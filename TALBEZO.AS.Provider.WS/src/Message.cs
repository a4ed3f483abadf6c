/*
 * Holds the shared log message texts as static readonly strings: the setup messages are built once
 * from SoftWareInfomation.NAME, and the two exception messages end in a bracketed label and a
 * colon so a value can be appended.
 */
namespace TALBEZO.AS.Provider.WS
{
    public static class Message
    {

        // Message
        public static readonly string MESSAGE_REGISTRY_NOT_FOUND_EXCEPTION = "Basic information of sensor is not found from registry " + "[Registry Path]:";
        public static readonly string MESSAGE_FILE_HANDLE_COLSE_EXCEPTION = "Handle file cannot close " + "[file Handle]:";

        // Start Message
        public static readonly string MESSAGE_SETUP_START = SoftWareInfomation.NAME + " setup starts";
        public static readonly string MESSAGE_SETUP_FAILURE = SoftWareInfomation.NAME + " fails to set up";
        public static readonly string MESSAGE_SETUP_COMPLETE = SoftWareInfomation.NAME + " setup is complete";

        // 取得、監視時のメッセージ
        public static readonly string MESSAGE_DEFICIENT_STATUS = "Lack of information for CurrentRading calculation";
        /// <summary>
        /// Begins with a space, so it reads as a sentence only when other text is placed in front
        /// of it.
        /// </summary>
        public static readonly string MESSAGE_MONITORNING_START = " sensor monitoring starts";
    }
}
