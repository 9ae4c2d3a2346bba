// Stand-in for the Book - Page Curl Pro asset (BookUtility.BookPro, Paper; AutoFlip): the book's papers, which pages show, page turning.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BookUtility
{
    /// <summary>A sheet of the book: its front page (shown on the right) and back page (shown on the left).</summary>
    [System.Serializable] // as in the asset: a cloned book gets its own papers, pointing at its own pages
    public class Paper
    {
        public GameObject Front;
        public GameObject Back;
    }

    /// <summary>
    /// CurrentPaper counts the papers turned to the left: 0 is the book closed at its start,
    /// papers.Count closed at its end. The left page shows the back of paper CurrentPaper-1, the
    /// right page the front of paper CurrentPaper. Flipping goes no further than EndFlippingPaper
    /// (the last paper that may be turned). Pages are not drawn: UpdatePages shows the two open
    /// pages and hides the rest.
    /// </summary>
    public class BookPro : MonoBehaviour
    {
        public List<Paper> papers = new List<Paper>();
        public int EndFlippingPaper;
        public bool interactable = true;
        public RectTransform LeftPageTransform;
        public RectTransform RightPageTransform;
        public Image LeftPageShadow;
        public Image RightPageShadow;
        public Image Shadow;
        public Image ShadowLTR;
        /// <summary>True while the user holds a page half turned.</summary>
        protected bool pageDragging;

        public int CurrentPaper { get; set; }

        public void UpdatePages()
        {
            for (int i = 0; i < papers.Count; i++)
            {
                if (papers[i].Back != null)
                    papers[i].Back.SetActive(i == CurrentPaper - 1);
                if (papers[i].Front != null)
                    papers[i].Front.SetActive(i == CurrentPaper);
            }
        }

        /// <summary>Lets go of a page being dragged; it falls back where it was.</summary>
        public void ReleasePage()
        {
            pageDragging = false;
        }

        internal bool Flip(int direction)
        {
            int next = CurrentPaper + direction;
            if (next < 0 || next > EndFlippingPaper + 1 || next > papers.Count)
                return false;
            CurrentPaper = next;
            UpdatePages();
            return true;
        }
    }
}

/// <summary>Turns the pages of the book on the same object, one paper at a time (the asset keeps it outside BookUtility).</summary>
public class AutoFlip : MonoBehaviour
{
    public void FlipRightPage() => GetComponent<BookUtility.BookPro>()?.Flip(1);

    public void FlipLeftPage() => GetComponent<BookUtility.BookPro>()?.Flip(-1);
}
