// Lets the editor stand-in draw its controls (EditorGUI, TreeView, EditorWindow) through the IMGUI recorder.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("UnityEditor")]
