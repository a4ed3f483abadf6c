/*
 * Holds the status codes SC_OK (0) and SC_NG (1) and the success message text that provider
 * methods return.
 */
using System;

namespace CALTETIX.TELTELOR.AM.Common
{
    public sealed class Result
    {
        private Result()
        {
        }

        public static readonly uint SC_OK = 0;
        public static readonly uint SC_NG = 1;

        public static readonly System.String ERROR_SUCCESS = "successed";
    }

}
