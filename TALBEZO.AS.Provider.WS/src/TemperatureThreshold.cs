namespace TALBEZO.AS.Provider.WS {
    /// <summary>
    /// Temperature thresholds of one sensor, as read from the registry (°C).
    /// </summary>
    public struct TemperatureThreshold {
        public int UpperCritical;
        public int UpperCriticalRecover;
        public int UpperNonCritical;
        public int UpperNonCriticalRecover;
        public int LowerCritical;
        public int LowerCriticalRecover;
        public int LowerNonCritical;
        public int LowerNonCriticalRecover;
    }
}
