namespace BookUtility
{
    /// <summary>
    /// What a page of a book shows: the image file (page), or, when empty, the page's name.
    /// </summary>
    [System.Serializable]
    public class Content
    {
        public string page = "";
        public bool empty = true;
        public bool imageExists;

        public void CopyFrom(Content other)
        {
            page = other.page;
            empty = other.empty;
            imageExists = other.imageExists;
        }

        public override bool Equals(object obj)
        {
            Content other = obj as Content;
            return other != null && page == other.page && empty == other.empty && imageExists == other.imageExists;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
