/*
 * Tree row for the database view: depth -1 is the root, 0 a folder and 1 an entry, and the
 * constructor keeps the given name and depth apart from the base fields.
 */
namespace SyreTia
{
    class DbTreeElement : UnityTreeView.TreeElement
    {
        public bool enabled;

        public string description = ""; // element description
        public string originalDescription = ""; // element original description
        public string originalName = ""; // element name
        public int originalDepth;
        public string dbType;

        public DbTreeElement(string name, int depth, int id) : base(name, depth, id)
        {
            enabled = false;
            originalName = name;
            originalDepth = depth;
            dbType = "None";
        }

        /// <summary>
        /// Root (-1) and folder (0) rows return false, so only depth-1 entries count as leaves.
        /// </summary>
        public bool IsLeaf()
        {
            if (originalDepth <= 0)
                return false;
            return true;
        }
    }

}
