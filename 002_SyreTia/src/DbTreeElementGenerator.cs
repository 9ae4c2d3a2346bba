/*
 * Builds the flat row list for the database tree view from the XML entries found under the
 * database path, and links each entry back to its row id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;
using SyreTia;
using System.IO;

namespace SyreTia
{
    static class DbTreeElementGenerator
    {
        public static void GetData(out List<DbContent> dbContent , out List<DbTreeElement> treeElements)
        {
            dbContent = Utils.AssetBundleList(Define.DatabasePath);

            treeElements = new List<DbTreeElement>();
            int id = 0;
            // The root gets depth -1 and id 0; every later row takes the next id through ++id, so
            // ids are unique and follow list order.
            DbTreeElement rootElement = new DbTreeElement("Root", -1, id);
            treeElements.Add(rootElement);

            List<string> addedType = new List<string>();
            foreach (DbContent dbContentTemp in dbContent)
            {
                if (dbContentTemp.type == "None")
                    continue;
                DirectoryInfo dbContentDirectory = new DirectoryInfo(dbContentTemp.Directory());
                // A folder row is added once per full directory path, when its first entry is met.
                // AssetBundleList returns entries grouped by folder, so each folder row comes just
                // before its entries: Scene/a.xml and Scene/b.xml give Root 0, Scene 1, a 2, b 3.
                if (!addedType.Contains(dbContentDirectory.FullName))
                {
                    treeElements.Add(new DbTreeElement(dbContentDirectory.Name, 0, ++id));
                    addedType.Add(dbContentDirectory.FullName);
                }
                var newElement = new DbTreeElement(dbContentTemp.id, 1, ++id);
                newElement.dbType = dbContentTemp.type;
                newElement.description = newElement.originalDescription = dbContentTemp.descrizione;
                treeElements.Add(newElement);
                // id now holds this entry's row id, and it is written back so the content list can
                // find its row.
                dbContentTemp.treeElementId = id; //reference of the treeElementId into the dbContentList
            }
        }

    }
}
