using System;
using UnityEngine;

namespace BelneTec
{
    /// <summary>
    /// What Utils.AddIveLabel needs to build a label: its category, date, anchor, the offsets of its three points
    /// and its colours.
    /// </summary>
    public class ChartLabelParameter
    {
        public string header = "";
        public string label = "";
        public DateTime date = DateTime.Now;
        public Vector3 origin = Vector3.zero;
        public Vector3 p1pos = Vector3.zero;
        public Vector3 p2pos = Vector3.zero;
        public Vector3 p3pos = Vector3.zero;
        public Color textColor = Color.white;
        public Color pointColor = Color.white;
        public Color lineColor = Color.white;
    }
}
