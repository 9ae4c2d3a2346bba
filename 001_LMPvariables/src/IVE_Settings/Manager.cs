/*
 * Keeps chroma key presets, each a fixed set of named values mapped to and from the attributes of
 * a "chroma" XML element. Also keeps on/off switches read from "setting" elements. Manager extends
 * project loading: for each scene it adds the performer settings and each view's performer index,
 * then loads the presets, pads them to at least two and clamps the current index. Saving or
 * removing a preset rebuilds the ChromaKeys element in rootElement before writing the file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace IVE_Settings
{
    /// <summary>
    /// Values of the chroma key that cuts the performer out of its live camera.
    /// </summary>
    [Serializable]
    public class ChromaSetting
    {
        public float Top;
        public float Bottom;
        public float Left;
        public float Right;
        public float dChroma;
        public float dChromaT;
        public float dLuma;
        public float dLumaT;
        public float blurX;
        public float blurY;
        public int blurIterations;
        public float alphaEdge;
        public float alphaPow = 1f;
        public int hue;
        public float saturation = 1f;
        public float brightness;
        public float contrast = 1f;

        /// <summary>
        /// The order here must match Names and the indexes in SetValues, so a new field has to be
        /// added in all three places. Integer fields travel as floats.
        /// </summary>
        private float[] Values()
        {
            return new float[] { Top, Bottom, Left, Right, dChroma, dChromaT, dLuma, dLumaT, blurX, blurY, blurIterations,
                alphaEdge, alphaPow, hue, saturation, brightness, contrast };
        }

        private static readonly string[] Names = { "Top", "Bottom", "Left", "Right", "dChroma", "dChromaT", "dLuma", "dLumaT",
            "blurX", "blurY", "blurIterations", "alphaEdge", "alphaPow", "hue", "saturation", "brightness", "contrast" };

        private void SetValues(float[] v)
        {
            Top = v[0]; Bottom = v[1]; Left = v[2]; Right = v[3];
            dChroma = v[4]; dChromaT = v[5]; dLuma = v[6]; dLumaT = v[7];
            // The casts truncate, so a stored 2.7 for blurIterations becomes 2.
            blurX = v[8]; blurY = v[9]; blurIterations = (int)v[10];
            alphaEdge = v[11]; alphaPow = v[12]; hue = (int)v[13];
            saturation = v[14]; brightness = v[15]; contrast = v[16];
        }

        public void CopyFrom(ChromaSetting other)
        {
            // Going through the value array copies every field, and the instances keep no shared
            // state.
            SetValues(other.Values());
        }

        public XElement GetElement()
        {
            XElement e = new XElement("chroma");
            float[] v = Values();
            for (int i = 0; i < Names.Length; i++)
            {
                // float.ToString uses the current culture.
                e.Add(new XAttribute(Names[i], v[i].ToString()));
            }
            return e;
        }

        public void SetFromElement(XElement e)
        {
            // Starting from the current values means absent attributes keep them: an element
            // holding only Top="0.1" changes Top alone. e must not be null.
            float[] v = Values();
            for (int i = 0; i < Names.Length; i++)
            {
                XAttribute att = e.Attribute(Names[i]);
                if (att != null)
                {
                    v[i] = SettingManager.ConvertToFloat(att.Value);
                }
            }
            SetValues(v);
        }

        public override bool Equals(object obj)
        {
            ChromaSetting other = obj as ChromaSetting;
            if (other == null)
            {
                return false;
            }
            float[] a = Values(), b = other.Values();
            for (int i = 0; i < a.Length; i++)
            {
                // Every value, integer fields included, is compared with Mathf.Approximately.
                if (!Mathf.Approximately(a[i], b[i]))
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

    /// <summary>
    /// On/off switches of the optional components (Gesture, Voice...), read from the settings
    /// XML: a setting with that id and a true value (or default value).
    /// </summary>
    public class ComponentManager
    {
        private Dictionary<string, bool> components = new Dictionary<string, bool>();

        public void Init(XElement settingsRoot)
        {
            // Clearing first drops switches from an earlier settings file.
            components.Clear();
            if (settingsRoot == null)
            {
                return;
            }
            // Descendants finds settings at any depth. A later setting with the same id overwrites
            // an earlier one.
            foreach (XElement s in settingsRoot.Descendants("setting"))
            {
                XAttribute id = s.Attribute("id");
                // value takes precedence over defaultValue.
                XElement v = s.Element("value") ?? s.Element("defaultValue");
                if (id != null && v != null)
                {
                    components[id.Value] = SettingManager.ConvertToBool(v.Value);
                }
            }
        }

        public bool Enabled(string name)
        {
            // Names that were never read count as off.
            return components.TryGetValue(name, out bool on) && on;
        }
    }

    /// <summary>
    /// The project manager of the player: ManagerBase plus the scenes' performers and the chroma
    /// key presets (ChromaKeys/chroma under the root). Presets 0 (key off) and 1 always exist.
    /// </summary>
    [Serializable]
    public class Manager : ManagerBase
    {
        public List<ChromaSetting> chromakey = new List<ChromaSetting>();
        /// <summary>
        /// The current index survives across Load calls and is clamped again at the end of Load.
        /// </summary>
        public int currentChroma;

        public override void Load(string file)
        {
            base.Load(file);
            if (rootElement == null)
            {
                return;
            }
            foreach (Scene s in Scenes)
            {
                // Each scene is matched to its XML element by id. Scenes without an element are
                // skipped.
                XElement scene = GetSceneElement(s.id);
                if (scene == null)
                {
                    continue;
                }
                foreach (XElement e in scene.Elements("performer"))
                {
                    PerformerSettings p = new PerformerSettings();
                    p.SetFromElement(e);
                    // Performers are appended in document order.
                    s.performer.Add(p);
                }
                foreach (View v in s.viewList)
                {
                    XElement performer = GetViewElement(scene, v.id)?.Element("performer");
                    XAttribute index = performer?.Attribute("index");
                    if (index != null)
                    {
                        // A non-numeric index makes TryParse set performerIndex to 0.
                        int.TryParse(index.Value, out v.performerIndex);
                    }
                }
            }
            chromakey.Clear();
            XElement chromaKeys = rootElement.Element("ChromaKeys");
            if (chromaKeys != null)
            {
                foreach (XElement e in chromaKeys.Elements("chroma"))
                {
                    ChromaSetting c = new ChromaSetting();
                    c.SetFromElement(e);
                    chromakey.Add(c);
                }
            }
            while (chromakey.Count < 2)
            {
                // The padding presets keep the class defaults: alphaPow, saturation and contrast
                // at 1, everything else at 0.
                chromakey.Add(new ChromaSetting());
            }
            // This clamps the previous index to the new count. For example, 5 with three presets
            // becomes 2.
            SetChromaKey(currentChroma);
        }

        public void SetChromaKey(int index)
        {
            currentChroma = Mathf.Clamp(index, 0, chromakey.Count - 1);
        }

        public void SwitchChromaKey()
        {
            // Cycles 0, 1, …, Count-1 and back to 0. For example, with Count 3, index 2 goes to 0.
            SetChromaKey((currentChroma + 1) % chromakey.Count);
        }

        public ChromaSetting GetChromaKey()
        {
            return chromakey[currentChroma];
        }

        /// <summary>
        /// Overwrites the current preset or adds the setting as a new current one; save also
        /// writes the project file.
        /// </summary>
        public void SaveChromaKey(ChromaSetting setting, bool overwrite, bool save)
        {
            if (overwrite)
            {
                // The values are copied into the stored instance, so every holder of that object
                // sees the change.
                chromakey[currentChroma].CopyFrom(setting);
            }
            else
            {
                // The copy keeps later edits to setting from altering the stored preset.
                ChromaSetting c = new ChromaSetting();
                c.CopyFrom(setting);
                chromakey.Add(c);
                currentChroma = chromakey.Count - 1;
            }
            // rootElement is always updated in memory. The file is written only when save is true.
            WriteChromaKeys();
            if (save)
            {
                Save();
            }
        }

        /// <summary>
        /// Removes the current preset (the first two stay) and saves.
        /// </summary>
        public void RemoveChromaKey()
        {
            if (currentChroma < 2)
            {
                return;
            }
            chromakey.RemoveAt(currentChroma);
            // Removing the last preset moves the index to the new last one: index 3 of four
            // becomes 2. Otherwise the same index now points at the next preset.
            SetChromaKey(currentChroma);
            WriteChromaKeys();
            Save();
        }

        private void WriteChromaKeys()
        {
            // Only the first ChromaKeys element is removed, and the rebuilt one is appended at the
            // end of the root.
            rootElement.Element("ChromaKeys")?.Remove();
            XElement e = new XElement("ChromaKeys");
            foreach (ChromaSetting c in chromakey)
            {
                e.Add(c.GetElement());
            }
            rootElement.Add(e);
        }
    }
}
