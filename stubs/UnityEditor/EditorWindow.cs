// Stand-in for Unity's UnityEditor.EditorWindow: the open windows, whose OnGUI runs every frame in the IMGUI
// passes (through Runtime.ExtraGUI), with OnFocus and OnSelectionChange (the core sends Awake/OnEnable/OnDisable/OnDestroy).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityStandIn;

namespace UnityEditor
{
    public class EditorWindow : ScriptableObject
    {
        static readonly List<EditorWindow> open = new List<EditorWindow>();

        public GUIContent titleContent = new GUIContent("");
        public Vector2 minSize = new Vector2(100, 100), maxSize = new Vector2(4000, 4000);
        Rect m_Position = new Rect(0, 0, 800, 600);

        public static EditorWindow focusedWindow { get; private set; }

        // The window's size never goes under minSize or over maxSize.
        public Rect position
        {
            get => new Rect(m_Position.x, m_Position.y,
                Mathf.Clamp(m_Position.width, minSize.x, Mathf.Max(minSize.x, maxSize.x)),
                Mathf.Clamp(m_Position.height, minSize.y, Mathf.Max(minSize.y, maxSize.y)));
            set => m_Position = value;
        }

        [ModuleInitializer]
        internal static void Init() { Runtime.ExtraGUI += DrawAll; }

        // The window of type T already open, else a new one, shown and focused.
        public static T GetWindow<T>() where T : EditorWindow => GetWindow<T>(false, null, true);
        public static T GetWindow<T>(string title) where T : EditorWindow => GetWindow<T>(false, title, true);
        public static T GetWindow<T>(bool utility, string title, bool focus) where T : EditorWindow
        {
            var w = open.Find(x => x is T && x != null) as T;
            if (w == null)
            {
                w = CreateInstance<T>();
                w.Show();
            }
            if (title != null) w.titleContent = new GUIContent(title);
            if (focus) w.Focus();
            return w;
        }

        public void Show()
        {
            if (open.Contains(this)) return;
            open.Add(this);
        }

        public void Close()
        {
            if (!open.Remove(this)) return;
            if (focusedWindow == this) focusedWindow = null;
            DestroyImmediate(this); // the core sends OnDisable and OnDestroy
        }

        // After Runtime.Reset, which has destroyed the windows already.
        internal static void CloseAll()
        {
            open.Clear();
            focusedWindow = null;
        }

        public void Focus()
        {
            focusedWindow = this;
            Send("OnFocus");
        }

        public void Repaint() { }

        internal static void SendSelectionChange()
        {
            foreach (var w in open.ToArray()) w.Send("OnSelectionChange");
        }

        void Send(string message)
        {
            for (var t = GetType(); t != null && t != typeof(EditorWindow); t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                return;
            }
        }

        // Each open window records its title, then draws its OnGUI laid out from its own corner.
        static void DrawAll()
        {
            foreach (var w in open.ToArray())
            {
                var rect = w.position;
                GUIRecorder.Draw("EditorWindow", w.titleContent);
                GUIRecorder.Indent(1);
                GUILayoutUtility.BeginArea(new Rect(0, 0, rect.width, rect.height));
                try { w.Send("OnGUI"); }
                finally
                {
                    GUILayoutUtility.EndArea();
                    GUIRecorder.Indent(-1);
                }
            }
        }
    }
}
