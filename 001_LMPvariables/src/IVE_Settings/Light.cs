/*
 * Keeps the settings of one directional light, pushes them onto a Unity light and reads them back,
 * writes them to a "light" XML element and reads them from one, and compares two sets of settings.
 * Init must run first to bind l. Until then, Reset and SetFromTransform do nothing.
 */
using System;
using System.Xml.Linq;
using UnityEngine;

namespace IVE_Settings
{
    /// <summary>
    /// Settings of a directional light (environment/light): on or off, rotation, intensity, shadows
    /// and colour, with the scene light l they are applied to.
    /// </summary>
    [Serializable]
    public class Light
    {
        /// <summary>
        /// The scene light these settings drive. It is null until Init runs, and CopyFrom may share
        /// it with another instance.
        /// </summary>
        public UnityEngine.Light l;
        public bool active = true;
        /// <summary>
        /// Euler angles in degrees, turned into a rotation through Quaternion.Euler.
        /// </summary>
        public Vector3 rotation = new Vector3(50f, -30f, 0f);
        public float intensity = 1f;
        public LightShadows shadowType = LightShadows.Soft;
        public float shadowStrength = 0.8f;
        public Color color = Color.white;

        /// <summary>
        /// Takes the light on t and gives it these settings.
        /// </summary>
        public void Init(Transform t)
        {
            l = t.GetComponent<UnityEngine.Light>();
            // Pushing the stored values right after binding makes the scene light match these
            // settings at once.
            Reset();
        }

        /// <summary>
        /// Applies the settings to the light.
        /// </summary>
        public void Reset()
        {
            // Unity's bool conversion of an Object also treats a destroyed light as missing.
            if (!l)
            {
                return;
            }
            // active switches the whole GameObject on or off, not just the Light component.
            l.gameObject.SetActive(active);
            l.transform.rotation = Quaternion.Euler(rotation);
            l.intensity = intensity;
            l.shadows = shadowType;
            l.shadowStrength = shadowStrength;
            l.color = color;
        }

        /// <summary>
        /// Reads the settings back from the light.
        /// </summary>
        public void SetFromTransform()
        {
            if (!l)
            {
                return;
            }
            active = l.gameObject.activeSelf;
            // eulerAngles comes back in the 0..360 range, so a rotation of (50, -30, 0) reads back
            // as (50, 330, 0). Equals compares orientations, so the two still count as equal.
            rotation = l.transform.eulerAngles;
            intensity = l.intensity;
            shadowType = l.shadows;
            shadowStrength = l.shadowStrength;
            color = l.color;
        }

        public void CopyFrom(Light other)
        {
            // Only the reference is copied, so both instances then drive the same scene light.
            l = other.l;
            active = other.active;
            rotation = other.rotation;
            intensity = other.intensity;
            shadowType = other.shadowType;
            shadowStrength = other.shadowStrength;
            color = other.color;
        }

        public XElement GetElement()
        {
            // The float and bool values use ToString with the current culture. The vector is
            // written as "(x, y, z)" with three decimals, and the colour as "RGBA(r, g, b, a)".
            return new XElement("light",
                new XAttribute("active", active.ToString()),
                new XAttribute("rotation", rotation.ToString("F3")),
                new XAttribute("intensity", intensity.ToString()),
                new XAttribute("color", color.ToString("F3")),
                new XAttribute("shadowType", shadowType.ToString()),
                new XAttribute("shadowStrength", shadowStrength.ToString()));
        }

        public void SetFromElement(XElement e)
        {
            if (e == null)
            {
                return;
            }
            // Every attribute is optional: a missing one leaves its field as it was, and a null
            // element changes nothing.
            XAttribute att = e.Attribute("active"); if (att != null) active = SettingManager.ConvertToBool(att.Value);
            att = e.Attribute("rotation"); if (att != null)
            {
                float[] v = (float[])Engine.setting.getValFromString("Vector", att.Value);
                rotation = new Vector3(v[0], v[1], v[2]);
            }
            att = e.Attribute("intensity"); if (att != null) intensity = SettingManager.ConvertToFloat(att.Value);
            att = e.Attribute("color"); if (att != null)
            {
                float[] v = (float[])Engine.setting.getValFromString("Vector", att.Value);
                // Only the first three values are used, and the three-argument Color constructor
                // sets alpha to 1. Any alpha that was written is therefore not restored.
                color = new Color(v[0], v[1], v[2]);
            }
            // When parsing fails, Enum.TryParse sets its out value to the default,
            // LightShadows.None, so an unknown name turns shadows off.
            att = e.Attribute("shadowType"); if (att != null) Enum.TryParse(att.Value, true, out shadowType);
            att = e.Attribute("shadowStrength"); if (att != null) shadowStrength = SettingManager.ConvertToFloat(att.Value);
        }

        public override bool Equals(object obj)
        {
            Light o = obj as Light;
            // Rotations are compared as orientations and not as raw Euler triples. Floats are
            // compared with Mathf.Approximately, and colours with Color's own == operator.
            return o != null && active == o.active && Quaternion.Angle(Quaternion.Euler(rotation), Quaternion.Euler(o.rotation)) == 0f &&
                Mathf.Approximately(intensity, o.intensity) &&
                shadowType == o.shadowType && Mathf.Approximately(shadowStrength, o.shadowStrength) && color == o.color;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
