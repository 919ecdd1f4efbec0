// STAND-IN for the maker's licence library (MelrerexLicenseCore), which can't be had here.
// It stands for a licence server and always refuses: no licence is usable, no trial starts, no key
// activates and there is no licence info. Only the members that the program calls are here.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace MelrerexLicenseCore
{
    public static class MelrerexLicense
    {
        /// <summary>Checks nothing and refuses; the window shows the licence overlay.</summary>
        public static bool ValidateLicenseAtStartup(string appName, string version) => false;

        /// <summary>A short hash of this machine's name and user, the same on every call.</summary>
        public static string GetDeviceId()
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName));
            return Convert.ToHexString(hash, 0, 8);
        }

        public static bool HasUsableLicense(string appName) => false;

        public static Dictionary<string, string>? GetLicenseInfo() => null;

        public static bool StartTrialLocal(string machineName, string email, string name, string appName) => false;

        public static bool ActivateLocal(string key, string appName) => false;
    }
}
