/*
 * Keeps per-type CPU load histories for one device and returns averaged loads over fixed spans.
 * Update feeds one sample per type, the indexer reads an average, and Reset clears everything. The
 * sample rate is static and shared by all instances.
 */
using System;

namespace TALBEZO.AS.Provider.Cpu
{
    class CpuLoad
    {
        /// <summary>
        /// One history per LoadType name. Update and the indexer address loads and histories by the
        /// same position.
        /// </summary>
        static readonly internal int    loadTypeMax = Enum.GetNames(typeof(LoadType)).Length;

        LoadCalculator[]                loadLog;
        static int                      logPerMinute;

        static internal int UpdateRate
        {
            set
            {
                // Samples per minute from the interval in seconds: 5 gives 12 and 60 gives 1,
                // while 0 throws DivideByZeroException.
                logPerMinute = 60 / value;
            }
        }

        internal CpuLoad(uint index)
        {
            loadLog = new LoadCalculator[loadTypeMax];
            for (int i = 0; i < loadTypeMax; i++)
            {
                loadLog[i] = new LoadCalculator();
            }

            // The rate is static, so constructing any instance resets the shared rate to one
            // sample per minute.
            UpdateRate = 60;
        }

        internal void Update (sbyte[] _load)
        {
            for (int i = 0; i < loadTypeMax; i++)
            {
                // _load must hold at least loadTypeMax values, ordered like LoadType.
                loadLog[i].UpdateLoad(_load[i], logPerMinute);
            }
        }
        internal long this[LoadTarget t]
        {
            get
            {
                switch (t)
                {
                case LoadTarget.OneMinute:
                    // One minute's worth of second samples is logPerMinute entries at the current
                    // rate.
                    return (loadLog[(int)LoadType.TotalWithoutIdle].logSeconds.Average(logPerMinute));

                case LoadTarget.FiveMinutes:
                    return (loadLog[(int)LoadType.TotalWithoutIdle].logMinutes.Average(5));

                case LoadTarget.Privileged:
                    return (loadLog[(int)LoadType.Privileged].logSeconds.Average(logPerMinute));

                case LoadTarget.User:
                    return (loadLog[(int)LoadType.User].logSeconds.Average(logPerMinute));

                case LoadTarget.ThirtyMinutes:
                    return (loadLog[(int)LoadType.TotalWithoutIdle].logMinutes.Average(30));

                case LoadTarget.OneHour:
                    return (loadLog[(int)LoadType.TotalWithoutIdle].logMinutes.Average(60));

                case LoadTarget.OneDay:
                    return (loadLog[(int)LoadType.TotalWithoutIdle].logHours.Average(24));

                case LoadTarget.OneWeek:
                    return (loadLog[(int)LoadType.TotalWithoutIdle].logDays.Average(7));
                
                // Any other target falls back to the one-minute overall load.
                default:
                    return (loadLog[(int)LoadType.TotalWithoutIdle].logSeconds.Average(logPerMinute));
                }
            }
        }
        internal void Reset()
        {
            for (int i = 0; i < loadTypeMax; i++)
            {
                loadLog[i].Reset();
            }
        }
    }

}
