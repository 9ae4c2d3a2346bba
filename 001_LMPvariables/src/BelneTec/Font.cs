/*
 * Defines value-style settings for 3D charts in Unity: text style (Font), placed data sets and
 * their format, per-point descriptions, and Cluster, which lays out InfoStand components side by
 * side under one GameObject. Each class offers CopyFrom and a field-by-field Equals. A Cluster is
 * used in order: Init instantiates the "Cluster" prefab and finds its title text, InitChart
 * configures each InfoStand from a StandPoint and appends it, SetPosition parents the stands under
 * Go and lays them out, and Update pushes scale, format and font to every stand before laying them
 * out again. Methods that touch Go or the title text need Init to have succeeded first.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine.UI;
using System;

namespace BelneTec
{
    /// <summary>
    /// Text style that Cluster.UpdateFont hands to Utils.TMPstyle together with a TextMeshPro
    /// component.
    /// </summary>
    public class Font
    {
        [Range(10, 60)] public int Size = 30;
        [Range(-10, 40)] public float CharacterSpacing = 0f;
        [Range(-10, 40)] public float WordSpacing = 0f;
        public bool GradientEnabled { get; protected set; }
        /// <summary>
        /// While a gradient is enabled, Color is forced to white and lastColor holds the plain
        /// colour to restore.
        /// </summary>
        public Color Color = Color.white, lastColor = Color.white;
        public bool OutlineOn = false;
        public Color OutlineColor = new Color(0, 0, 0, 0.5f);
        public float OutlineThickness = 0.1f;
        public bool UnderlayOn = true;
        public Color UnderlayColor = new Color(0, 0, 0, 0.5f);
        public float UnderlaySoftness = 0.7f;
        public VertexGradient VertexGradient;
        public FontStyles Styles;
        public Font() { }
        public Font(int size) { this.Size = size; }

        /// <summary>
        /// On enable, a gradient that was never assigned is seeded with four copies of the current
        /// Color, so the text keeps its look; Color is then saved into lastColor and set to white.
        /// On disable, lastColor is written back. The previous state is not checked, so a second
        /// call with true copies the forced white into lastColor.
        /// </summary>
        public void EnableGradient(bool mode)
        {
            GradientEnabled = mode;
            if (GradientEnabled)
            {
                if (VertexGradient.Equals(default(VertexGradient)))
                    VertexGradient = new VertexGradient(Color, Color, Color, Color);
                lastColor = Color;
                Color = Color.white;
            }
            else
                Color = lastColor;
        }

        public void CopyFrom(Font other)
        {
            Size = other.Size;
            CharacterSpacing = other.CharacterSpacing;
            WordSpacing = other.WordSpacing;
            // lastColor is set too, so EnableGradient(false) below restores the copied colour and
            // not a stale one. With the gradient on, other.Color is the forced white and the real
            // colour is other.lastColor, which EnableGradient(true) below keeps in lastColor.
            lastColor = Color = other.GradientEnabled ? other.lastColor : other.Color;
            OutlineOn = other.OutlineOn;
            OutlineColor = other.OutlineColor;
            OutlineThickness = other.OutlineThickness;
            UnderlayOn = other.UnderlayOn;
            UnderlayColor = other.UnderlayColor;
            UnderlaySoftness = other.UnderlaySoftness;
            // The gradient is copied before EnableGradient runs, so the unset-gradient check there
            // keeps the copied gradient instead of seeding a new one.
            VertexGradient = other.VertexGradient;
            Styles = other.Styles;
            EnableGradient(other.GradientEnabled);
        }
        /// <summary>
        /// Compares the shared fields first, then only the colour source that is in effect: the
        /// VertexGradient when the gradient is on, Color when it is off. Two fonts with gradients
        /// on and equal gradients are equal even if their saved lastColor differs.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Font other))
                return false;
            if (GradientEnabled != other.GradientEnabled
            || CharacterSpacing != other.CharacterSpacing
            || WordSpacing != other.WordSpacing
            || !Styles.Equals(other.Styles)
            || Size != other.Size
            || OutlineOn != other.OutlineOn
            || !OutlineColor.Equals(other.OutlineColor)
            || OutlineThickness != other.OutlineThickness
            || UnderlayOn != other.UnderlayOn
            || !UnderlayColor.Equals(other.UnderlayColor)
            || UnderlaySoftness != other.UnderlaySoftness)
                return false;

            if (GradientEnabled)
            {
                if (!VertexGradient.Equals(other.VertexGradient))
                    return false;
            }
            else
                if (!Color.Equals(other.Color))
                return false;
            return true;
        }
        public override int GetHashCode() => base.GetHashCode();
    }

    /// <summary>
    /// Base description of a placed chart object: name, title, transform values and a data link. Go
    /// can only be set by subclasses or through CopyFrom.
    /// </summary>
    public class DataSet
    {
        public DataSetType Type;
        public GameObject Go { get; protected set; }
        public string Name = "";
        public string Title = "";
        public Vector3 Position = Vector3.zero;
        public Vector3 Rotation = Vector3.zero;
        public float Scale = 1;
        /// <summary>
        /// The about:blank default is what FromLink turns into an empty string.
        /// </summary>
        public Uri DataLink = new Uri(@"about:blank");
        public string HyperLink = "";
        public int RowStep = 1;

        public DataSet() { }
        /// <summary>
        /// Line breaks in the name become spaces. With a "\n" newline, "a\r\nb" becomes "a\r b"
        /// after the first Replace and then "a  b" with two spaces; with a "\r\n" newline it
        /// becomes "a b".
        /// </summary>
        public DataSet(string name)
        {
            Name = name.Replace(Environment.NewLine, " ").Replace('\r', ' ').Replace('\n', ' ');
        }
        /// <summary>
        /// Go is copied as a reference, so both data sets then point at the same GameObject. Vector
        /// fields are structs and are copied by value.
        /// </summary>
        public void CopyFrom(DataSet other)
        {
            this.Go = other.Go;
            this.Name = other.Name;
            this.Title = other.Title;
            this.Type = other.Type;
            this.Position = other.Position;
            this.Scale = other.Scale;
            this.Rotation = other.Rotation;
            this.DataLink = other.DataLink;
            this.RowStep = other.RowStep;
        }

        /// <summary>
        /// Returns the unescaped original text of DataLink, for example "my%20data.csv" gives "my
        /// data.csv", and returns "" for about:blank. HyperLink is returned only when DataLink is
        /// null.
        /// </summary>
        public string FromLink()
        {
            string s = HyperLink;
            if (DataLink != null)
            {
                s = Uri.UnescapeDataString(DataLink.OriginalString);
                if (s.Equals("about:blank"))
                    s = "";
            }
            return s;
        }

        /// <summary>
        /// Returns true only when obj is a StandDataSet. Position uses Utils.Vector3Equals, while
        /// Rotation uses Vector3.Equals, which needs exact component equality. The Uri comparison
        /// uses the Uri operator, which compares the values of the two links.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is StandDataSet other))
                return false;
            if (!Name.Equals(other.Name)
            || !Title.Equals(other.Title)
            || !Type.Equals(other.Type)
            || RowStep != other.RowStep
            || !Utils.Vector3Equals(Position, other.Position)
            || !Scale.Equals(other.Scale)
            || !Rotation.Equals(other.Rotation))
                return false;
            if (DataLink != other.DataLink)
                return false;
            return true;
        }
        public override int GetHashCode() => base.GetHashCode();
    }

    /// <summary>
    /// Value range and display settings for stands. Cluster.UpdateStand copies the cluster's
    /// instance into every stand, so all stands of a cluster share one format.
    /// </summary>
    public class StandFormat
    {
        public float MaxValue = 100;
        public float MinValue = 0;
        [Range(0, 6)] public int Accuracy;
        public bool Percentage;
        public bool Relative;
        [Range(0, 1)] public float Eccentricity = 0;
        /// <summary>
        /// Gap along local x between neighbouring stands in Cluster.UpdatePosition. A value of zero
        /// or less falls back to 2 * Scale.
        /// </summary>
        public float Step = 2;
        public void CopyFrom(StandFormat other)
        {
            MaxValue = other.MaxValue;
            MinValue = other.MinValue;
            Accuracy = other.Accuracy;
            Percentage = other.Percentage;
            Relative = other.Relative;
            Eccentricity = other.Eccentricity;
            this.Step = other.Step;
        }
        public override bool Equals(object obj)
        {
            if (!(obj is StandFormat other))
                return false;
            if (!Step.Equals(other.Step) || !MaxValue.Equals(other.MaxValue)
                || !MinValue.Equals(other.MinValue)
                || !Accuracy.Equals(other.Accuracy)
                || !Percentage.Equals(other.Percentage)
                || !Relative.Equals(other.Relative)
                || !Eccentricity.Equals(other.Eccentricity))
                return false;
            return true;

        }
        public override int GetHashCode() => base.GetHashCode();
    }
    
    /// <summary>
    /// Per-stand description from which Cluster.InitChart configures an InfoStand.
    /// </summary>
    public class StandPoint
    {
        public string Title = "";
        /// <summary>
        /// Only "\n" is replaced, so a title containing "\r\n" keeps its "\r".
        /// </summary>
        public string TitleLine { get { return Title.Replace("\n", " "); } }
        public SubType SubType = new SubType();
        public Color Color = Color.white;
        public Font Font = new Font();
        public Vector3 Offset = Vector3.zero;
        public float Score = 0;
        public Uri ImageLink = new Uri(@"about:blank");

        /// <summary>
        /// SubType and Font are copied field by field into this point's own objects, so later edits
        /// to other do not show up here. ImageLink is shared as a reference.
        /// </summary>
        public void CopyFrom(StandPoint other)
        {
            this.Title = other.Title; this.SubType.CopyFrom(other.SubType); this.Font.CopyFrom(other.Font); this.Score = other.Score; this.Color = other.Color; this.Offset = other.Offset; this.ImageLink = other.ImageLink;
        }
        /// <summary>
        /// Same unescaping as DataSet.FromLink, but a null link gives "" instead of falling back to
        /// another field.
        /// </summary>
        public string FromLink()
        {
            string s = "";
            if (ImageLink != null)
            {
                s = Uri.UnescapeDataString(ImageLink.OriginalString);
            }
            if (s.Equals("about:blank"))
            {
                s = "";
            }
            return s;
        }

        /// <summary>
        /// Font equality follows Font.Equals, so only the colour source in effect takes part.
        /// Offset uses the tolerant Utils.Vector3Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is StandPoint other))
                return false;
            if (!Title.Equals(other.Title) || !SubType.Equals(other.SubType) || !Font.Equals(other.Font) || !SubType.Equals(other.SubType) || !Utils.Vector3Equals(Offset, other.Offset) || !Score.Equals(other.Score) || !Color.Equals(other.Color))
                return false;
            if (ImageLink != other.ImageLink)
                return false;
            return true;
        }
        public override int GetHashCode() => base.GetHashCode();
    }

    /// <summary>
    /// Data set that also carries its own value format and title font, each held in its own
    /// instance.
    /// </summary>
    public class StandDataSet : DataSet
    {
        public StandFormat StandFormat = new StandFormat();
        public Font Font = new Font();

        public StandDataSet() { }
        public StandDataSet(string name) : base(name) { }
        /// <summary>
        /// Copies the base fields first, then copies format and font into this object's existing
        /// instances, so the references stay distinct from other's.
        /// </summary>
        public void CopyFrom(StandDataSet other)
        {
            DataSet d = other;
            base.CopyFrom(d);
            this.StandFormat.CopyFrom(other.StandFormat);
            this.Font.CopyFrom(other.Font);
        }
        /// <summary>
        /// The base comparison already requires a StandDataSet, so the second type test only
        /// supplies the typed variable used for Font and StandFormat.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DataSet other))
                return false;
            if (!base.Equals(other))
                return false;
            if (!(obj is StandDataSet stand))
                return false;
            if (!Font.Equals(stand.Font) || !StandFormat.Equals(stand.StandFormat))
                return false;
            return true;
        }
        public override int GetHashCode() => base.GetHashCode();
    }

    /// <summary>
    /// Group of InfoStand components placed in a row under one GameObject, with chart, legend,
    /// label and axis settings.
    /// </summary>
    public class Cluster : StandDataSet
    {

        /// <summary>
        /// Filled in InitChart order. MoveStand swaps entries by the same index in both Stands and
        /// Point, so the two lists must stay index-aligned.
        /// </summary>
        public List<InfoStand> Stands { get; protected set; } = new List<InfoStand>();
        public GraphSetting GraphSetting = new GraphSetting();
        public PieSetting PieSetting = new PieSetting();
        public BarSetting BarSetting = new BarSetting();
        public bool Rising = false;
        public bool Offset = true;
        public float ExtraSpace = 0f;
        public Legend Legend = new Legend();
        public List<Category> LegendCategories = new List<Category>();
        public ItemLabel ItemLabel;
        public IveLabel IveLabel = new IveLabel();
        public List<IveLabelCategory> IveLabelCategories = new List<IveLabelCategory>();
        public CommonAxis CommonAxis = new CommonAxis();
        public Axis Horizontal = new Axis();
        public Axis Vertical = new Axis();
        /// <summary>
        /// Set by Init from the prefab's "Descrizione" child. UpdateFont, EnableTitle and
        /// UpdateText dereference it.
        /// </summary>
        private TextMeshPro textMeshPro;
        public List<StandPoint> Point = new List<StandPoint>();
        public List<SubType> ListOfSubType = new List<SubType>();

        /// <summary>
        /// Type still has its default value here, because neither constructor assigns it before
        /// ItemLabel is built.
        /// </summary>
        public Cluster()
        {
            ItemLabel = new ItemLabel(Type);
        }
        public Cluster(string name) : base(name)
        {
            ItemLabel = new ItemLabel(Type);
        }
        /// <summary>
        /// Settings objects are copied into this cluster's own instances. CommonAxis, Horizontal,
        /// Vertical, textMeshPro and Go are shared references. Point, ListOfSubType and Stands
        /// become new lists holding the same items. Categories are deep-copied, and the loop reads
        /// IveLabelCategories at each index of other.LegendCategories, so that list must be at
        /// least as long.
        /// </summary>
        public void CopyFrom(Cluster other)
        {
            base.CopyFrom(other);
            this.GraphSetting.CopyFrom(other.GraphSetting);
            this.BarSetting.CopyFrom(other.BarSetting);
            this.PieSetting.CopyFrom(other.PieSetting);
            this.Legend.CopyFrom(other.Legend);
            this.ItemLabel.CopyFrom(other.ItemLabel);
            this.IveLabel.CopyFrom(other.IveLabel);
            this.CommonAxis = other.CommonAxis;
            this.Horizontal = other.Horizontal;
            this.Vertical = other.Vertical;
            LegendCategories = new List<Category>();
            IveLabelCategories = new List<IveLabelCategory>();
            for (int i = 0; i < other.LegendCategories.Count; i++)
            {
                LegendCategories.Add(other.LegendCategories[i].DeepCopy());
                IveLabelCategories.Add(other.IveLabelCategories[i].DeepCopy());
            }
            Point = new List<StandPoint>(other.Point);
            ListOfSubType = new List<SubType>(other.ListOfSubType);
            Stands = new List<InfoStand>(other.Stands);
            this.textMeshPro = other.textMeshPro;
            this.Rising = other.Rising;
            this.Offset = other.Offset;
            this.ExtraSpace = other.ExtraSpace;
        }

        /// <summary>
        /// Destroys Go at once, together with any stands that SetPosition parented under it. Go
        /// then still refers to the destroyed object, which Unity's null check reports as null.
        /// </summary>
        public void Clear()
        {
            Stands.Clear();
            Point.Clear();
            ListOfSubType.Clear();
            UnityEngine.Object.DestroyImmediate(Go);
        }

        /// <summary>
        /// Loads and instantiates the "Cluster" prefab from Resources and keeps it inactive. If the
        /// prefab is missing, the method returns early and textMeshPro stays unset. The loop
        /// afterwards collects each valid SubType once, and Contains decides duplicates through
        /// SubType.Equals, that is, by the index pair alone.
        /// </summary>
        public void Init()
        {
            Go = (UnityEngine.Object.Instantiate(Resources.Load(@"Cluster", typeof(GameObject))) as GameObject);
            if (Go == null)
                return;
            Go.SetActive(false);
            Go.name = Name;
            Go.transform.position = Position;
            textMeshPro = Go.transform.Find(@"Descrizione").GetComponent<TextMeshPro>();

            UpdateFont();
            foreach (StandPoint p in Point)
            {
                if (p.SubType.Is() && !ListOfSubType.Contains(p.SubType))
                    ListOfSubType.Add(p.SubType); 
            }
        }

        /// <summary>
        /// Layout must come first, because UpdateText measures the stand positions it produces.
        /// </summary>
        public void UpdatePosition()
        {
            UpdatePosition(Stands);
            UpdateText();
        }

        /// <summary>
        /// Centres the active stands on local x = 0, one gap d apart; inactive stands keep their
        /// last position. With three stands and d = 2, count / 2 = 1, so z starts at -2 and the
        /// stands go to -2, 0 and 2. With four stands, z = -4 + 1 = -3, giving -3, -1, 1 and 3.
        /// </summary>
        public void UpdatePosition(List<InfoStand> stands)
        {
            List<InfoStand> active = stands.FindAll(x => x.transform.gameObject.activeSelf);
            if (active.Count == 0)
                return;
            // Sorting ascending and then reversing puts the largest Value first, at the most
            // negative x.
            if (Rising)
            {
                active = active.OrderBy(o => o.Value).ToList();
                active.Reverse();
            }
            // For example, Step 0, Scale 1.5 and ExtraSpace 0.5 give d = 2 * 1.5 + 0.5 = 3.5.
            float d = (StandFormat.Step > 0 ? StandFormat.Step : 2 * Scale) + ExtraSpace;
            float z = active.Count % 2 == 0 ? -d * (float)(active.Count / 2) + d / 2 : -d * (float)(active.Count / 2);
            foreach (InfoStand p in active)
            {

                p.transform.localPosition = new Vector3(z, 0, 0);
                // The stand's own Offset is added on top of its slot position.
                if (Offset)
                    p.transform.localPosition += p.Offset;
                z += d;
            }
        }

        /// <summary>
        /// The `if (p)` test uses Unity's object check, so destroyed stands are skipped. Only the y
        /// rotation is applied to Go. The layout runs last, after scale and format have been
        /// updated.
        /// </summary>
        public void Update()
        {
            foreach (InfoStand p in Stands)
            {
                if (p)
                {
                    UpdateStand(p);
                    p.transform.localScale = Scale * Vector3.one;
                }
            }
            UpdateFont();
            if (Go)
                Go.transform.SetPositionAndRotation(Position, Quaternion.Euler(0, Rotation.y, 0));
            UpdatePosition();
        }

        /// <summary>
        /// The format is copied before SetEccentricity runs, so the stand works with the cluster's
        /// current Eccentricity.
        /// </summary>
        private void UpdateStand(InfoStand p)
        {
            if (!p)
                return;
            p.UpdateFont();
            p.StandFormat.CopyFrom(StandFormat);
            p.SetEccentricity();
        }

        private void UpdateFont()
        {
            textMeshPro.text = Title;
            Utils.TMPstyle(textMeshPro, Font);
        }

        /// <summary>
        /// The stand is initialised before anything else is set. The cluster's format is copied in
        /// through UpdateStand, and ScoreText is filled before SetValue runs. SubType is assigned
        /// as a reference, so the stand and the point share one object. The stand is appended last,
        /// which keeps Stands in the same order as the points it was built from.
        /// </summary>
        public void InitChart(InfoStand p, StandPoint point, bool LookAtCamera)
        {
            p.Init();
            p.LookAtCamera = LookAtCamera;
            p.AutoUpdate = false;
            p.Font.CopyFrom(point.Font);
            p.UpdateFont();
            UpdateStand(p);
            p.Offset = point.Offset;
            p.Title = point.Title;
            p.SubType = point.SubType;
            p.ScoreText = point.Score.ToString();
            p.SetValue();
            p.Color = point.Color;
            p.SetImage(point.FromLink());
            p.Reset();
            Stands.Add(p);
        }

        /// <summary>
        /// Stands are parented to Go and then laid out; the layout overwrites their local
        /// positions, so their world positions before parenting do not matter. Go must already
        /// exist.
        /// </summary>
        public void SetPosition()
        {
            if (Stands.Count == 0) return;
            foreach (InfoStand p in Stands)
                p.transform.SetParent(Go.transform);
            UpdatePosition();
        }

        public void EnableTitle(bool mode) { textMeshPro.enabled = mode; }

        public void EnableAll(bool mode)
        {
            foreach (InfoStand p in Stands)
            {
                if (p && p.gameObject)
                    p.gameObject.SetActive(mode);
            }
        }

        /// <summary>
        /// Shows the stands whose SubType index pair matches and hides the rest. It does not lay
        /// them out again, so UpdatePosition must be called afterwards to close the gaps.
        /// </summary>
        public List<InfoStand> EnableSubType(SubType subtype)
        {
            List<InfoStand> stands = SubType(subtype);
            foreach (InfoStand p in stands)
                p.gameObject.SetActive(true);
            foreach (InfoStand p in NotSubType(subtype))
                p.gameObject.SetActive(false);
            return stands;
        }

        /// <summary>
        /// Go's scale is set to one while measuring and then restored, so the heights come out
        /// unscaled. The score of each stand sums its world y, its title rect's y, a tenth of its y
        /// scale and its scaled preferred title height. heightMax is returned relative to the
        /// cluster and the winning stand's y. Stands must not be empty, because maxRect is
        /// dereferenced.
        /// </summary>
        private InfoStand GetMaxRect(out float heightMax)
        {
            Vector3 scale = Go.transform.localScale;
            Go.transform.localScale = Vector3.one;
            heightMax = float.MinValue;
            InfoStand maxRect = null;
            foreach (InfoStand p in Stands)
            {
                float curMax = p.transform.position.y + p.TitoloText.rectTransform.position.y + p.transform.localScale.y * 0.1f + p.TitoloText.preferredHeight * p.TitoloText.rectTransform.localScale.y * p.transform.localScale.y;
                if (curMax > heightMax)
                {
                    maxRect = p;
                    heightMax = curMax;
                }
            }
            heightMax = (heightMax - (Position.y + maxRect.transform.position.y));
            Go.transform.localScale = scale;
            return maxRect;
        }

        /// <summary>
        /// Stretches the cluster title across the active stands and places it at the height of the
        /// tallest stand title. GetMaxRect measures all stands, including inactive ones.
        /// </summary>
        public void UpdateText()
        {
            List<InfoStand> active = Stands.FindAll(x => x.transform.gameObject.activeSelf);
            if (active.Count == 0) return;
            if (Rising)
            {
                active = active.OrderBy(o => o.Value).ToList();
                active.Reverse();
            }
            InfoStand maxRect = GetMaxRect(out float height);
            RectTransform max = maxRect.TitoloText.rectTransform, first = active[0].TitoloText.rectTransform, last = active[active.Count - 1].TitoloText.rectTransform;
            Go.transform.rotation = Quaternion.identity;
            // Go's rotation is cleared just before this line so the x positions are measured along
            // the unrotated axis. Example: first stand at x = -2, last at x = 2, Scale 1, title x
            // scale 0.1 and width 10 give (20 + 5) - (-20 - 5) = 50.
            float l = ((active[active.Count - 1].transform.position.x / (Scale * last.localScale.x)) + last.sizeDelta.x / 2f) - ((active[0].transform.position.x / (Scale * first.localScale.x)) - first.sizeDelta.x / 2f);
            Go.transform.rotation = Quaternion.Euler(0, Rotation.y, 0);

            // The cluster title takes the scale of the tallest title's rect multiplied by its
            // stand's scale.
            textMeshPro.rectTransform.localScale = Vector3.Scale(max.localScale, maxRect.transform.localScale);
            textMeshPro.rectTransform.sizeDelta = new Vector3(Mathf.Abs(l), max.sizeDelta.y);
            textMeshPro.rectTransform.localPosition = new Vector3(0, height, 0);
        }

        /// <summary>
        /// Returns the first stand with this title, or null when none matches.
        /// </summary>
        public InfoStand GetStand(string Title) => Stands.Find(x => x.Title == Title);

        /// <summary>
        /// Swaps a stand with its left or right neighbour, wrapping around at the ends; with three
        /// stands, moving index 0 left swaps it with index 2. The offsets are swapped back, so each
        /// slot keeps its offset while the stands change places, and Point is swapped the same way.
        /// The method returns the new index, or -1 when there are fewer than two stands or the
        /// title is not found.
        /// </summary>
        public int MoveStand(string Title, bool left = true)
        {
            if (Stands.Count <= 1)
                return -1;
            int i = Stands.FindIndex(x => x.Title == Title);
            if (i < 0) return -1;
            int init = i, end;
            if (left)
            {
                end = init - 1;
                if (end < 0) end = Stands.Count - 1;
            }
            else
            {
                end = init + 1;
                if (end >= (Stands.Count)) end = 0;
            }
            Vector3 ps = Stands[init].Offset;
            Stands[init].Offset = Stands[end].Offset;
            Stands[end].Offset = ps;
            InfoStand tmp = Stands[init];
            Stands[init] = Stands[end];
            Stands[end] = tmp;
            ps = Point[init].Offset;
            Point[init].Offset = Point[end].Offset;
            Point[end].Offset = ps;
            StandPoint tmps = Point[init];
            Point[init] = Point[end];
            Point[end] = tmps;
            return end;
        }

        /// <summary>
        /// Matches by SubType.Equals, so only the index pair counts, not the names.
        /// </summary>
        public List<InfoStand> SubType(SubType s)
        {
            return Stands.FindAll(x => x.SubType.Equals(s));
        }

        public List<InfoStand> NotSubType(SubType s)
        {
            return Stands.FindAll(x => !x.SubType.Equals(s));
        }
        /// <summary>
        /// Compares the inherited fields, the settings and the categories. Stands, Point, the axes,
        /// Rising, Offset and ExtraSpace are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Cluster other))
                return false;
            if (!base.Equals(other))
                return false;
            if (!GraphSetting.Equals(other.GraphSetting))
                return false;
            if (!BarSetting.Equals(other.BarSetting))
                return false;
            if (!PieSetting.Equals(other.PieSetting))
                return false;
            if (!Legend.Equals(other.Legend))
                return false;
            if (!IveLabel.Equals(other.IveLabel))
                return false;
            if (!ItemLabel.Equals(other.ItemLabel))
                return false;
            if (LegendCategories.Count != other.LegendCategories.Count)
                return false;
            for (int i = 0; i < other.LegendCategories.Count; i++)
            {
                if (!LegendCategories[i].Equals(other.LegendCategories[i]))
                    return false;
                if (!IveLabelCategories[i].Equals(other.IveLabelCategories[i]))
                    return false;
            }
            return true;
        }
        public override int GetHashCode() => base.GetHashCode();
    }

    /// <summary>
    /// Identifies a sub-group by a cluster index and a point index. The two strings are labels
    /// only.
    /// </summary>
    public class SubType
    {
        public string cluster = "";
        public string point = "";
        public int clusterIndex = -1;
        public int pointIndex = -1;

        public SubType() { }
        public SubType(string c, string p) : this(c, p, -1, -1) { }
        public SubType(int ci, int pi) : this("", "", ci, pi) { }
        public SubType(string c, string p, int ci, int pi)
        {
            cluster = c;
            point = p;
            clusterIndex = ci;
            pointIndex = pi;
        }
        public void CopyFrom(SubType other)
        {
            cluster = other.cluster;
            point = other.point;
            clusterIndex = other.clusterIndex;
            pointIndex = other.pointIndex;
        }
        /// <summary>
        /// Both indices must be zero or greater. A default instance (-1, -1) and one built only
        /// from names are not valid; (0, 0) is.
        /// </summary>
        public bool Is() => clusterIndex >= 0 && !(pointIndex < 0);
        /// <summary>
        /// Only the indices are compared, so ("x", "y", 1, 2) equals ("", "", 1, 2).
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SubType other))
                return false;
            if (clusterIndex != other.clusterIndex
                || pointIndex != other.pointIndex)
                return false;
            return true;
        }
        public override int GetHashCode() => base.GetHashCode();
    }

    /// <summary>
    /// Serializable label entry for a chart. A null subtype keeps the default SubType, whose
    /// indices are -1.
    /// </summary>
    [System.Serializable]
    public class Content
    {
        public string Label = "";
        public bool isSubType = false;
        public SubType SubType = new SubType();
        public bool Rising = false;
        public Content() { }
        public Content(string label, bool rising = false, bool issutype = false, SubType subtype = null)
        {
            Label = label;
            Rising = rising;
            isSubType = issutype;
            if (subtype != null) SubType = subtype;
        }
    }
}
