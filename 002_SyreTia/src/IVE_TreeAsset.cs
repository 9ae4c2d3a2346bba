/*
 * ScriptableObject holding the tree rows; on Awake, when there are no rows yet, it fills both the
 * rows and the database content list from DbTreeElementGenerator.GetData.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SyreTia
{
    class IVE_TreeAsset : ScriptableObject
    {
        internal List<DbTreeElement> treeElements
        {
            get => m_TreeElements;
            set => m_TreeElements = value;
        }


        List<DbTreeElement> m_TreeElements = new List<DbTreeElement>();
        private List<DbContent> m_dbContent = new List<DbContent>();

        private void Awake()
        {
            if (m_TreeElements.Count == 0)
            {
                DbTreeElementGenerator.GetData(out m_dbContent, out m_TreeElements);
            }
        }
    }
}
