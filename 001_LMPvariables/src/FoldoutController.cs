/*
 * Wraps a UI Toolkit Foldout and turns clicks on its toggle into events. The constructor chosen
 * decides which events can fire: the GameObject variant separates single from repeated clicks, the
 * Row variant reacts only to repeated clicks, and the string variant reacts to every click. Row
 * builds a name tree whose nodes can report their path from the root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;


public class FoldoutController
{
    public class Row
    {
        Row parent;
        public string name { get; protected set; } = "";
        public List<Row> children { get; protected set; } = new List<Row>();

        public Row(string name) 
        {
            this.name = name; 
        }

        /// <summary>
        /// Passing a parent links the row both ways, so the parent's children list grows by one.
        /// </summary>
        public Row(string name, Row parent) : this(name)
        { 
            this.parent = parent;
            if (parent != null)
                parent.children.Add(this);
        }

        /// <summary>
        /// Walks up the parents, prepending each name. Example: C under B under A gives
        /// (["A","B","C"], "A/B/C").
        /// </summary>
        public (List<string>, string) GetPath()
        {
            List<string> list = new List<string>();
            list.Add(name);
            string path = name;
            Row parentAux = parent;
            while (parentAux != null)
            {
                list.Insert(0, parentAux.name);
                path = parentAux.name + "/" + path;
                parentAux = parentAux.parent;
            }
            return (list, path);
        }
    }

    public Foldout Foldout { get; private set; }
    public GameObject FoldoutGameObject { get; private set; }

    public event Action<GameObject> OnFoldoutClick;
    public event Action<GameObject> OnOneClickFoldout;
    public event Action<Row> OnRowDoubleClick;
    public event Action<string> OnItemClick;

    public FoldoutController(Foldout foldout, GameObject foldoutGameObject)
    {
        Foldout = foldout;
        FoldoutGameObject = foldoutGameObject;
        
        Foldout.Q<Toggle>().RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            // During a double click the first click has count 1 and the second has count 2, so
            // OnOneClickFoldout fires before OnFoldoutClick.
            if (evt.clickCount == 1) 
                OnOneClickFoldout?.Invoke(FoldoutGameObject);
            if (evt.clickCount > 1)
                OnFoldoutClick?.Invoke(FoldoutGameObject);
        }, TrickleDown.NoTrickleDown);
    }

    /// <summary>
    /// This variant and the string variant leave FoldoutGameObject null.
    /// </summary>
    public FoldoutController(Foldout foldout, Row row)
    {
        Foldout = foldout;

        Foldout.Q<Toggle>().RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {

            if (evt.clickCount > 1)
                OnRowDoubleClick?.Invoke(row);
        }, TrickleDown.NoTrickleDown);
    }

    public FoldoutController(Foldout foldout, string item)
    {
        Foldout = foldout;

        Foldout.Q<Toggle>().RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            // Fires on every click, whatever the click count.
            OnItemClick?.Invoke(item);
        }, TrickleDown.NoTrickleDown);
    }
}
