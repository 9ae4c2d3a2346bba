// Stand-in for Unity's UnityEditor.Selection: the objects selected in the editor, set by the start; open
// editor windows hear of a change through OnSelectionChange.
using System;
using System.Linq;
using UnityEngine;

namespace UnityEditor
{
    public static class Selection
    {
        static UnityEngine.Object[] s_Objects = new UnityEngine.Object[0];

        public static UnityEngine.Object[] objects
        {
            get => s_Objects.Where(o => o != null).ToArray();
            set
            {
                s_Objects = value ?? new UnityEngine.Object[0];
                foreach (var o in s_Objects) EditorUtility.Remember(o);
                EditorWindow.SendSelectionChange();
            }
        }

        public static UnityEngine.Object activeObject
        {
            get => objects.FirstOrDefault();
            set => objects = value != null ? new[] { value } : new UnityEngine.Object[0];
        }

        public static GameObject activeGameObject
        {
            get => activeObject as GameObject;
            set => activeObject = value;
        }

        public static GameObject[] gameObjects => objects.OfType<GameObject>().ToArray();
    }
}
