/*
 * Holds the chart's display settings and converts them to and from the chart's XML element.
 * SetFromElement reads each child element only when it is present, so absent ones keep their
 * current values, except Carousels, which is always rebuilt. GetElement writes every setting back,
 * so the two methods form a round trip. The DataTable path is kept absolute in memory and written
 * relative to the scene manager's directory. CopyFrom and Equals cover the same fields, so callers
 * can snapshot settings and detect changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using IVE_Settings;

namespace BelneTec
{
    public class Option
    {
        /// <summary>
        /// Absolute path to the data table, or empty when none is set.
        /// </summary>
        public string DataTable = "";

        public bool LookAtCamera;

        /// <summary>
        /// Stands per page; 0 or less turns off paging in ChartData.InitContent.
        /// </summary>
        public int SlotNumber;
        public float SlotExtraSpace;

        public string Text3d = "";
        public Place Text3dPlace = new Place();

        public IVE_Settings.Light Light = new IVE_Settings.Light();

        public float AnimationTime = 2.0f;
        public FadeEffect FadeEffectIn;
        public FadeEffect FadeEffectOut;

        public float FadeTimeIn;
        public float FadeTimeOut;

        /// <summary>
        /// Read from and written to the Slide element's right attribute; the In value below uses
        /// up.
        /// </summary>
        public float EffectOutSlidingSpace = 3.0f;
        public float EffectInSlidingSpace = 3.0f;

        /// <summary>
        /// Carousel ids in document order; Equals compares them in that order.
        /// </summary>
        public List<string> Carousels = new List<string>();

        public void SetFromElement(XElement chart)
        {
            if (chart == null) return;

            // LookAtCamera
            XElement e = chart.Element("LookAtCamera");
            // TryParse writes false on a malformed value, so a bad entry overrides the current
            // setting instead of keeping it.
            if (e != null)
                bool.TryParse(e.Value, out LookAtCamera);

            // DataTable
            e = chart.Element("DataTable");
            // The stored path is relative to the scene manager's directory and is kept here as an
            // absolute path; GetElement turns it back into a relative one. An empty one stays empty.
            if (e != null)
                DataTable = e.Value.Length == 0 ? "" : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(IVE_Main.IveSceneManager), e.Value));
            

            // Slot
            e = chart.Element("Slot");
            if (e != null)
            {
                XAttribute a = e.Attribute("number");
                if (a != null)
                    int.TryParse(a.Value, out SlotNumber);

                a = e.Attribute("extraspace");
                if (a != null)
                    float.TryParse(a.Value, out SlotExtraSpace);
            }

            // Text3d
            e = chart.Element("Text3d");
            if (e != null)
            {
                XAttribute a = e.Attribute("text");
                if (a != null)
                    Text3d = a.Value;

                a = e.Attribute("position");
                if (a != null)
                {
                    // The parsed vector must hold at least three components, since indices 0 to 2
                    // are read.
                    float[] vect = (float[])Engine.setting.getValFromString("Vector", a.Value);
                    Text3dPlace.pos = new Vector3(vect[0], vect[1], vect[2]);
                }

                a = e.Attribute("rotation");
                if (a != null)
                {
                    float[] vect = (float[])Engine.setting.getValFromString("Vector", a.Value);
                    Text3dPlace.rot = new Vector3(vect[0], vect[1], vect[2]);
                }

                a = e.Attribute("scale");
                if (a != null)
                {
                    float[] vect = (float[])Engine.setting.getValFromString("Vector", a.Value);
                    Text3dPlace.scale = new Vector3(vect[0], vect[1], vect[2]);
                }
            }

            // Light
            XElement light = chart.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("Light", StringComparison.OrdinalIgnoreCase));
            // The Light child is matched by name ignoring case, unlike the other elements, and
            // SetFromElement is called even when none is found.
            Light.SetFromElement(light);

            // Animation
            e = chart.Element("Animation");
            if (e != null)
            {
                XAttribute a = e.Attribute("time");
                // A malformed time parses to 0 and replaces the 2-second default.
                if (a != null) float.TryParse(a.Value, out AnimationTime);
                a = e.Attribute("fadeTimeIn");
                if (a != null) float.TryParse(a.Value, out FadeTimeIn);
                a = e.Attribute("fadeTimeOut");
                if (a != null) float.TryParse(a.Value, out FadeTimeOut);

                a = e.Attribute("fadeEffectIn");
                // Effect names match ignoring case; an unknown name leaves the enum's default
                // value.
                if (a != null) Enum.TryParse(a.Value, true, out FadeEffectIn);
                a = e.Attribute("fadeEffectOut");
                if (a != null) Enum.TryParse(a.Value, true, out FadeEffectOut);
            }

            // Slider
            e = chart.Element("Slide");
            if (e != null)
            {
                XAttribute a = e.Attribute("right");
                if (a != null)
                    float.TryParse(a.Value, out EffectOutSlidingSpace);
                a = e.Attribute("up");
                if (a != null)
                    float.TryParse(a.Value, out EffectInSlidingSpace);
            }

            // Carousels
            Carousels = new List<string>();
            // Carousel elements without an id attribute are skipped.
            foreach (XElement x in chart.Elements("Carousel"))
            {
                XAttribute id = x.Attribute("id");
                if (id != null)
                    Carousels.Add(id.Value);
            }
        }

        public XElement GetElement()
        {
            // The root is named chart; SetFromElement reads children by name only, so it does not
            // check the root name.
            XElement element = new XElement("chart");
            // Add element for the lookAtCamera flag
            element.Add(new XElement("LookAtCamera", LookAtCamera.ToString()));
            
            // Add element for the dataTable file directory
            element.Add(new XElement("DataTable", DataTable.Length == 0 ? "" : Path.GetRelativePath(Path.GetDirectoryName(Path.GetFullPath(IVE_Main.IveSceneManager)), DataTable)));
            
            // Add element for slot cluster settings
            XElement slot = new XElement("Slot");
            // Numbers are written with the current culture, which matches the culture-dependent
            // TryParse calls in SetFromElement.
            slot.Add(new XAttribute("number", SlotNumber.ToString()));
            slot.Add(new XAttribute("extraspace", SlotExtraSpace.ToString()));
            element.Add(slot);
            
            // Add element for 3D text settings
            XElement text3d = new XElement("Text3d");
            text3d.Add(new XAttribute("text", Text3d));
            // F2 rounds to two decimals, so a position component of 1.234 is written as 1.23, and
            // a reloaded option can then differ from the unsaved one under Equals.
            text3d.Add(new XAttribute("position", Text3dPlace.pos.ToString("F2")));
            text3d.Add(new XAttribute("rotation", Text3dPlace.rot.ToString("F2")));
            text3d.Add(new XAttribute("scale", Text3dPlace.scale.ToString("F2")));
            element.Add(text3d);

            element.Add(Light.GetElement());

            // Add element for animation settings
            XElement animation = new XElement("Animation");
            // Also rounded to two decimals, so 1.005 seconds is saved as about 1.00 or 1.01 rather
            // than exactly.
            animation.Add(new XAttribute("time", AnimationTime.ToString("F2")));
            animation.Add(new XAttribute("fadeEffectIn", FadeEffectIn.ToString()));
            animation.Add(new XAttribute("fadeEffectOut", FadeEffectOut.ToString()));
            animation.Add(new XAttribute("fadeTimeIn", FadeTimeIn.ToString("F2")));
            animation.Add(new XAttribute("fadeTimeOut", FadeTimeOut.ToString("F2")));
            element.Add(animation);
            
            // Add element for carousel sliding space settings
            XElement slide = new XElement("Slide");
            slide.Add(new XAttribute("right", EffectOutSlidingSpace.ToString("F2")));
            slide.Add(new XAttribute("up", EffectInSlidingSpace.ToString("F2")));
            element.Add(slide);
            
            // Add a new element for each carousel
            foreach(string s in Carousels)
            {
                XElement clusterToSort = new XElement("Carousel");
                clusterToSort.Add(new XAttribute("id", s));
                element.Add(clusterToSort);
            }
            
            return element;
        }
        
        /// <summary>
        /// Place and Light are copied into the existing instances, which keeps their references;
        /// Carousels gets a new list, so the two options do not share it.
        /// </summary>
        public void CopyFrom(Option other)
        {
            LookAtCamera = other.LookAtCamera;
            DataTable = other.DataTable;
            SlotNumber = other.SlotNumber;
            SlotExtraSpace = other.SlotExtraSpace;
            Text3d = other.Text3d;
            Text3dPlace.CopyFrom(other.Text3dPlace);
            Light.CopyFrom(other.Light);
            AnimationTime = other.AnimationTime;
            FadeEffectIn = other.FadeEffectIn;
            FadeEffectOut = other.FadeEffectOut;
            FadeTimeIn = other.FadeTimeIn;
            FadeTimeOut = other.FadeTimeOut;
            EffectOutSlidingSpace = other.EffectOutSlidingSpace;
            EffectInSlidingSpace = other.EffectInSlidingSpace;
            Carousels = new List<string>(other.Carousels);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Option other))
                return false;

            // Carousels.Count is compared before the element loop, which keeps the indexing below
            // in range.
            if (LookAtCamera != other.LookAtCamera ||
                DataTable != other.DataTable ||
                SlotNumber != other.SlotNumber ||
                SlotExtraSpace != other.SlotExtraSpace ||
                Text3d != other.Text3d ||
                !Text3dPlace.Equals(other.Text3dPlace) ||
                !Light.Equals(other.Light) ||
                AnimationTime != other.AnimationTime ||
                FadeEffectIn != other.FadeEffectIn ||
                FadeEffectOut != other.FadeEffectOut ||
                FadeTimeIn != other.FadeTimeIn ||
                FadeTimeOut != other.FadeTimeOut ||
                Carousels.Count != other.Carousels.Count ||
                EffectOutSlidingSpace != other.EffectOutSlidingSpace ||
                EffectInSlidingSpace != other.EffectInSlidingSpace)
            {
                return false;
            }
            
            // Order matters: the same ids in a different order make the options unequal.
            for (int i = 0; i < Carousels.Count; i++)
            {
                if (Carousels[i] != other.Carousels[i])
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
