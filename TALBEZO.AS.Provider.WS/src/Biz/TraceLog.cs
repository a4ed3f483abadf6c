namespace TALBEZO.AS.Provider.WS.Biz {
    /// <summary>
    /// Trace-log levels of the temperature and voltage sensors (TraceLogWS.OutputLog levels).
    /// </summary>
    public static class TraceLog {
        public static class LogLevel {
            public const uint ERROR = TraceLogWS.LEVEL_Error;
            public const uint WARNING = TraceLogWS.LEVEL_Warning;
            public const uint NOTICE = 3;
            public const uint INFO = TraceLogWS.LEVEL_Normal;
            public const uint DEBUG = TraceLogWS.LEVEL_Development;
        }
    }
}
