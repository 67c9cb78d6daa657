using System;
using Nest;

namespace norvinex
{
    public static class Constants
    {
        public static ElasticClient client;
        public static string index = "boxpointer2";
        // One index a document kind: users and boxes were two types of one index before.
        public static string usersIndex = index + "-users";
        public static string boxesIndex = index + "-boxes";
        public static string GetTimestamp()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssffff");
        }

        public static String GetGuid()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
