/*
 * Keeps process-wide session state in static fields that any code can read or write without an
 * instance: the service base URL, the logged-in member, block and user type, contact and device
 * details, OTP fields and feature switches. Also defines row shapes for active users and user
 * types.
 */
using System;

namespace MyResident
{
    public class InitData
    {
        public static string URL = "https://api.residents.example/";
        /// <summary>
        /// Starts true in every new process; because it is static, any change lasts until the
        /// process ends.
        /// </summary>
        public static bool LoadFirstTime = true;
        public static int LoginID;
        public static int BlockID;
        public static int UserType;
        public static string MobileNo;
        public static string AlternateNo;
        public static string UserName;
        public static int mLoginID;
        public static string mOTP;
        public static string DeviceName;
        public static string DeviceVersion;
        public static string AppVersion;

        /// <summary>
        /// Static bool fields default to false, so each feature stays off until something sets it.
        /// </summary>
        public static bool hallbooking_enable;
        public static bool maintenance_enable;
        public static bool complaint_enable;
        public static bool addvehicle_enable;
    }
    class ClsActiveUsers
    {
        public decimal memberid { get; set; }
        public string blockno { get; set; }
        public string membername { get; set; }
        public decimal usertype { get; set; }
        public DateTime lastlogin_dt { get; set; }
        public string devicename { get; set; }
    }
    class ClsUserType
    {
        public decimal ID { get; set; }
        public string mField { get; set; }
    }
}
