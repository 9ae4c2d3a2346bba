/*
 * Narrows the generic selection window to objects of an IVE scene and reports each pick with a
 * path relative to the scene root. InitializeRenderers installs ValidateRenderers as the filter
 * only while the base class builds the tree. Start forwards each OnElementClicked as
 * OnGameObjectClicked, adding the path from GetPath.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class IveSelectionWindowController : GenericSelectionWindowController
{
    public override string Name => "IveSelectionWindow";

    IVE_Settings.Scene currentScene;

    List<string> excludedItems;

    private void Start()
    {
        OnElementClicked += gameobject =>
        {
            OnGameObjectClicked?.Invoke(gameobject, GetPath(gameobject));
        };
        base.Start();
    }
    public void InitializeRenderers(IVE_Settings.Scene scene, List<string> excludedItems = null, bool addCarouselItems = false)
    {
        currentScene = scene;
        if (excludedItems == null)
            this.excludedItems = new List<string>();
        else
            this.excludedItems = new List<string>(excludedItems);

        List<GameObject> toAdd = new List<GameObject>();
        if (addCarouselItems)
            toAdd.Add(scene.Carousels);
        toAdd.Add(scene.Object3D);

        // The filter is removed right after building, so later Initialize calls on the base class
        // are unfiltered.
        ValidateElement += ValidateRenderers;
        base.Initialize(toAdd);
        ValidateElement = null;
    }

    public event Action<GameObject, string> OnGameObjectClicked;

    public override void Dispose()
    {
        OnGameObjectClicked = null;
        base.Dispose();
    }

    /// <summary>
    /// Scene roots and carousel entries always pass. An IVE_Item passes only if it is a DATABASE
    /// item whose id is not excluded. Any other object needs an IVE_Item on an ancestor and a
    /// Renderer on itself or a descendant.
    /// </summary>
    bool ValidateRenderers(GameObject go)
    {
        if (go == currentScene.Object3D)
            return true;
        if (go == currentScene.Carousels)
            return true;
        if (currentScene.carouselList.Find(x => x.go == go) != null)
            return true;

        IVE_Item item = go.GetComponent<IVE_Item>();
        if (item != null)
        {
            if (item.Item.type != IVE_Settings.ItemType.DATABASE)
                return false;

            if (excludedItems != null)
            {
                if (excludedItems.Contains(item.Item.id))
                    return false;
            }
        }
        else
        {
            if (go.GetComponentsInParent<IVE_Item>().Length == 0)
                return false;
            if (go.GetComponentsInChildren<Renderer>().Length == 0)
                return false;
        }

        return true;
    }
    /// <summary>
    /// For example, a full path "World/Scene1/Object3D/Chair" with scene path "World/Scene1" yields
    /// "Object3D/Chair". Falls back to the manager's current scene when InitializeRenderers has not
    /// run.
    /// </summary>
    string GetPath(GameObject go)
    {
        string localPath = GetGameObjectPath(go.transform);

        if (currentScene == null)
        {
            currentScene = IVE_Main.manager.GetCurrentScene();
        }
        string scenePath = GetGameObjectPath(currentScene.Go.transform);
        return localPath.Replace(scenePath + "/", "");
    }
    /// <summary>
    /// Walks up to the hierarchy root, prepending each parent's name followed by a slash.
    /// </summary>
    string GetGameObjectPath(Transform transform)
    {
        string path = transform.name;
        while (transform.parent != null)
        {
            transform = transform.parent;
            path = transform.name + "/" + path;
        }
        return path;
    }
}
