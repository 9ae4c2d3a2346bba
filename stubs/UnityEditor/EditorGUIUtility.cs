// Stand-in for Unity's UnityEditor.EditorGUIUtility: editor metrics and icons (blank textures named as asked).
using UnityEngine;

namespace UnityEditor
{
    public static class EditorGUIUtility
    {
        public static float singleLineHeight => 18f;

        public static Texture2D FindTexture(string name) => new Texture2D(16, 16) { name = name };

        public static GUIContent IconContent(string name) => new GUIContent(FindTexture(name));
    }
}
