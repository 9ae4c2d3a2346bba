// Stand-in for Unity's UnityEditor.EditorGUI and EditorGUILayout: editor fields drawn into the IMGUI recorder.
using System;
using UnityEngine;
using UnityStandIn;

namespace UnityEditor
{
    public static class EditorGUI
    {
        /// <summary>
        /// These ignore position; in Unity the rect places the control.
        /// </summary>
        public static bool Toggle(Rect position, bool value) => GUIRecorder.Toggle(null, value);
        public static string TextField(Rect position, string text) => GUIRecorder.Text("TextField", null, text);
        public static void LabelField(Rect position, string label) => GUIRecorder.Draw("Label", new GUIContent(label));
    }

    public static class EditorGUILayout
    {
        public class HorizontalScope : IDisposable
        {
            public HorizontalScope(params GUILayoutOption[] options) { GUILayout.BeginHorizontal(options); }
            public void Dispose() { GUILayout.EndHorizontal(); }
        }
    }
}
