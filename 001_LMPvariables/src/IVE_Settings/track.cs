/*
 * Holds one timeline track: its kind, the item it targets and its list of events, with a time sort
 * and value equality over those events.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace IVE_Settings
{
    [Serializable]
    public class Track
    {
        public TrackType Type;
        public float Version;
        public string Item = "";

        public List<Event> Events = new List<Event>();

        public string SimpleItemName()
        {
            string[] path = Item.Split(new[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            return path.Length == 0 ? "" : path[path.Length - 1].Trim();
        }

        /// <summary>
        /// Sorts by StartTime, and on equal starts puts the later end first: events (1,3) and (1,5)
        /// become (1,5), (1,3). OrderBy is stable, so exact ties keep their order.
        /// </summary>
        public void OrderByTime()
        {
            Events = Events.OrderBy(o => o.StartTime).ThenByDescending(x => x.EndTime).ToList();
        }

        /// <summary>
        /// Compares Item, Type and then the events pairwise in list order, so the same events in a
        /// different order count as unequal; Version is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as Track;
            if (o == null)
            {
                return false;
            }

            if (Item != o.Item || Type != o.Type)
            {
                return false;
            }

            if (Events.Count != o.Events.Count)
            {
                return false;
            }

            for (int i = 0; i < Events.Count; i++)
            {
                if (!Events[i].Equals(o.Events[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
