// Stand-in for Unity's UnityEditor.PlayerSettings: company and product name go to the Application stand-in.
using UnityEngine;

namespace UnityEditor
{
    public static class PlayerSettings
    {
        public static string companyName { get => Application.companyName; set => Application.companyName = value; }
        public static string productName { get => Application.productName; set => Application.productName = value; }
        public static string bundleVersion { get; set; } = "1.0";
    }
}
