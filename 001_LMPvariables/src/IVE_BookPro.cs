using System.Collections.Generic;
using BookUtility;
using UnityEngine;

/// <summary>
/// The book of a book item: the asset's BookPro plus what IVE keeps of it (the pages' content and
/// the folder they come from, the book's scale and the overlay prefab) and the page under a
/// screen point.
/// </summary>
public class IVE_BookPro : BookPro
{
    public List<Content> content = new List<Content>();
    public string BookPath = "";
    public Vector3 scale = Vector3.one;
    public GameObject Overlay;

    /// <summary>
    /// Size of one page.
    /// </summary>
    public float Width
    {
        get { return RightPageTransform ? RightPageTransform.rect.width : 0f; }
    }

    public float Height
    {
        get { return RightPageTransform ? RightPageTransform.rect.height : 0f; }
    }

    public bool Dragging()
    {
        return pageDragging;
    }

    /// <summary>
    /// The open page under the screen point (left: back of the previous paper, right: front of the
    /// current one), with the point in the page's coordinates; null when none.
    /// </summary>
    public GameObject PageMouseOver(out Vector2 localPoint, Vector2 point)
    {
        if (CurrentPaper > 0 && Over(LeftPageTransform, point, out localPoint))
        {
            return papers[CurrentPaper - 1].Back;
        }
        if (CurrentPaper < papers.Count && Over(RightPageTransform, point, out localPoint))
        {
            return papers[CurrentPaper].Front;
        }
        localPoint = Vector2.zero;
        return null;
    }

    private bool Over(RectTransform page, Vector2 point, out Vector2 localPoint)
    {
        localPoint = Vector2.zero;
        return page && RectTransformUtility.ScreenPointToLocalPointInRectangle(page, point, Camera.main, out localPoint) &&
            page.rect.Contains(localPoint);
    }
}

public enum PageType { Front, Back }

public enum PagePosition { None, Left, Right }

/// <summary>
/// A page of the book being edited: its object, side, where it shows, its number (from 1) and
/// whether it belongs to the current paper.
/// </summary>
public class IVE_Page
{
    public GameObject Object;
    public PageType Type;
    public PagePosition Position;
    public int PageNumber;
    public bool CurrentPaper;

    public IVE_Page(GameObject obj, PageType type, PagePosition position, int pageNumber, bool currentPaper)
    {
        Object = obj;
        Type = type;
        Position = position;
        PageNumber = pageNumber;
        CurrentPaper = currentPaper;
    }
}
