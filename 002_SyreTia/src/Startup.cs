#if UNITY_EDITOR
using UnityEditor;
using UnityEngine;
using UnityEditor.SceneManagement;
using UnityEditor.VersionControl;

namespace SyreTia
{
    [InitializeOnLoad]
    public class Startup
    {
        static Startup()
        {
            PlayerSettings.companyName = "Brilenor";
            PlayerSettings.productName = "IVE_DB";
            PlayerSettings.bundleVersion = "1.0";
            Utils.Init();
        }
    }
}
#endif
