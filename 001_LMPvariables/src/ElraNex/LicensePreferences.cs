using System;
using UnityEngine;

namespace ElraNex
{
    /// <summary>
    /// Read-only view of the licence dates that UserLicenseCheck keeps in PlayerPrefs (Unix seconds).
    /// </summary>
    public static class LicensePreferences
    {
        public static class PrefValues
        {
            /// <summary>
            /// Local time of the next online licence check.
            /// </summary>
            public static DateTime NextChecked => DateTimeOffset.FromUnixTimeSeconds(PlayerPrefs.GetInt("licenseNextChecked")).LocalDateTime;
        }
    }
}
