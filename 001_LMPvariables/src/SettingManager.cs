/*
 * Keeps the application's settings as one ordered list of entries, where each entry's GUI type
 * picks the value holder it carries, and groups name those entries by their index in the list.
 * Init builds the built-in entries first and then loads an XML file. That file's StandardSettings
 * section refines built-in entries by id, and its CustomSettings section appends new entries and
 * groups. Other code reads values by id through the typed getters, writes them from strings, and
 * sends key events through ProcessSettingEvent, which runs built-in actions and saves the list
 * back in the same two-section XML layout. Nested classes supply the value holders, a menu grid
 * model and an IMGUI combo box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using UnityEngine;

public class SettingManager : MonoBehaviour
{

    #region Properties

    /// <summary>
    /// A plain position plus Euler-angle rotation pair, filled either from a Transform or by
    /// getPointVal from a Point setting.
    /// </summary>
    public class Point
    {
        public Vector3 position = Vector3.zero;
        public Vector3 rotation = Vector3.zero;

        public Point() { }
        public Point(Transform t)
        {
            position = t.position;
            rotation = t.rotation.eulerAngles;
        }
        /// <summary>
        /// Joins both vectors into one parenthesised list by dropping the closing parenthesis of
        /// the position and the opening one of the rotation: (1.0, 2.0, 3.0) and (0.0, 90.0, 0.0)
        /// give "(1.0, 2.0, 3.0,0.0, 90.0, 0.0)". It is declared without override, so calls through
        /// an object reference use the base ToString.
        /// </summary>
        public string ToString()
        {
            string p = position.ToString();
            string r = rotation.ToString();
            return p.Substring(0, p.Length - 1) + "," + r.ToString().Substring(1, r.Length - 1);
        }
    }
    /// <summary>
    /// Min and max corners returned by getBoxVal; both stay zero when the id is missing or is not a
    /// Box setting.
    /// </summary>
    public class Box
    {
        public Vector3 min = Vector3.zero;
        public Vector3 max = Vector3.zero;

        public Box() { }
    }

    /// <summary>
    /// Taken from the same GameObject in Init.
    /// </summary>
    public HelpWindow HelpWindow;
    /// <summary>
    /// Stays false from Start until Init has built, loaded and applied every setting.
    /// </summary>
    public bool Initialized { get; protected set; }
    /// <summary>
    /// Groups refer to entries by their index in this list, and entries are only ever appended,
    /// never removed or reordered, so those indexes stay valid for the object's lifetime.
    /// </summary>
    public List<settingBase> SettingsList { get; protected set; } = new List<settingBase>();
    public List<settingGroup> SettingsGroups { get; protected set; } = new List<settingGroup>();
    /// <summary>
    /// Root element of whichever settings XML getSettings managed to load; null when none could be
    /// loaded.
    /// </summary>
    public XElement settingsRoot { get; protected set; }
    public KeyCode FineTuning { get; protected set; } = KeyCode.LeftAlt;
    /// <summary>
    /// Set by Init to the Setting folder under Application.persistentDataPath; ClearLocalSettings
    /// empties it.
    /// </summary>
    public string SettingDirectory { get; protected set; } = "";

    /// <summary>
    /// Filled by Init with "Mouse1" and "Mouse2"; IsSettingEvent accepts these names even when no
    /// setting's keyCode matches them.
    /// </summary>
    List<string> CameraControl = new List<string>();
    /// <summary>
    /// Stays empty until the first ScreenShoot call, which uses the empty value as its cue to run
    /// SetScreenShootDir.
    /// </summary>
    string screenShootDir = "";
    string prefissoScreenShoot = "";
    int screenshoot_counter;

    public class settingButton
    {
        public settingButton() { }
    }
    /// <summary>
    /// Setting the default also sets the current value. Setting CurrentValue alone leaves the
    /// default untouched, and a group reset then restores that default.
    /// </summary>
    public class settingToggle
    {
        bool defaultValue;
        public bool CurrentValue { get; set; }
        public bool DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = CurrentValue = value; }
        }

        public settingToggle()
        {
            CurrentValue = defaultValue = false;
        }
        /// <summary>
        /// Same effect as assigning DefaultValue: both values become b.
        /// </summary>
        public void Init(bool b)
        {
            CurrentValue = defaultValue = b;
        }
    }

    /// <summary>
    /// One entry of a MenuColumn. Its Label may carry a check-mark prefix added by MenuGrid.
    /// </summary>
    public class MenuItem
    {
        public bool Visible = false;
        public string Label = "";
        public bool Enabled = true;
        public MenuItem(string l) { Label = l; }
    }
    /// <summary>
    /// A header with its items. CheckList columns show a check mark on the last picked item, and
    /// LastSelected tracks it.
    /// </summary>
    public class MenuColumn
    {
        public bool CheckList = false;
        public MenuItem LastSelected = null;
        public bool Visible { get; protected set; }
        public string Header = "";
        public bool Enabled = true;
        public List<MenuItem> Item = new List<MenuItem>();
        /// <summary>
        /// The first string becomes the header and the rest become items, so the list needs at
        /// least one element or item[0] throws. GetEnabled and GetVisible return the same
        /// header-first shape.
        /// </summary>
        public MenuColumn(List<string> item)
        {
            Header = item[0];
            for (int i = 1; i < item.Count; i++)
            {
                Item.Add(new MenuItem(item[i]));
            }
        }
        /// <summary>
        /// Matches on the end of the label, so a check-list item still matches after MenuGrid has
        /// prefixed a mark: "☒ Grid" is found with "Grid". With several matching labels the first
        /// one wins.
        /// </summary>
        public MenuItem GetItem(string item)
        {
            return Item.Find(x => x.Label.EndsWith(item));
        }
        /// <summary>
        /// Returns -1 when nothing matches; SetSelectedItem treats that as "close everything".
        /// </summary>
        public int GetItemIndex(string item)
        {
            return Item.FindIndex(x => x.Label.EndsWith(item));
        }
        /// <summary>
        /// Header first, then the enabled labels, with their check-mark prefixes kept as they are.
        /// </summary>
        public List<string> GetEnabled()
        {
            List<string> enab = Item.Where(x => x.Enabled == true).Select(x => x.Label).ToList<string>();
            enab.Insert(0, Header);
            return enab;
        }
        public List<string> GetVisible()
        {
            List<string> enab = Item.Where(x => x.Visible == true && x.Enabled == true).Select(x => x.Label).ToList<string>();
            enab.Insert(0, Header);
            return enab;
        }
        /// <summary>
        /// Showing or hiding a column shows or hides all of its items with it.
        /// </summary>
        public void SetVisible(bool mode)
        {
            Visible = mode;
            foreach (MenuItem m in Item)
                m.Visible = mode;
        }
    }
    /// <summary>
    /// Holds the menu columns. On check-list columns every label is prefixed with CHECKED or
    /// UNCHECKED, and a selection is reported through OnSelect with that prefix stripped.
    /// </summary>
    public class MenuGrid
    {
        public delegate void OnSelectedCallback(string header, string voice);
        /// <summary>
        /// Static, so all grids share one handler. SetSelectedItem invokes it without a null check,
        /// so it must be assigned before a valid item is selected.
        /// </summary>
        public static OnSelectedCallback OnSelect = null;
        public List<MenuColumn> Columns { get; protected set; } = new List<MenuColumn>();
        Vector2 MinAreaSize = Vector2.zero;
        readonly string CHECKED = "☒ ";
        readonly string UNCHECKED = "☐ ";
        /// <summary>
        /// A check-list column gets every label prefixed with UNCHECKED as soon as it is added.
        /// </summary>
        public void Add(MenuColumn mc)
        {
            Columns.Add(mc);
            UnCheckColumn(mc);
        }
        /// <summary>
        /// Replaces the column that has the same header; a header that is not present is ignored.
        /// </summary>
        public void UpdateColumn(MenuColumn mc)
        {
            int idx = Columns.FindIndex(x => x.Header == mc.Header);
            if (idx < 0)
                return;
            Columns[idx] = mc;
        }
        /// <summary>
        /// Swaps the positions of two columns found by header; nothing moves if either header is
        /// missing.
        /// </summary>
        public void Swap(string from, string to)
        {
            int f = Columns.FindIndex(x => x.Header == from);
            if (f < 0)
                return;
            int t = Columns.FindIndex(x => x.Header == to);
            if (t < 0)
                return;
            MenuColumn mc = Columns[f];
            Columns[f] = Columns[t];
            Columns[t] = mc;
        }
        /// <summary>
        /// Strips any existing mark before adding UNCHECKED, so repeated calls never stack prefixes
        /// on a label.
        /// </summary>
        void UnCheckColumn(MenuColumn mc)
        {
            if (!mc.CheckList)
                return;
            foreach (MenuItem mi in mc.Item)
                mi.Label = UNCHECKED + LabelUnCkech(mi.Label);
            mc.LastSelected = null;
        }
        public MenuColumn GetColumn(string header)
        {
            return Columns.Find(x => x.Header == header);
        }
        public bool Opened()
        {
            foreach (MenuColumn cl in Columns)
            {
                if (cl.Visible)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// x is the column count and y the longest item count, with headers not counted: columns of
        /// 3 and 5 items give (2, 5).
        /// </summary>
        public Vector2 GetGridSize()
        {
            Vector2 grid = new Vector2(Columns.Count, 0);
            for (int i = 0; i < Columns.Count; i++)
            {
                if (grid.y < Columns[i].Item.Count)
                    grid.y = Columns[i].Item.Count;
            }
            return grid;
        }
        /// <summary>
        /// Lays the columns side by side: widths add up, and the height is that of the tallest
        /// column cell.
        /// </summary>
        public Vector2 GetCompactSize(GUIStyle style)
        {
            Vector2 area = Vector2.zero;
            foreach (MenuColumn mc in Columns)
            {
                Vector2 size = GetAreaSize(mc, style);
                if (size.y > area.y)
                    area.y = size.y;
                area.x += size.x;
            }
            return area;
        }
        /// <summary>
        /// Returns the widest and tallest single line among the header and the items, which is the
        /// size of one cell, not the column's total height.
        /// </summary>
        public Vector2 GetAreaSize(MenuColumn mc, GUIStyle style)
        {
            Vector2 cS = style.CalcSize(new GUIContent(mc.Header));

            foreach (MenuItem item in mc.Item)
            {
                Vector2 iS = style.CalcSize(new GUIContent(item.Label));
                if (iS.x > cS.x)
                    cS.x = iS.x;
                if (iS.y > cS.y)
                    cS.y = iS.y;
            }

            return cS;
        }
        /// <summary>
        /// One cell size that fits every column, starting from MinAreaSize (zero), for a grid of
        /// equal cells.
        /// </summary>
        public Vector2 GetAreaSize(GUIStyle style)
        {
            Vector2 area = MinAreaSize;
            foreach (MenuColumn mc in Columns)
            {
                Vector2 size = GetAreaSize(mc, style);
                if (size.y > area.y)
                    area.y = size.y;
                if (size.x > area.x)
                    area.x = size.x;
            }
            return area;
        }
        public List<MenuColumn> Enabled()
        {
            return Columns.FindAll(x => x.Enabled);
        }
        /// <summary>
        /// Hides every column first, so at most one column is open at a time.
        /// </summary>
        public void ActivateSubMenu(MenuColumn mc)
        {
            Reset();
            mc.SetVisible(true);
        }
        /// <summary>
        /// A null item selects the first entry. An unknown label gives index -1, which closes the
        /// menu without selecting anything.
        /// </summary>
        public void SetSelectedItem(MenuColumn mc, string item = null)
        {
            if (item == null)
                SetSelectedItem(mc, 0);
            else
                SetSelectedItem(mc, mc.GetItemIndex(item));
        }
        /// <summary>
        /// For a valid pick, marks the check, remembers the item, reports the header and the
        /// unmarked label, then closes all columns. A null column or an out-of-range index only
        /// closes them.
        /// </summary>
        void SetSelectedItem(MenuColumn mc, int itemIndex)
        {
            if (mc == null || itemIndex < 0 || itemIndex >= mc.Item.Count)
                Reset();
            else
            {
                if (mc.CheckList)
                    SetChecked(mc, itemIndex);

                mc.LastSelected = mc.Item[itemIndex];
                OnSelect(mc.Header, LabelUnCkech(mc.LastSelected.Label));
                Reset();
            }
        }
        /// <summary>
        /// Compares the full label exactly, so on a check-list column oldLabel must include its
        /// mark prefix.
        /// </summary>
        public void SetItemLabel(string header, string oldLabel, string newLabel)
        {
            MenuColumn mc = Columns.Find(x => x.Header == header);
            if (mc == null)
                return;
            int itemIndex = mc.Item.FindIndex(x => x.Label == oldLabel);
            if (itemIndex >= 0)
                mc.Item[itemIndex].Label = newLabel;
        }
        public void Reset()
        {
            foreach (MenuColumn mc in Columns)
                mc.SetVisible(false);
        }
        public void SetChecked(MenuColumn mc, string item)
        {
            SetChecked(mc, mc.GetItemIndex(item));
        }
        /// <summary>
        /// Clears every mark first, so at most one item is checked. An out-of-range index leaves
        /// the column fully unchecked with LastSelected null.
        /// </summary>
        public void SetChecked(MenuColumn mc, int index)
        {
            if (!mc.CheckList)
                return;
            UnCheckColumn(mc);
            if (index < 0 || index >= mc.Item.Count)
                return;

            mc.Item[index].Label = CHECKED + LabelUnCkech(mc.Item[index].Label);
            mc.LastSelected = mc.Item[index];
        }
        /// <summary>
        /// Removes both marks wherever they appear and trims leading spaces, giving back the bare
        /// label.
        /// </summary>
        public string LabelUnCkech(string l)
        {
            return l.Replace(CHECKED, "").Replace(UNCHECKED, "").TrimStart();
        }
    }
    /// <summary>
    /// A setting whose value is the text of the selected ComboBox entry. The defaultValue field
    /// changes only in Init; the DefaultValue setter just moves the selection, so a reset returns
    /// to the entry chosen at Init.
    /// </summary>
    public class settingSelection
    {
        public ComboBox comboBoxControl;
        string defaultValue;
        string currentValue;
        public string DefaultValue
        {
            get { return defaultValue; }
            set { setVal(value); }
        }
        public string CurrentValue
        {
            get { return getVal(); }
            set { setVal(value); }
        }
        public int CurrentIndex
        {
            get { return comboBoxControl.SelectedItemIndex; }
            set { comboBoxControl.SelectedItemIndex = value; }
        }
        public settingSelection()
        {
            Init();
        }
        /// <summary>
        /// Builds an empty combo box and keeps the close callback of any previous one, so a hook
        /// attached by the UI survives re-initialisation.
        /// </summary>
        public void Init()
        {
            GUIContent[] contents = new GUIContent[] { };
            defaultValue = "";
            ComboBox.OnClose tmp = comboBoxControl?.OnCloseCallback;
            comboBoxControl = new ComboBox(new Rect(0, 0, 1, 1), new GUIContent(""), contents);
            comboBoxControl.OnCloseCallback = tmp;
            comboBoxControl.SelectedItemIndex = 0;
        }
        public void Init(string[] values, string defaultValue)
        {
            Init(values.ToList<string>(), defaultValue);
        }
        /// <summary>
        /// An empty list returns without changing anything. The default is matched
        /// case-insensitively, and the last match wins; without a match, index 0 is used. For
        /// example {"Low","High"} with "high" selects index 1 and stores "High" as the default.
        /// </summary>
        public void Init(List<string> values, string defaultValue)
        {
            if (values.Count == 0)
                return;
            GUIContent[] contents = new GUIContent[values.Count];
            this.defaultValue = values[0];
            int tmp = 0;
            for (int i = 0; i < values.Count; i++)
            {
                if (defaultValue.ToUpper() == values[i].ToUpper())
                {
                    tmp = i;
                    this.defaultValue = values[i];
                }
                contents[i] = new GUIContent(values[i]);
            }
            ComboBox.OnClose tmpCloseCb = comboBoxControl?.OnCloseCallback;
            comboBoxControl = new ComboBox(new Rect(0, 0, 1, 1), contents[tmp], contents);
            comboBoxControl.OnCloseCallback = tmpCloseCb;
            comboBoxControl.SelectedItemIndex = tmp;
        }
        /// <summary>
        /// Returns "" while the list is empty or the index points past its end.
        /// </summary>
        string getVal()
        {
            if (!comboBoxControl.IsValid())
                return "";
            return comboBoxControl.listContent[comboBoxControl.SelectedItemIndex].text;
        }
        /// <summary>
        /// Case-insensitive match on the entry text. Unknown text falls back to the first entry
        /// rather than keeping the current one; with no entries nothing changes.
        /// </summary>
        void setVal(string s)
        {
            if (Length() == 0)
                return;

            for (int i = 0; i < Length(); i++)
            {
                if (s.ToUpper() != comboBoxControl.listContent[i].text.ToUpper())
                    continue;

                comboBoxControl.SelectedItemIndex = i;
                comboBoxControl.buttonContent = comboBoxControl.listContent[i];
                return;
            }
            comboBoxControl.SelectedItemIndex = 0;
            comboBoxControl.buttonContent = comboBoxControl.listContent[0];
        }
        public int Length()
        {
            if (comboBoxControl == null || !comboBoxControl.IsValid())
                return 0;
            return comboBoxControl.listContent.Length;
        }
        /// <summary>
        /// Counts characters, not pixels.
        /// </summary>
        public int MaxLabelLength()
        {
            int max_Len = 0;
            foreach (GUIContent value in comboBoxControl.listContent)
                if (value.text.Length > max_Len)
                    max_Len = value.text.Length;
            return max_Len;
        }
    }
    /// <summary>
    /// A slider value. CurrentValue is clamped to [MinValue, MaxValue] and refreshes textInput,
    /// while DefaultValue writes both values without clamping. textInput holds the text of the edit
    /// field.
    /// </summary>
    public class settingSlider
    {
        float defaultValue;
        float currentValue;
        public Texture2D texSliderNormal;
        public float DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = currentValue = value; }
        }
        public float CurrentValue
        {
            get { return currentValue; }
            set { inRange(value); }
        }
        public float MinValue = -1;
        public float MaxValue = 1;
        public int Accuracy = 2;
        public bool Enabled = true;
        public bool enableLabel = true;
        public bool enableValue = true;
        public string textInput = "0";
        public string controlName { get; protected set; } = "";
        public settingSlider()
        {
            controlName = "";
        }
        public settingSlider(string name)
        {
            controlName = name;
        }
        /// <summary>
        /// Range and accuracy are stored before the default, but the default is not clamped to
        /// them. FinalizeInit then loads the texture and builds the control name.
        /// </summary>
        public void Init(int acc, float value, float min, float max)
        {
            MinValue = min;
            MaxValue = max;
            Accuracy = acc;
            DefaultValue = value;
            FinalizeInit();
        }
        public void Init(float value, float min, float max)
        {
            Init(Accuracy, value, min, max);
        }
        /// <summary>
        /// Prepends "settingSlider" and the current unscaled time to the existing name: "Zoom" at
        /// time 3.5 becomes "settingSlider3.5Zoom". Each call adds another prefix.
        /// </summary>
        public void FinalizeInit()
        {
            texSliderNormal = Resources.Load("Slider", typeof(Texture2D)) as Texture2D;
            controlName = "settingSlider" + Time.unscaledTime.ToString() + controlName;
        }
        /// <summary>
        /// Commits the edit field: text that parses replaces the value, and text that does not is
        /// discarded. The field is then rewritten in "n" format. It writes currentValue directly,
        /// so the clamp in CurrentValue does not run here.
        /// </summary>
        public void SetValue()
        {
            float tmp;
            if (float.TryParse(textInput, out tmp))
                currentValue = tmp;
            textInput = currentValue.ToString("n" + Accuracy);
        }
        /// <summary>
        /// True while the typed text differs from the value in "n" format. Under the en-US culture
        /// set by Init, 1000 with accuracy 0 formats as "1,000".
        /// </summary>
        public bool ValueChanged()
        {
            return (textInput != currentValue.ToString("n" + Accuracy));
        }
        /// <summary>
        /// Moves one unit of the last shown decimal from last toward current: with accuracy 2 the
        /// unit is 0.01, so last 5 and current 7 give 5.01. With accuracy 0 the unit is 1.
        /// </summary>
        public float FineTune(float current, float last)
        {
            float val = (Accuracy == 0) ? 1 : (1 / Mathf.Pow(10, Accuracy));
            return last + val * (current - last) / Mathf.Abs(current - last);
        }
        public void inRange(float val)
        {
            currentValue = Mathf.Clamp(val, MinValue, MaxValue);
            textInput = currentValue.ToString("n" + Accuracy);
        }
        public void SetRange(float min, float max)
        {
            MinValue = min;
            MaxValue = max;
        }
        /// <summary>
        /// Centres a window on the current value: 24 with offset 10 gives [14, 34].
        /// </summary>
        public void SetRange(float offset = 10)
        {
            MinValue = CurrentValue - offset;
            MaxValue = CurrentValue + offset;
        }
        /// <summary>
        /// Widens only a bound the value has come within delta of: max 50 with value 49.95 and
        /// delta 0.1 moves max to 59.95.
        /// </summary>
        public void ResetRange(float delta = 0.1f, float offset = 10)
        {
            ResetMax(delta, offset);
            ResetMin(delta, offset);
        }
        public void ResetMax(float delta = 0.1f, float offset = 10)
        {
            if (CurrentValue > MaxValue - delta)
                MaxValue = CurrentValue + offset;
        }
        public void ResetMin(float delta = 0.1f, float offset = 10)
        {
            if (CurrentValue < MinValue + delta)
                MinValue = CurrentValue - offset;
        }
    }
    /// <summary>
    /// Position and rotation, three numbers each. The Vector3 setters go through
    /// settingVector.SetValues, which writes DefaultValue, so setting a point also changes what a
    /// reset returns to.
    /// </summary>
    public class settingPoint
    {
        public settingVector position;
        public settingVector rotation;
        public Vector3 Position
        {
            get { return position.GetVectorValues(); }
            set { position.SetValues(value); }
        }
        public Vector3 Rotation
        {
            get { return rotation.GetVectorValues(); }
            set { rotation.SetValues(value); }
        }
        /// <summary>
        /// Used only as the number of decimals when SaveSettings writes position; each component
        /// number keeps its own accuracy of 2.
        /// </summary>
        public int PositionAccuracy { get { return (m_PositionAccuracy); } set { m_PositionAccuracy = value; } }
        int m_PositionAccuracy = 2;
        public int RotationAccuracy { get; set; } = 2;
        public settingPoint()
        {
            position = new settingVector();
            rotation = new settingVector();
            for (int i = 0; i < 3; i++)
            {
                settingNumber num = new settingNumber();
                num.DefaultValue = 0;
                num.Accuracy = 2;
                position.values.Add(num);
                num = new settingNumber();
                num.DefaultValue = 0;
                num.Accuracy = 2;
                rotation.values.Add(num);
            }
        }
    }
    /// <summary>
    /// Min components default to -1 and max components to 1, giving a box from (-1,-1,-1) to
    /// (1,1,1).
    /// </summary>
    public class settingBox
    {
        public settingVector max;
        public settingVector min;
        public Vector3 Max
        {
            get { return max.GetVectorValues(); }
            set { max.SetValues(value); }
        }
        public Vector3 Min
        {
            get { return min.GetVectorValues(); }
            set { min.SetValues(value); }
        }
        public int Accuracy { get { return (accuracy); } set { accuracy = value; } }
        int accuracy = 2;
        public settingBox()
        {
            min = new settingVector();
            max = new settingVector();
            for (int i = 0; i < 3; i++)
            {
                settingNumber num = new settingNumber();
                num.DefaultValue = -1;
                num.Accuracy = 2;
                min.values.Add(num);
                num = new settingNumber();
                num.DefaultValue = 1;
                num.Accuracy = 2;
                max.values.Add(num);
            }
        }
    }
    /// <summary>
    /// An ordered list of numbers used for vectors, margins and the parts of Point and Box.
    /// </summary>
    public class settingVector
    {
        public List<settingNumber> values = new List<settingNumber>();
        public settingVector()
        {
        }
        /// <summary>
        /// Each given value becomes both the default and the current value of the matching
        /// component. Extra values are appended as new numbers with accuracy 2 and no bounds, and
        /// existing components past the input are left as they are. Every caller here passes
        /// startIndex 0.
        /// </summary>
        public void SetValues(float[] v, int startIndex)
        {
            for (int i = startIndex; i < startIndex + v.Length; i++)
            {
                if (values.Count > i)
                    values[i].DefaultValue = v[i];
                else
                {
                    settingNumber num = new settingNumber();
                    num.DefaultValue = v[i];
                    values.Add(num);
                }
            }
        }
        /// <summary>
        /// Feeds x, y and z into the first three components.
        /// </summary>
        public void SetValues(Vector3 v)
        {
            float[] vals = new float[3];
            vals[0] = v.x;
            vals[1] = v.y;
            vals[2] = v.z;
            SetValues(vals, 0);
        }
        public float[] GetValues()
        {
            float[] vals = new float[values.Count];
            for (int i = 0; i < values.Count; i++)
                vals[i] = values[i].CurrentValue;

            return vals;
        }
        /// <summary>
        /// Three or more components give the first three, ignoring the rest. Exactly two give z =
        /// 0, and fewer give the zero vector.
        /// </summary>
        public Vector3 GetVectorValues()
        {
            if (values.Count > 2)
                return new Vector3(values[0].CurrentValue, values[1].CurrentValue, values[2].CurrentValue);
            else if (values.Count > 1)
                return new Vector3(values[0].CurrentValue, values[1].CurrentValue);

            return Vector3.zero;
        }
    }
    /// <summary>
    /// A single number. CurrentValue is clamped, DefaultValue is not, and Accuracy sets the step to
    /// 10^-accuracy. While Active, the step-by-time methods repeat the step at an interval that
    /// shrinks the longer the number stays active.
    /// </summary>
    public class settingNumber
    {
        int accuracy = 2;
        float defaultValue;
        float currentValue;
        public float MinValue = float.MinValue;
        public float MaxValue = float.MaxValue;
        public string Label = "";
        bool active = false;
        public bool Active
        {
            get { return active; }
            set { SetStatus(value); }
        }
        public int Accuracy
        {
            get { return accuracy; }
            set { SetAccuracy(value); }
        }
        public float DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = currentValue = value; }
        }
        public float CurrentValue
        {
            get { return currentValue; }
            set { inRange(value); }
        }

        float mStartTime = 0;
        float mCurrentTime = 0;
        float mStepTime = 0.7f;
        float step = 1.0f;
        float currentStep = 1.0f;
        public bool Executable = true;
        public settingNumber()
        {
        }
        /// <summary>
        /// Accuracy and default are set before the range, so the default is not clamped to it.
        /// </summary>
        public void Init(int acc, float value, float min, float max)
        {
            Accuracy = acc;
            DefaultValue = value;
            MinValue = min;
            MaxValue = max;
        }
        /// <summary>
        /// Keeps the current MaxValue, so Init(0, 40, 0) on a new number gives default 40, min 0
        /// and max float.MaxValue.
        /// </summary>
        public void Init(int acc, float value, float min)
        {
            Init(acc, value, min, MaxValue);
        }
        /// <summary>
        /// The element text is read first and a "default" attribute overrides it; text that does
        /// not parse counts as 0. These are the same attribute names ToXElement writes.
        /// </summary>
        public void Init(XElement e)
        {
            if (e == null)
                return;
            DefaultValue = ConvertToFloat(e.Value);
            XAttribute a = e.Attribute("default");
            if (a != null)
                DefaultValue = ConvertToFloat(a.Value);
            a = e.Attribute("label");
            if (a != null)
                Label = a.Value;
            a = e.Attribute("min");
            if (a != null)
                MinValue = ConvertToFloat(a.Value);
            a = e.Attribute("max");
            if (a != null)
                MaxValue = ConvertToFloat(a.Value);
            a = e.Attribute("accuracy");
            if (a != null)
                Accuracy = ConvertToInt(a.Value);
        }
        /// <summary>
        /// Writes the default, not the current value, with unbounded limits written as
        /// float.MinValue and float.MaxValue text. The element text is empty, so the loader relies
        /// on the "default" attribute.
        /// </summary>
        public XElement ToXElement()
        {
            XElement e = new XElement("value");
            e.Add(new XAttribute("label", Label));
            e.Add(new XAttribute("default", defaultValue.ToString()));
            e.Add(new XAttribute("min", MinValue.ToString()));
            e.Add(new XAttribute("max", MaxValue.ToString()));
            e.Add(new XAttribute("accuracy", accuracy.ToString()));

            return e;
        }
        /// <summary>
        /// Accuracy 2 gives a step of 0.01 and accuracy 0 a step of 1; the repeat step restarts
        /// from that value.
        /// </summary>
        public void SetAccuracy(int accuracy)
        {
            this.accuracy = accuracy;
            step = (1.0f / Mathf.Pow(10, accuracy));
            currentStep = step;
        }
        public void inRange(float val)
        {
            currentValue = val;
            if (currentValue < MinValue)
                currentValue = MinValue;
            if (currentValue > MaxValue)
                currentValue = MaxValue;
        }
        /// <summary>
        /// Acts only on a real change. Activating starts both timers. Deactivating clears them,
        /// restores the step and sets the repeat interval to 0.5 s, so only the first activation
        /// uses the initial 0.7 s.
        /// </summary>
        public void SetStatus(bool b)
        {
            if (b == active)
                return;
            active = b;
            if (active)
            {
                mStartTime = mCurrentTime = Time.time;
            }
            else
            {
                mStartTime = mCurrentTime = 0;
                currentStep = step;
                mStepTime = 0.5f;
            }
        }
        /// <summary>
        /// Steps once whenever more than mStepTime seconds have passed since the last step. Each
        /// call then shortens the interval by the time active divided by 500, down to 0, so how
        /// fast it speeds up depends on how often the caller runs.
        /// </summary>
        public void StepByTime(float delta)
        {
            if (Time.time - mCurrentTime > mStepTime)
            {
                CurrentValue += delta;
                mCurrentTime = Time.time;
            }
            mStepTime -= (Time.time - mStartTime) / 500;
            if (mStepTime < 0)
                mStepTime = 0;
        }
        public void IncreaseByTime()
        {
            StepByTime(currentStep);
        }
        public void DecreaseByTime()
        {
            StepByTime(-currentStep);
        }
        public void Increase()
        {
            CurrentValue += step;
        }
        public void Decrease()
        {
            CurrentValue -= step;
        }


    }
    /// <summary>
    /// A colour whose DefaultValue setter also sets CurrentValue. The five texture slots all load
    /// the same "Slider" resource.
    /// </summary>
    public class settingColor
    {
        public Texture2D[] texColor;

        public Color DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = CurrentValue = value; }
        }
        Color defaultValue = Color.black;
        public Color CurrentValue { get; set; } = Color.black;

        public settingColor()
        {
            int num = 5;
            texColor = new Texture2D[num];
            for (int i = 0; i < num; i++)
                texColor[i] = Resources.Load("Slider", typeof(Texture2D)) as Texture2D;
        }
    }
    /// <summary>
    /// Setting the default also sets the current text.
    /// </summary>
    public class settingText
    {
        public string DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = CurrentValue = value; }
        }
        string defaultValue = "";
        public string CurrentValue { get; set; } = "";

        public settingText() { }
    }
    /// <summary>
    /// A path text with a file pattern, "*" by default. CurrentValue is a plain field, while
    /// DefaultValue writes both.
    /// </summary>
    public class settingFileBrowser
    {
        public string DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = CurrentValue = value; }
        }
        string defaultValue = "";


        public string CurrentValue = "";

        public string pattern = "*";

        public settingFileBrowser() { }
    }
    /// <summary>
    /// A named group that lists its settings as indexes into SettingsList. The window id is taken
    /// from Engine.GetWindowID at construction.
    /// </summary>
    public class settingGroup
    {
        public string id;
        public int windowId;
        public List<int> sBaseIdx = new List<int>();
        public settingGroup(string id)
        {
            this.id = id;
            windowId = Engine.GetWindowID();
        }
        /// <summary>
        /// Both ends are included: (3, 5) adds 3, 4 and 5. When _from is greater than _to nothing
        /// is added.
        /// </summary>
        public void addIndex(int _from, int _to)
        {
            for (int i = _from; i <= _to; i++)
                sBaseIdx.Add(i);
        }
    }
    /// <summary>
    /// Each instance creates its own new GameObject carrying an initialised TreeView component.
    /// </summary>
    public class settingTreeView
    {
        public TreeView TreeView;
        public settingTreeView(string name)
        {
            GameObject tvGo = new GameObject(name);
            TreeView = tvGo.AddComponent<TreeView>();
            TreeView.Init();
        }
    }
    /// <summary>
    /// One setting entry. guiType chooses the value holder stored in o, and every typed accessor
    /// casts o only after checking guiType. A keyCode that starts with '^' is an internal event
    /// name rather than a key, and SaveSettings omits it.
    /// </summary>
    public class settingBase
    {
        public string id;
        public string type;
        public string guiType;
        public string keyCode;
        public string label;
        public bool editable;
        public bool reportable;
        public bool toBeSaved;
        public bool keyboardKey;
        public bool broadcast;
        public object o;
        public settingBase(string id, string guiType, string keyCode, string label, bool keyboardKey)
        {
            init(id, guiType, keyCode, label, keyboardKey);
        }
        public settingBase(string id, string guiType, string keyCode, string label)
        {
            init(id, guiType, keyCode, label, false);
        }
        /// <summary>
        /// An empty keyCode becomes null; CheckForDuplicatedEvent later gives such entries a
        /// synthetic "^number" key. An unrecognised guiType leaves o null.
        /// </summary>
        void init(string id, string guiType, string keyCode, string label, bool keyboardKey)
        {
            this.id = id;
            this.guiType = guiType;
            this.keyCode = (keyCode != "") ? keyCode : null;
            this.label = label;
            type = "STANDARD";
            editable = true;
            reportable = false;
            toBeSaved = true;
            this.keyboardKey = keyboardKey;
            broadcast = true;
            switch (guiType)
            {
                case "Button":
                    o = new settingButton();
                    break;
                case "ColorPicker":
                    o = new settingColor();
                    break;
                case "Toggle":
                    o = new settingToggle();
                    break;
                case "SelectionGrid":
                    o = new settingSelection();
                    break;
                case "HorizontalSlider":
                case "VerticalSlider":
                    o = new settingSlider();
                    break;
                case "Number":
                    o = new settingNumber();
                    break;
                case "Vector":
                    o = new settingVector();
                    break;
                case "Point":
                    o = new settingPoint();
                    break;
                case "Box":
                    o = new settingBox();
                    break;
                case "Text":
                    o = new settingText();
                    break;
                case "FileBrowser":
                    o = new settingFileBrowser();
                    break;
            }
        }
    }
    #endregion Properties

    #region Utility
    /// <summary>
    /// Each block counts the entries it appends, then hands the last count indexes to its group
    /// with addIndex. A new setting must bump count inside its block, or the group ranges shift.
    /// Groups are found by their id text, so the names must match exactly.
    /// </summary>
    void CreateStandardSettings()
    {
        SettingsGroups.Add(new settingGroup("Funzioni Generiche"));
        SettingsGroups.Add(new settingGroup("Impostazioni Camera Virtuale"));
        SettingsGroups.Add(new settingGroup("Impostazioni GUI"));

        settingBase sB;
        settingNumber sN;
        int count = 0;


        // A '^' key means the entry is fired by event name only. toBeSaved false keeps it out of
        // the settings file.
        SettingsList.Add(new settingBase("keyQuit", "Button", "^keyQuit", "Chiudi l'applicazione"));
        SettingsList.Last().toBeSaved = false;
        count++;
        // keyboardKey true lists this entry in PrintHelpFile and lets ProcessSettingEvent
        // broadcast it from any caller.
        SettingsList.Add(new settingBase("ScreenShoot", "Button", "K", "Salva l'immagine corrente", true));
        count++;

        getSettingGroup("Funzioni Generiche").addIndex(SettingsList.Count - count, SettingsList.Count - 1);

        count = 0;
        sB = new settingBase("TextHelpFontSize", "HorizontalSlider", "", "Imposta la grandezza dei caratteri");
        ((settingSlider)sB.o).Init(0, 24, 10, 50);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("TextHelpFontColor", "ColorPicker", "", "Imposta il colore dei caratteri");
        ((settingColor)sB.o).DefaultValue = new Color(1, 1, 0, 1);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("WindowsBackgroundColor", "ColorPicker", "", "Imposta il colore di Background delle Windows");
        ((settingColor)sB.o).DefaultValue = new Color(0.192f, 0.302f, 0.475f, 0.6f);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("CameraBackgroundColor", "ColorPicker", "", "Imposta il colore di Background della Camera");
        ((settingColor)sB.o).DefaultValue = new Color(0.192f, 0.302f, 0.475f);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("LabelBackgroundTexture", "Toggle", "", "Imposta una texture come Background delle Label");
        ((settingToggle)sB.o).CurrentValue = true;
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("LabelBackgroundColor", "ColorPicker", "", "Imposta il colore di Background delle Label");
        ((settingColor)sB.o).DefaultValue = new Color(0.192f, 0.302f, 0.475f);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("NormalButtonTextColor", "ColorPicker", "", "Imposta il colore del testo dei pulsanti");
        ((settingColor)sB.o).DefaultValue = new Color(0, 1, 0, 1);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("ActiveButtonTextColor", "ColorPicker", "", "Imposta il colore di attivazione dei pulsanti");
        ((settingColor)sB.o).DefaultValue = new Color(1, 1, 1, 1);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("FocusMessageWindowsPromptTextField", "Toggle", "", "Forza il focus nel TextField della Prompt MessageWindow");
        ((settingToggle)sB.o).CurrentValue = true;
        SettingsList.Add(sB);
        count++;

        // Four numbers in left, right, top, bottom order with a minimum of 0 and no maximum yet;
        // UpdateWindowMargin sets the maximums from the screen size.
        sB = new settingBase("SettingWindowMargin", "Vector", "", "Imposta i margini della finestra per la modifica delle impostazioni");
        sB.toBeSaved = true;
        settingVector v = (settingVector)sB.o;
        sN = new settingNumber();
        sN.Init(0, 40, 0);
        sN.Label = "left";
        v.values.Add(sN);
        sN = new settingNumber();
        sN.Init(0, 40, 0);
        sN.Label = "right";
        v.values.Add(sN);
        sN = new settingNumber();
        sN.Init(0, 16, 0);
        sN.Label = "top";
        v.values.Add(sN);
        sN = new settingNumber();
        sN.Init(0, 16, 0);
        sN.Label = "bottom";
        v.values.Add(sN);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("SlidingVelocity", "HorizontalSlider", "", "Imposta la velocita' dello sliding");
        ((settingSlider)sB.o).Init(0, 1000, 200, 2000);
        SettingsList.Add(sB);
        count++;


        // The reset button sits inside the group it resets, because ProcessSettingEvent finds the
        // group through the button's own index.
        SettingsList.Add(new settingBase("keyResetTextHelp", "Button", "^keyResetTextHelp", "Riporta tutte le impostazioni della GUI ai valori iniziali"));
        count++;
        SettingsList.Last().toBeSaved = false;
        getSettingGroup("Impostazioni GUI").addIndex(SettingsList.Count - count, SettingsList.Count - 1);

        count = 0;
        sB = new settingBase("CameraZoomSpeed", "HorizontalSlider", "", "Imposta la sensibilità dello zoom");
        ((settingSlider)sB.o).Init(1, 0, 100);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("CameraPanSpeed", "Vector", "", "Imposta la sensibilità del pan");
        v = (settingVector)sB.o;
        sN = new settingNumber();
        sN.Init(1, 0.1f, 0, 100);
        sN.Label = "X";
        v.values.Add(sN);
        sN = new settingNumber();
        sN.Init(1, 0.1f, 0, 100);
        sN.Label = "Y";
        v.values.Add(sN);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("CameraRotateSpeed", "Vector", "", "Imposta la sensibilità del tilt");
        v = (settingVector)sB.o;
        sN = new settingNumber();
        sN.Init(1, 1, 0, 100);
        sN.Label = "X";
        v.values.Add(sN);
        sN = new settingNumber();
        sN.Init(1, 1, 0, 100);
        sN.Label = "Y";
        v.values.Add(sN);
        SettingsList.Add(sB);
        count++;
        // Not editable, so group resets, EditableCount and EditableRows skip it.
        SettingsList.Add(new settingBase("CameraPanMovement", "Button", "Mouse1", "Esegue il pan della camera virtuale", false));
        SettingsList.Last().editable = false;
        count++;
        SettingsList.Add(new settingBase("CameraTiltMovement", "Button", "Mouse2", "Esegue il tilt della camera virtuale", false));
        SettingsList.Last().editable = false;
        count++;
        SettingsList.Add(new settingBase("CameraFovConstant", "Toggle", "", "Imposta il FOV ad un valore costante"));
        count++;
        // Value 45 in the range 0–180.
        sB = new settingBase("CameraFovValue", "HorizontalSlider", "", "Valore per FOV costante");
        ((settingSlider)sB.o).Init(45, 0, 180);
        SettingsList.Add(sB);
        count++;
        SettingsList.Add(new settingBase("keyResetCamera", "Button", "^keyResetCamera", "Riporta tutte le impostazioni della Camera Virtuale ai valori iniziali"));
        count++;
        SettingsList.Last().toBeSaved = false;

        // Logo settings are counted into the camera group because count keeps running after the
        // camera reset button.
        SettingsList.Add(new settingBase("ShowLogo", "Toggle", "", "Mostra/Nasconde il Logo"));
        count++;
        sB = new settingBase("LogoName", "Text", "", "Nome immagine di Logo");
        ((settingText)sB.o).CurrentValue = "Logo";
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("LogoTransparancy", "HorizontalSlider", "", "Valore di trasparenza per il Logo");
        ((settingSlider)sB.o).Init(0.3f, 0, 1);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("LogoPosition", "Vector", "", "Posizione del Logo");
        v = (settingVector)sB.o;
        sN = new settingNumber();
        // X is bounded to 0–1920 and Y to 0–1080.
        sN.Init(0, 0, 0, 1920);
        sN.Label = "X";
        v.values.Add(sN);
        sN = new settingNumber();
        sN.Init(0, 0, 0, 1080);
        sN.Label = "Y";
        v.values.Add(sN);
        SettingsList.Add(sB);
        count++;
        sB = new settingBase("LogoSize", "HorizontalSlider", "", "Grandezza del Logo");
        ((settingSlider)sB.o).Init(0, 300, 100, 1000);
        SettingsList.Add(sB);
        count++;

        getSettingGroup("Impostazioni Camera Virtuale").addIndex(SettingsList.Count - count, SettingsList.Count - 1);
    }

    /// <summary>
    /// Init is not called here; another component must call it with the base XML path.
    /// </summary>
    void Start()
    {
        Initialized = false;
    }
    /// <summary>
    /// The order matters: the en-US culture must come first so numbers read and written through
    /// Convert and ToString use '.' decimals. The built-in entries must exist before getSettings,
    /// because StandardSettings entries only update entries found by id.
    /// </summary>
    public void Init(string baseXml)
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
        Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("en-US");

        HelpWindow = GetComponent<HelpWindow>();

        CreateStandardSettings();

        CameraControl.Add("Mouse1");
        CameraControl.Add("Mouse2");

        SettingDirectory = Application.persistentDataPath + "/Setting/";
        // Create the Setting dir if it doesn't exist. 
        if (!Directory.Exists(SettingDirectory))
            Directory.CreateDirectory(SettingDirectory);

        getSettings(baseXml);

        if (Camera.main)
        {
            // When no Point setting has this id, getPointVal returns a zero Point, which puts the
            // camera at the origin with no rotation.
            Point newP = getPointVal("CameraResetPoint");
            Camera.main.transform.position = newP.position;
            Camera.main.transform.rotation = Quaternion.Euler(newP.rotation.x, newP.rotation.y, newP.rotation.z);
        }

        Initialized = true;
    }

    /// <summary>
    /// _event is matched against keyCode, not id. A broadcast goes out only for keyboard callers or
    /// keyboard buttons, with the event name as the single parameter. Built-in ids then run their
    /// action, and the camera reset, screenshot, quit and settings-window branches return before
    /// the save at the end.
    /// </summary>
    public void ProcessSettingEvent(string _event, string caller)
    {
        if (_event == null)
            return;
        settingBase sB = getSettingBaseFromKey(_event);
        if (sB == null)
            return;

        if (sB.broadcast)
            if (caller == "Keyboard" || (sB.guiType == "Button" && sB.keyboardKey))
            {
                object[] p = new object[1];
                p[0] = _event;
                Engine.BroadcastAll(caller, p);
            }
        if (sB.id == "CameraReset")
        {
            if (Camera.main)
            {
                Point newP = getPointVal("CameraResetPoint");
                Camera.main.transform.position = newP.position;
                Camera.main.transform.rotation = Quaternion.Euler(newP.rotation.x, newP.rotation.y, newP.rotation.z);
            }
            return;
        }
        if (sB.id == "ScreenShoot")
        {
            ScreenShoot();
            return;
        }
        // The buttons of the settings window: quit, and each group's reset; a change made in the window is kept in the
        // working folder's settings file, where the opened project and the recent list are kept too.
        if (sB.id == "keyQuit")
        {
            Application.Quit();
            return;
        }
        if (sB.id.StartsWith("keyReset"))
        {
            // The group is the one whose index list holds this button's index, which is why each
            // reset button is indexed into the group it resets.
            settingsReset(SettingsGroups.Find(g => g.sBaseIdx.Contains(SettingsList.IndexOf(sB))));
            // Forcing this caller makes the save at the end run, so the reset values are written
            // out.
            caller = "GUITouchScroll";
        }
        if (sB.id == "SettingsWindow")
        {
            // Recomputes the margin limits from the current screen before the window is shown or
            // hidden.
            UpdateWindowMargin((settingVector)getSettingBaseFromId("SettingWindowMargin").o);
            Engine.gui.drawWindow = !Engine.gui.drawWindow;
            return;
        }
        if (caller == "GUITouchScroll")
            SaveSettings(Application.productName + ".xml");
    }



    #region Import_Export_Settings

    /// <summary>
    /// The TextHelp and AudioHelp toggles are written with their values captured beforehand, held
    /// false while the document is built, and restored after the save.
    /// </summary>
    public void SaveSettings(string path)
    {
        settingBase sbTH = getSettingBaseFromId("TextHelp");
        settingBase sbAH = getSettingBaseFromId("AudioHelp");
        bool saveTextHelp = false;
        bool saveAudioHelp = false;
        settingToggle th = null;
        settingToggle ah = null;

        if (sbTH != null)
        {
            th = (settingToggle)sbTH.o;
            saveTextHelp = th.CurrentValue;
            th.CurrentValue = false;
        }

        if (sbAH != null)
        {
            ah = (settingToggle)sbAH.o;
            saveAudioHelp = ah.CurrentValue;
            ah.CurrentValue = false;
        }

        XDocument xDoc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
        XElement xRoot = new XElement("settings");

        // Heads the file with the guiType reference text, as getSettings does for the first-run
        // copy.
        xRoot.Add(new XComment(informazioni));

        XElement xST = new XElement("StandardSettings");
        XElement xCT = new XElement("CustomSettings");

        // A blank comment placed between groups. LINQ to XML clones a node that already has a
        // parent when it is added again, so one instance can be reused.
        XComment sep = new XComment(new string(' ', 120) + "\n");
        foreach (settingGroup sG in SettingsGroups)
        {
            // Each group yields two group elements, one for STANDARD and one for CUSTOM entries; a
            // group element that ends up empty is dropped.
            XElement gstXml = new XElement("group");
            gstXml.Add(new XAttribute("id", sG.id));
            XElement gctXml = new XElement("group");
            gctXml.Add(new XAttribute("id", sG.id));
            foreach (int idx in sG.sBaseIdx)
            {
                settingBase sB = SettingsList[idx];
                if (!sB.toBeSaved)
                    continue;
                XElement settingXML = new XElement("setting");
                settingXML.Add(new XAttribute("id", sB.id));
                settingXML.Add(new XAttribute("guiType", sB.guiType));
                XElement labelXML = new XElement("label");
                labelXML.Value = sB.label;
                settingXML.Add(labelXML);
                // Needs a non-empty keyCode, which CheckForDuplicatedEvent supplies to entries
                // that had none. Internal '^' keys are not written.
                if (sB.keyCode[0] != '^')
                {
                    XElement valXml = new XElement("keyCode");
                    valXml.Value = sB.keyCode;
                    settingXML.Add(valXml);
                }
                switch (sB.guiType)
                {
                    case "Text":
                        settingText st = (settingText)sB.o;
                        settingXML.Add(new XElement("defaultValue", st.CurrentValue));
                        break;
                    case "FileBrowser":
                        settingFileBrowser sfb = (settingFileBrowser)sB.o;
                        settingXML.Add(new XElement("defaultValue", sfb.CurrentValue));
                        break;
                    case "ColorPicker":
                        settingColor sc = (settingColor)sB.o;
                        settingXML.Add(new XElement("defaultValue", sc.CurrentValue));
                        break;
                    case "Toggle":
                        settingToggle stg = (settingToggle)sB.o;
                        if (sB.id == "TextHelp")
                            settingXML.Add(new XElement("defaultValue", saveTextHelp));
                        else if (sB.id == "AudioHelp")
                            settingXML.Add(new XElement("defaultValue", saveAudioHelp));
                        else
                            settingXML.Add(new XElement("defaultValue", stg.CurrentValue));
                        break;
                    case "SelectionGrid":
                        settingSelection ss = (settingSelection)sB.o;

                        // The option list is written too, because the loader rebuilds a
                        // SelectionGrid from its value children.
                        settingXML.Add(new XElement("defaultValue", ss.CurrentValue));
                        foreach (GUIContent g in ss.comboBoxControl.listContent)
                            settingXML.Add(new XElement("value", g.text));
                        break;
                    case "HorizontalSlider":
                    case "VerticalSlider":
                        settingSlider ssl = (settingSlider)sB.o;
                        // "f" formatting has no thousands separators (1000 with accuracy 0 gives
                        // "1000"), so ConvertToFloat can read it back. Accuracy is written only
                        // when it differs from the default of 2.
                        settingXML.Add(new XElement("defaultValue", ssl.CurrentValue.ToString("f" + ssl.Accuracy)));
                        settingXML.Add(new XElement("minValue", ssl.MinValue.ToString("f" + ssl.Accuracy)));
                        settingXML.Add(new XElement("maxValue", ssl.MaxValue.ToString("f" + ssl.Accuracy)));
                        if (ssl.Accuracy != 2)
                            settingXML.Add(new XElement("accuracy", ssl.Accuracy));
                        break;
                    case "Number":
                        settingNumber sn = (settingNumber)sB.o;
                        settingXML.Add(new XElement("defaultValue", sn.CurrentValue.ToString("f" + sn.Accuracy)));
                        if (sn.Accuracy != 2)
                            settingXML.Add(new XElement("accuracy", sn.Accuracy));
                        // A bound is written only when it differs from the unbounded float limits.
                        if (sn.MinValue > float.MinValue)
                            settingXML.Add(new XElement("minValue", sn.MinValue.ToString("f" + sn.Accuracy)));
                        if (sn.MaxValue < float.MaxValue)
                            settingXML.Add(new XElement("maxValue", sn.MaxValue.ToString("f" + sn.Accuracy)));
                        break;
                    case "Vector":
                        settingVector sv = (settingVector)sB.o;
                        // Each component carries its own label, limits and accuracy as attributes,
                        // and the loader reads these back by position.
                        foreach (settingNumber v in sv.values)
                            settingXML.Add(v.ToXElement());
                        break;
                    case "Point":
                        settingPoint sp = (settingPoint)sB.o;
                        // Vector3 formatted as "(x, y, z)"; initSettingStruct strips the
                        // parentheses and spaces when loading.
                        settingXML.Add(new XElement("position", sp.Position.ToString("f" + sp.PositionAccuracy)));
                        settingXML.Add(new XElement("rotation", sp.Rotation.ToString("f" + sp.RotationAccuracy)));
                        if (sp.PositionAccuracy != 2)
                            settingXML.Add(new XElement("positionAccuracy", sp.PositionAccuracy));
                        if (sp.RotationAccuracy != 2)
                            settingXML.Add(new XElement("rotationAccuracy", sp.RotationAccuracy));
                        break;
                    case "Box":
                        settingBox sBx = (settingBox)sB.o;
                        settingXML.Add(new XElement("min", sBx.Min.ToString("f" + sBx.Accuracy)));
                        settingXML.Add(new XElement("max", sBx.Max.ToString("f" + sBx.Accuracy)));
                        if (sBx.Accuracy != 2)
                            settingXML.Add(new XElement("accuracy", sBx.Accuracy));
                        break;
                }
                // The comparison ignores case; an entry whose type is neither STANDARD nor CUSTOM
                // is not written.
                if (sB.type.ToUpper() == "STANDARD")
                    gstXml.Add(settingXML);
                if (sB.type.ToUpper() == "CUSTOM")
                    gctXml.Add(settingXML);
            }
            if (gstXml.HasElements)
                xST.Add(gstXml, sep);
            if (gctXml.HasElements)
                xCT.Add(gctXml, sep);
        }
        // Drops the separator left after the last group.
        if (xST.LastNode != null)
            xST.LastNode.Remove();
        if (xCT.LastNode != null)
            xCT.LastNode.Remove();

        xRoot.Add(xST);
        xRoot.Add(sep, sep);
        xRoot.Add(xCT);

        xDoc.Add(xRoot);
        // A relative path is resolved against the process working directory.
        xDoc.Save(path);
        if (th != null)
            th.CurrentValue = saveTextHelp;
        if (ah != null)
            ah.CurrentValue = saveAudioHelp;
    }
    /// <summary>
    /// Deletes every file directly inside the Setting folder; subfolders are left alone.
    /// </summary>
    void ClearLocalSettings()
    {
        DirectoryInfo directory = new DirectoryInfo(SettingDirectory);
        FileInfo[] files = directory.GetFiles("*.*");
        foreach (FileInfo s in files)
            s.Delete();
    }
    /// <summary>
    /// Reference text written as a comment at the top of every settings file, listing the guiType
    /// values the loader understands.
    /// </summary>
    private string informazioni =
@"  I valori KeyCode devono essere nella forma Unity Event.keyCode;
      I valori di guiType possono essere:
          Button
          Text              Make a single-line text field where the user can edit a text
          FileBrowser       Make a single-line text field where the user can edit a path + a button for file browsing
          SelectionGrid     Make a grid of buttons
          Toggle            Make a checkbox
          VerticalSlider    A vertical slider the user can drag to change a value between a min and a max
          Number            Make a single-line text field where the user can edit a number
          Vector            Make an array of Numbers
          Point             Make 3 Numbers for Position and 3 Numbers for Orientation
          Box               Make 3 Numbers for Min and 3 Numbers for Max
          ColorPicker       Make 4 VerticalSlider for RGBA components
";
    #endregion Import_Export_Settings

    /// <summary>
    /// Waits for the end of the frame before flipping the toggle, so the change lands after the
    /// current frame's rendering.
    /// </summary>
    IEnumerator ChangeToggle(settingBase eb)
    {
        yield return new WaitForEndOfFrame();
        settingToggle s = (settingToggle)eb.o;
        s.CurrentValue = !s.CurrentValue;
    }

    /// <summary>
    /// Builds one element per reportable, non-button setting, named by the setting id, so the id
    /// must be a valid XML name. The text comes from the value's own string form.
    /// </summary>
    public XElement getReportSettings()
    {
        XElement r = new XElement("Settings");

        foreach (settingBase sB in SettingsList)
        {
            if (!sB.reportable)
                continue;
            switch (sB.guiType)
            {
                case "Button":
                    continue;
                case "ColorPicker":
                    settingColor sC = (settingColor)sB.o;
                    r.Add(new XElement(sB.id, sC.CurrentValue));
                    break;
                case "Toggle":
                    settingToggle stg = (settingToggle)sB.o;
                    r.Add(new XElement(sB.id, stg.CurrentValue));
                    break;
                case "SelectionGrid":
                    settingSelection ss = (settingSelection)sB.o;
                    r.Add(new XElement(sB.id, ss.CurrentValue));
                    break;
                case "HorizontalSlider":
                case "VerticalSlider":
                    settingSlider ssl = (settingSlider)sB.o;
                    r.Add(new XElement(sB.id, ssl.CurrentValue));
                    break;
                case "Number":
                    settingNumber sn = (settingNumber)sB.o;
                    r.Add(new XElement(sB.id, sn.CurrentValue));
                    break;
                case "Vector":
                    settingVector sv = (settingVector)sB.o;
                    r.Add(new XElement(sB.id, sv.GetVectorValues()));
                    break;
                case "Point":
                    settingPoint sp = (settingPoint)sB.o;
                    r.Add(new XElement(sB.id, new XElement("position", sp.Position), new XElement("rotation", sp.Rotation)));
                    break;
                case "Box":
                    settingBox sb = (settingBox)sB.o;
                    r.Add(new XElement(sB.id, new XElement("min", sb.Min), new XElement("max", sb.Max)));
                    break;
                case "Text":
                    settingText st = (settingText)sB.o;
                    r.Add(new XElement(sB.id, st.CurrentValue));
                    break;
                case "FileBrowser":
                    settingFileBrowser sfb = (settingFileBrowser)sB.o;
                    r.Add(new XElement(sB.id, sfb.CurrentValue));
                    break;
            }
        }


        return r;
    }

    /// <summary>
    /// True when a setting uses the key or it is one of the camera mouse controls.
    /// </summary>
    bool IsSettingEvent(string eventKey)
    {
        if ((getSettingBaseFromKey(eventKey) != null) || (CameraControl.Contains(eventKey)))
            return true;
        else
            return false;
    }


    #region ScreenShoot
    void SetScreenShootDir()
    {
        // Create a Screenshot dir if it doesn't exist
        if (!Directory.Exists("Screenshot"))
            Directory.CreateDirectory("Screenshot");
        // A relative folder, so the Screenshot directory is created under the working directory.
        screenShootDir = Path.GetFullPath("Screenshot");

        // Imposta il prefisso delle immagini che verranno create...
        prefissoScreenShoot = Application.productName + "_";
        // Spaces become underscores, so "My App" gives the prefix "My_App_".
        prefissoScreenShoot = prefissoScreenShoot.Replace(" ", "_");
        screenshoot_counter = 0;
        // Ricerca all'interno della directory se ci sono già foto
        DirectoryInfo dir = new DirectoryInfo(screenShootDir);
        // Names compare as strings, and the counter is zero-padded to three digits, so the
        // greatest name holds the highest number: with files up to My_App_007.png the counter
        // resumes at 8.
        FileInfo[] info = dir.GetFiles(prefissoScreenShoot + "*.png");
        if (info.Length != 0)
        {
            // Prende la lista delle immagini
            string tmp = info[0].Name;
            //cerca quella più nuova... tmp
            foreach (FileInfo f in info)
                if (string.Compare(f.Name, tmp) > 0)
                    tmp = f.Name;
            // The number is taken after the last '_', so underscores inside the product name do
            // not matter.
            string[] s = tmp.Split('_');
            // Imposta il conteggio delle immagini
            screenshoot_counter = int.Parse(s.Last().Replace(".png", "")) + 1;
        }
    }
    /// <summary>
    /// The folder, prefix and counter are set up lazily on the first call.
    /// </summary>
    public void ScreenShoot()
    {
        if (screenShootDir.Length == 0)
            SetScreenShootDir();

        // Make a screenshot to: screenShootDir
        // Value: screenShootDir = ".../Screenshot";
        ScreenCapture.CaptureScreenshot(screenShootDir + "/" + prefissoScreenShoot + screenshoot_counter.ToString("D3") + ".png");
        screenshoot_counter++;
    }
    #endregion ScreenShoot

    /// <summary>
    /// Writes the key list to a text file in the working directory. STANDARD keyboard entries come
    /// first, then every other type; entries whose keyCode names no KeyCode are skipped.
    /// </summary>
    public void PrintHelpFile()
    {
        StreamWriter sw = new StreamWriter(Path.GetFullPath(Application.productName + "_HelpFile.txt"));
        sw.WriteLine("-------------------------------------------------------------------------------");
        sw.WriteLine("Tasti comuni a tutti gli applicativi");
        sw.WriteLine("-------------------------------------------------------------------------------");

        foreach (settingBase settingBase in SettingsList)
        {
            if (settingBase.keyboardKey == false)
                continue;
            if (settingBase.type != "STANDARD")
                continue;
            if (GetKeyCode(settingBase.keyCode) == null)
                continue;
            string label = settingBase.label;
            if (settingBase.id == "NextStepHelp")
                label += " (ogni " + getFloatVal("DelayForNextStep") + " secondi)";

            // Pads the key name to 16 characters so the labels line up: key "K" gets 15 spaces.
            int len = 16 - settingBase.keyCode.Length;
            string spaces = new string(' ', len);
            sw.WriteLine("Tasto " + settingBase.keyCode + ":" + spaces + label);
        }
        sw.WriteLine();
        sw.WriteLine("-------------------------------------------------------------------------------");
        sw.WriteLine("Tasti specifici di questo applicativo");
        sw.WriteLine("-------------------------------------------------------------------------------");

        foreach (settingBase settingBase in SettingsList)
        {
            if (settingBase.keyboardKey == false)
                continue;
            if (settingBase.type == "STANDARD")
                continue;
            if (GetKeyCode(settingBase.keyCode) == null)
                continue;
            string label = settingBase.label;

            int len = 16 - settingBase.keyCode.Length;
            string spaces = new string(' ', len);
            sw.WriteLine("Tasto " + settingBase.keyCode + ":" + spaces + label);
        }

        sw.Close();
    }

    /// <summary>
    /// Splits on '+' and keeps the parts that parse, ignoring case, as KeyCode names, returned in
    /// their canonical spelling: "leftcontrol+k" gives "LeftControl+K". When no part parses the
    /// result is null, as for "^keyQuit".
    /// </summary>
    public string GetKeyCode(string original)
    {
        string[] keys = original.Split('+');
        KeyCode keyCode;
        string sentence = "";
        foreach (string s in keys)
        {
            if (Enum.TryParse(s, true, out keyCode))
                sentence += keyCode.ToString() + "+";
        }
        if (sentence.EndsWith("+"))
            sentence = sentence.Remove(sentence.Length - 1);
        if (sentence.Length == 0)
            sentence = null;
        return sentence;
    }

    /// <summary>
    /// Out-of-range indexes are ignored. newIndex applies after the removal, so for A,B,C,
    /// MoveGroup(0, 2) gives B,C,A.
    /// </summary>
    public void MoveGroup(int oldIndex, int newIndex)
    {
        if (SettingsGroups.Count == 0)
            return;
        if (oldIndex < 0 || newIndex < 0)
            return;
        if (oldIndex >= SettingsGroups.Count || newIndex >= SettingsGroups.Count)
            return;

        settingGroup sg = SettingsGroups[oldIndex];
        SettingsGroups.RemoveAt(oldIndex);
        SettingsGroups.Insert(newIndex, sg);
    }
    /// <summary>
    /// An unknown name gives index -1, which the overload above ignores.
    /// </summary>
    public void MoveGroup(string groupName, int newIndex)
    {
        MoveGroup(SettingsGroups.FindIndex(e => e.id == groupName), newIndex);
    }

    /// <summary>
    /// A file entry only refines an existing built-in entry, setting its label and value. The
    /// file's guiType picks how the value is parsed, and since o is cast by that type, it has to
    /// match the built-in guiType.
    /// </summary>
    void initStandardSettingStruct(XElement e, ref settingBase sS)
    {
        XAttribute aGuiType = e.Attribute("guiType");
        if (aGuiType == null)
            return;
        XElement xLabel = e.Element("label");
        if (xLabel != null)
            sS.label = xLabel.Value;
        initSettingStruct(e, aGuiType.Value, ref sS);
    }
    /// <summary>
    /// Builds a custom entry from the file. A keyCode that names no KeyCode leaves keyboardKey
    /// false, and CheckForDuplicatedEvent later gives the entry a synthetic key. The editable
    /// element is read after the keyCode attribute, so it wins.
    /// </summary>
    bool initCustomSettingStruct(XElement e, ref settingBase sS)
    {
        XAttribute aGuiType = e.Attribute("guiType");
        if (aGuiType == null)
            return false;
        sS.guiType = aGuiType.Value;

        XElement xLabel = e.Element("label");
        if (xLabel != null)
            sS.label = xLabel.Value;

        XElement xKeyCode = e.Element("keyCode");
        if (xKeyCode != null)
        {
            sS.keyCode = GetKeyCode(xKeyCode.Value);
            if (sS.keyCode != null)
                sS.keyboardKey = true;

            XAttribute a = xKeyCode.Attribute("broadcast");
            if (a != null)
                sS.broadcast = ConvertToBool(a.Value);
            a = xKeyCode.Attribute("editable");
            if (a != null)
                sS.editable = ConvertToBool(a.Value);
        }

        XElement xEditable = e.Element("editable");
        if (xEditable != null)
            sS.editable = ConvertToBool(xEditable.Value);

        initSettingStruct(e, aGuiType.Value, ref sS);
        // Appended last, so the caller can index it into its group as SettingsList.Count - 1.
        SettingsList.Add(sS);
        return true;
    }

    /// <summary>
    /// Applies the value elements of one file entry to its holder according to guiType. Toggle,
    /// Text, ColorPicker, Button, Point and Box go through setSettingDefaultVal, while the others
    /// are set field by field here.
    /// </summary>
    void initSettingStruct(XElement e, string guiType, ref settingBase sS)
    {
        XElement xDefVal = e.Element("defaultValue");
        XElement xMin = e.Element("minValue");
        XElement xMax = e.Element("maxValue");
        XElement xAcc = e.Element("accuracy");

        string v = "";
        switch (guiType)
        {
            case "Button":
                XElement xKeyCode = e.Element("keyCode");
                if (xKeyCode == null)
                    break;
                setSettingDefaultVal(sS, xKeyCode.Value);
                break;
            case "Toggle":
            case "Text":
            case "ColorPicker":
                if (xDefVal == null)
                    break;
                setSettingDefaultVal(sS, xDefVal.Value);
                break;
            case "FileBrowser":
                settingFileBrowser sfb = (settingFileBrowser)sS.o;
                if (xDefVal == null)
                    break;
                sfb.DefaultValue = xDefVal.Value;
                break;
            case "SelectionGrid":
                settingSelection stgs = (settingSelection)sS.o;
                // The options are the value children in file order. A missing defaultValue picks
                // the first option, and an entry with no options is left untouched.
                IEnumerable<XElement> elemVal = e.Elements().Where(el => el.Name.LocalName == "value");
                if (elemVal.Count() <= 0)
                    break;
                List<string> vals = new List<string>();
                foreach (XElement sv in elemVal)
                    vals.Add(sv.Value);
                string d = vals[0];
                if (xDefVal != null)
                    d = xDefVal.Value;
                stgs.Init(vals, d);
                break;
            case "HorizontalSlider":
            case "VerticalSlider":
                // The default is stored before the range and is not clamped to it. FinalizeInit
                // runs again and adds another prefix to the control name.
                settingSlider stg = (settingSlider)sS.o;
                if (xDefVal != null)
                    stg.DefaultValue = ConvertToFloat(xDefVal.Value);
                if (xAcc != null)
                    stg.Accuracy = ConvertToInt(xAcc.Value);
                if (xMin != null && xMin.Value.Length > 0)
                    stg.MinValue = ConvertToFloat(xMin.Value);
                if (xMax != null && xMax.Value.Length > 0)
                    stg.MaxValue = ConvertToFloat(xMax.Value);
                stg.FinalizeInit();
                break;
            case "Number":
                settingNumber stn = (settingNumber)sS.o;
                if (xDefVal != null)
                    stn.DefaultValue = ConvertToFloat(xDefVal.Value);
                if (xAcc != null)
                    stn.Accuracy = ConvertToInt(xAcc.Value);
                if (xMin != null && xMin.Value.Length > 0)
                    stn.MinValue = ConvertToFloat(xMin.Value);
                if (xMax != null && xMax.Value.Length > 0)
                    stn.MaxValue = ConvertToFloat(xMax.Value);
                break;
            case "Point":
                XElement xPos = e.Element("position");
                XElement xRot = e.Element("rotation");
                // The position and rotation texts are stripped in the loaded XML tree itself and
                // joined into one list: "(1.00, 2.00, 3.00)" and "(0.00, 90.00, 0.00)" give
                // "1.00,2.00,3.00,0.00,90.00,0.00".
                if (xPos != null)
                {
                    xPos.Value = xPos.Value.Replace("(", "");
                    xPos.Value = xPos.Value.Replace(")", "");
                    xPos.Value = xPos.Value.Replace(" ", "");
                    v += xPos.Value;
                }
                if (xRot != null)
                {
                    xRot.Value = xRot.Value.Replace("(", "");
                    xRot.Value = xRot.Value.Replace(")", "");
                    xRot.Value = xRot.Value.Replace(" ", "");
                    if (v.Length > 0)
                        v += ",";
                    v += xRot.Value;
                }
                if (v.Length <= 0)
                    break;
                setSettingDefaultVal(sS, v);
                break;
            case "Box":
                XElement xMinPos = e.Element("min");
                XElement xMaxRot = e.Element("max");
                if (xMinPos != null)
                {
                    xMinPos.Value = xMinPos.Value.Replace("(", "");
                    xMinPos.Value = xMinPos.Value.Replace(")", "");
                    xMinPos.Value = xMinPos.Value.Replace(" ", "");
                    v += xMinPos.Value;
                }
                if (xMaxRot != null)
                {
                    xMaxRot.Value = xMaxRot.Value.Replace("(", "");
                    xMaxRot.Value = xMaxRot.Value.Replace(")", "");
                    xMaxRot.Value = xMaxRot.Value.Replace(" ", "");
                    if (v.Length > 0)
                        v += ",";
                    v += xMaxRot.Value;
                }
                if (v.Length <= 0)
                    break;
                setSettingDefaultVal(sS, v);
                break;
            // Each value child updates the component at the same position, or is appended past the
            // end. The element text is read first and the default attribute overrides it.
            // Components with no matching child keep their built-in values.
            case "Vector":
                IEnumerable<XElement> elems = e.Elements().Where(el => el.Name.LocalName == "value");
                settingVector stv = (settingVector)sS.o;
                int i = 0;
                int count = stv.values.Count;
                settingNumber stvn;
                foreach (XElement sv in elems)
                {
                    if (i < count)
                        stvn = stv.values[i];
                    else
                        stvn = new settingNumber();

                    stvn.DefaultValue = ConvertToFloat(sv.Value);
                    XAttribute a = sv.Attribute("default");
                    if (a != null)
                        stvn.DefaultValue = ConvertToFloat(a.Value);
                    a = sv.Attribute("label");
                    if (a != null)
                        stvn.Label = a.Value;
                    a = sv.Attribute("min");
                    if (a != null)
                        stvn.MinValue = ConvertToFloat(a.Value);
                    a = sv.Attribute("max");
                    if (a != null)
                        stvn.MaxValue = ConvertToFloat(a.Value);
                    a = sv.Attribute("accuracy");
                    if (a != null)
                        stvn.Accuracy = ConvertToInt(a.Value);

                    if (i < count)
                        stv.values[i] = stvn;
                    else
                        stv.values.Add(stvn);
                    i++;
                }
                break;
        }
    }
    /// <summary>
    /// Linear between 16 at width 1024 and 22 at 1920: 1472 gives 22 − 448·6/896 = 19, and 2816
    /// gives 28.
    /// </summary>
    public int ScreenToTextSize()
    {
        if (Screen.width <= 1024)
            return 16;

        return Mathf.RoundToInt(22 - ((1920 - Screen.width) * 6.0f) / 896.0f);
    }
    /// <summary>
    /// The inverse of ScreenToTextSize at 16:9: size 22 gives 1920×1080 and size 19 gives 1472×828.
    /// Sizes of 16 or less give 1024×576, and the width is capped at 3840.
    /// </summary>
    public Vector2 TextSixeToScreen()
    {
        int ts = getIntVal("TextHelpFontSize");
        int w, w1;
        if (ts <= 16)
            w1 = 1024;
        else
            w1 = Mathf.RoundToInt(((11520 + (896 * (ts - 22.0f)))) / 6.0f);
        w = Mathf.Min(w1, 3840);
        int h = Mathf.RoundToInt((9.0f * w) / 16);

        return new Vector2(w, h);
    }
    /// <summary>
    /// Tries, in order, the first XML found in the Setting folder, then productName.xml in the
    /// working directory, then baseXml. A base XML is adapted to the screen and saved as
    /// productName.xml, so later runs load that copy.
    /// </summary>
    void getSettings(string baseXml)
    {
        DirectoryInfo directory = new DirectoryInfo(SettingDirectory);
        FileInfo[] f = directory.GetFiles("*.xml");
        if (f.Length != 0)
            if (Engine.xml != null)
                settingsRoot = Engine.xml.LoadXML(f[0].FullName);

        if (settingsRoot == null)
        {
            string newXml = Application.productName + ".xml";
            settingsRoot = Engine.xml.LoadXML(newXml);
            if (settingsRoot == null)
            {
                settingsRoot = Engine.xml.LoadXML(baseXml, true);
                if (settingsRoot != null)
                {
                    // Fits the font size default to the current screen width.
                    XElement fontSize = settingsRoot.Descendants("setting").Where(x => x.Attribute("id").Value == "TextHelpFontSize").FirstOrDefault();
                    if (fontSize != null)
                        fontSize.Element("defaultValue").Value = ScreenToTextSize().ToString();
                    XElement p = settingsRoot.Descendants("setting").Where(x => x.Attribute("id").Value == "SettingWindowMargin").FirstOrDefault();
                    if (p != null)
                    {
                        // The second value element, which in the built-in order is the right
                        // margin, is set to half the screen width.
                        XElement ppp = p.Elements("value").Skip(1).FirstOrDefault();
                        if (ppp != null)
                            ppp.Value = Mathf.RoundToInt(Screen.width * 0.5f).ToString();
                    }
                    XDocument xDoc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
                    xDoc.Add(new XComment(informazioni));
                    xDoc.Add(settingsRoot);
                    xDoc.Save(newXml);
                }
            }
        }

        // With no file at all, the built-in settings still get their keys.
        if (settingsRoot == null)
        {
            CheckForDuplicatedEvent();
            return;
        }


        // Descendants reaches settings inside groups; ids that match no built-in entry are
        // ignored.
        XElement standardSettings = settingsRoot.XPathSelectElement("./StandardSettings");
        if (standardSettings != null)
            foreach (XElement e in standardSettings.Descendants("setting"))
            {
                XAttribute aId = e.Attribute("id");
                if (aId != null)
                {
                    settingBase element = getSettingBaseFromId(aId.Value);
                    if (element != null)
                    {
                        initStandardSettingStruct(e, ref element);
                    }
                }
            }

        XElement customSettings = settingsRoot.XPathSelectElement("./CustomSettings");
        if (customSettings != null)
            foreach (XElement gp in customSettings.Elements("group"))
            {
                settingGroup sg = null;
                XAttribute aId = gp.Attribute("id");
                if (aId != null)
                {
                    // A group id that already exists gets the custom settings added to it; an
                    // unknown id creates a new group.
                    sg = getSettingGroup(aId.Value);
                    bool newGroup = false;
                    if (sg == null)
                    {
                        sg = new settingGroup(aId.Value);
                        SettingsGroups.Add(sg);
                        newGroup = true;
                    }
                    foreach (XElement e in gp.Descendants("setting"))
                    {
                        aId = e.Attribute("id");
                        if (aId != null)
                        {
                            XAttribute GuiType = e.Attribute("guiType");
                            if (GuiType != null)
                            {
                                // Every file setting becomes a new CUSTOM entry, even when its id
                                // is already in use; CheckForDuplicatedEvent reports such clashes.
                                settingBase custom = new settingBase(aId.Value, GuiType.Value, "", "");
                                custom.editable = true;
                                custom.type = "CUSTOM";
                                if (initCustomSettingStruct(e, ref custom))
                                    if (sg != null)
                                        sg.sBaseIdx.Add(SettingsList.Count - 1);
                            }
                        }
                    }
                    // Only new groups get a reset button. Its "^keyReset" key matches the prefix
                    // test in ProcessSettingEvent, and its index is added to the group so the
                    // reset finds it.
                    if (newGroup)
                    {
                        settingBase sBReset = new settingBase("keyReset" + sg.id, "Button", "^keyReset" + sg.id, "Riporta tutte le impostazioni di " + sg.id + " ai valori iniziali");
                        sBReset.toBeSaved = false;
                        SettingsList.Add(sBReset);
                        sg.addIndex(SettingsList.Count - 1, SettingsList.Count - 1);
                    }
                }
            }
        CheckForDuplicatedEvent();
    }

    /// <summary>
    /// Walks the list in order, giving keyless entries synthetic keys "^1001", "^1002" and so on,
    /// restarting at 1001 on each call. It stops at the first duplicate id or shared key with a
    /// single message, so entries after that point keep no key.
    /// </summary>
    void CheckForDuplicatedEvent()
    {
        int acc = 1001;
        foreach (settingBase ss in SettingsList)
        {
            if (ss.keyCode == null || ss.keyCode.Length == 0)
            {
                ss.keyCode = "^" + acc;
                acc++;
            }

            if (SettingsList.FindAll(s => s.id == ss.id).Count > 1)
            {
                string message = "Vi sono piu' impostazioni\naventi lo stesso seguente identificativo:\n";
                message += ss.id;
                Engine.window.AttivaMessaggio(WindowType.Informazione, null, "Conflitto sulle Impostazioni!", message);
                break;
            }

            // Never null, since the current entry itself carries this key. A different id means an
            // earlier entry has the same key.
            settingBase sim = getSettingBaseFromKey(ss.keyCode);
            if (sim.id != ss.id)
            {
                string message = "Le seguenti impostazioni:\n";
                message += ss.id + " e " + sim.id + "\n";
                message += $"sono attivate dallo stesso evento ({ss.keyCode})";
                Engine.window.AttivaMessaggio(WindowType.Informazione, null, "Conflitto sulle Impostazioni!", message);
                break;
            }
        }
    }
    /// <summary>
    /// Finds the first group holding this exact entry by reference; null when no group lists it.
    /// </summary>
    public settingGroup getSettingGroup(settingBase sB)
    {
        foreach (settingGroup sG in SettingsGroups)
            foreach (int i in sG.sBaseIdx)
                if (SettingsList[i] == sB)
                    return sG;
        return null;
    }
    public settingGroup getSettingGroup(string id)
    {
        return SettingsGroups.FirstOrDefault(e => e.id == id);
    }
    /// <summary>
    /// The first entry with this id wins, so a later duplicate is never returned.
    /// </summary>
    public settingBase getSettingBaseFromId(string id)
    {
        return SettingsList.FirstOrDefault(e => e.id == id);
    }
    public settingBase getSettingBaseFromKey(string keyCode)
    {
        return SettingsList.FirstOrDefault(e => e.keyCode == keyCode);
    }
    public string getSettingKeyCode(string id)
    {
        settingBase sB = getSettingBaseFromId(id);
        if (sB != null)
            return sB.keyCode;
        else
            return "";
    }
    /// <summary>
    /// Parses the whole keyCode as one KeyCode, so a combination such as "LeftControl+K" or an
    /// internal '^' key returns false.
    /// </summary>
    public bool getKeyCodeVal(string id, ref KeyCode keyCode)
    {
        settingBase sB = SettingsList.FirstOrDefault(e => e.id == id);
        if (sB == null)
            return false;
        return Enum.TryParse(sB.keyCode, true, out keyCode);
    }
    /// <summary>
    /// Returns "" for unknown ids and for types without a text value.
    /// </summary>
    public string getStringVal(string id)
    {
        settingBase sB = SettingsList.FirstOrDefault(e => e.id == id);
        if (sB != null)
            switch (sB.guiType)
            {
                case "SelectionGrid":
                    settingSelection ss = (settingSelection)sB.o;
                    return ss.CurrentValue;
                case "Text":
                    settingText t = (settingText)sB.o;
                    return t.CurrentValue;
                case "FileBrowser":
                    settingFileBrowser f = (settingFileBrowser)sB.o;
                    return f.CurrentValue;
            }
        return "";
    }
    public bool getBoolVal(string id)
    {
        settingBase sB = SettingsList.FirstOrDefault(e => e.id == id);
        if (sB == null)
            return false;
        if (sB.guiType != "Toggle")
            return false;

        settingToggle t = (settingToggle)sB.o;
        return t.CurrentValue;
    }
    /// <summary>
    /// A SelectionGrid yields its selected index, not its text; unknown ids and other types give 0.
    /// </summary>
    public float getFloatVal(string id)
    {
        settingBase sB = SettingsList.FirstOrDefault(e => e.id == id);
        if (sB == null)
            return 0;
        switch (sB.guiType)
        {
            case "HorizontalSlider":
            case "VerticalSlider":
                settingSlider s = (settingSlider)sB.o;
                return s.CurrentValue;
            case "Number":
                settingNumber n = (settingNumber)sB.o;
                return n.CurrentValue;
            case "SelectionGrid":
                settingSelection ss = (settingSelection)sB.o;
                return ss.comboBoxControl.SelectedItemIndex;
        }
        return 0;
    }
    /// <summary>
    /// Convert.ToInt32 rounds halves to the even integer, so 24.5 gives 24 and 25.5 gives 26.
    /// </summary>
    public int getIntVal(string id)
    {
        return Convert.ToInt32(getFloatVal(id));
    }
    /// <summary>
    /// Transparent black for unknown ids or non-colour settings.
    /// </summary>
    public Color getColorVal(string id)
    {
        settingBase sB = SettingsList.FirstOrDefault(e => e.id == id);
        if (sB == null || sB.guiType != "ColorPicker")
            return new Color(0, 0, 0, 0);

        settingColor c = (settingColor)sB.o;
        return c.CurrentValue;
    }
    /// <summary>
    /// Returns a copy of the current component values; null for unknown ids or non-vectors.
    /// </summary>
    public float[] getVectorVal(string id)
    {
        settingBase sB = SettingsList.FirstOrDefault(e => e.id == id);
        if (sB == null)
            return null;
        if (sB.guiType == "Vector")
        {
            settingVector v = (settingVector)sB.o;
            float[] val = new float[v.values.Count];
            for (int i = 0; i < v.values.Count; i++)
                val[i] = v.values[i].CurrentValue;
            return val;
        }
        return null;
    }
    public Point getPointVal(string id)
    {
        settingBase sB = SettingsList.FirstOrDefault(e => e.id == id);
        Point point = new Point();
        if (sB == null)
            return point;
        if (sB.guiType == "Point")
        {
            settingPoint v = (settingPoint)sB.o;
            point.position = v.Position;
            point.rotation = v.Rotation;
            return point;
        }
        return point;
    }
    public Box getBoxVal(string id)
    {
        settingBase sB = SettingsList.FirstOrDefault(e => e.id == id);
        Box box = new Box();
        if (sB == null)
            return box;
        if (sB.guiType == "Box")
        {
            settingBox v = (settingBox)sB.o;
            box.min = v.Min;
            box.max = v.Max;
            return box;
        }
        return box;
    }

    /// <summary>
    /// Parses a text value into the setting's current value according to its type; unknown ids are
    /// ignored.
    /// </summary>
    public void setSettingVal(string id, string v)
    {
        settingBase sB = SettingsList.FirstOrDefault(e => e.id == id);
        if (sB == null)
            return;
        setSettingVal(sB, v);
    }
    void setSettingVal(settingBase eb, string v)
    {
        if (eb == null)
            return;

        string[] s;
        float[] f;
        int fn;
        switch (eb.guiType)
        {
            // Missing components default to 1, so "0.2,0.4,0.6" gives alpha 1; more than four are
            // ignored. Text such as "RGBA(0.192, 0.302, 0.475, 1.000)" is read from inside the
            // parentheses.
            case "ColorPicker":
                //supporta sia Color(R,G,B,A) sia R,G,B,A
                if (v.Contains('('))
                    v = v.Split('(')[1].Replace(')', ' ');
                settingColor sC = (settingColor)eb.o;
                s = v.Trim().Split(',');
                f = new float[4];
                f[0] = f[1] = f[2] = f[3] = 1.0f;
                fn = s.Length > 4 ? 4 : s.Length;
                for (int i = 0; i < fn; i++)
                    f[i] = ConvertToFloat(s[i].Trim());
                sC.CurrentValue = new Color(f[0], f[1], f[2], f[3]);
                break;
            case "Button":
                break;
            case "Toggle":
                settingToggle ssT = (settingToggle)eb.o;
                ssT.CurrentValue = ConvertToBool(v);
                break;
            case "Text":
                settingText st = (settingText)eb.o;
                st.CurrentValue = v;
                break;
            case "SelectionGrid":
                settingSelection ss = (settingSelection)eb.o;
                ss.CurrentValue = v;
                break;
            case "HorizontalSlider":
            case "VerticalSlider":
                settingSlider ssl = (settingSlider)eb.o;
                // Goes through CurrentValue, so the value is clamped to the slider's range.
                ssl.CurrentValue = ConvertToFloat(v);
                break;
            case "Number":
                settingNumber ssn = (settingNumber)eb.o;
                ssn.CurrentValue = ConvertToFloat(v);
                break;
            case "Vector":
                //supporta sia Vector(...) sia ...
                if (v.Contains('('))
                    v = v.Split('(')[1].Replace(')', ' ');
                settingVector sv = (settingVector)eb.o;
                s = v.Trim().Split(',');
                f = new float[s.Length];
                for (int i = 0; i < s.Length; i++)
                    f[i] = ConvertToFloat(s[i].Trim());
                // SetValues writes defaults as well, so this change also becomes what a reset
                // returns to.
                sv.SetValues(f, 0);
                break;
            case "Point":
                // supporta: Point(position(xp,yp,zp),rotation(xr,yr,zr)), position(xp,yp,zp),rotation(xr,yr,zr) e xp,yp,zp,xr,yr,zr
                if (v.Contains('('))
                {
                    string[] parts = v.Split('(');
                    v = parts[1].Replace('(', ' ');
                    v = parts[1].Replace(')', ' ');
                }
                s = v.Trim().Split(',');
                f = new float[6];
                // Up to six numbers, with missing ones set to 0: "1,2,3" gives position (1,2,3)
                // and rotation (0,0,0). The Point setters write defaults as well.
                fn = s.Length > 6 ? 6 : s.Length;
                for (int i = 0; i < fn; i++)
                    f[i] = ConvertToFloat(s[i].Trim());
                for (int i = fn; i < 6; i++)
                    f[i] = 0;
                settingPoint sP = (settingPoint)eb.o;
                sP.Position = new Vector3(f[0], f[1], f[2]);
                sP.Rotation = new Vector3(f[3], f[4], f[5]);
                break;
            case "Box":
                // supporta: Box(min(xp,yp,zp),max(xr,yr,zr)), min(xp,yp,zp),max(xr,yr,zr) e xp,yp,zp,xr,yr,zr
                if (v.Contains('('))
                {
                    string[] parts = v.Split('(');
                    v = parts[1].Replace('(', ' ');
                    v = parts[1].Replace(')', ' ');
                }
                s = v.Trim().Split(',');
                f = new float[6];

                fn = s.Length > 6 ? 6 : s.Length;
                for (int i = 0; i < fn; i++)
                    f[i] = ConvertToFloat(s[i].Trim());
                for (int i = fn; i < 6; i++)
                    f[i] = 0;
                // The first three numbers become min and the last three max, and the Box setters
                // write defaults as well.
                settingBox sBx = (settingBox)eb.o;
                sBx.Min = new Vector3(f[0], f[1], f[2]);
                sBx.Max = new Vector3(f[3], f[4], f[5]);
                break;
        }
    }
    /// <summary>
    /// Applies a value from the file as the setting's default. Sliders and numbers get CurrentValue
    /// instead, which is clamped and leaves their DefaultValue as built. A Button stores the text
    /// as its keyCode.
    /// </summary>
    void setSettingDefaultVal(settingBase eb, string v)
    {
        float[] f;
        switch (eb.guiType)
        {
            case "ColorPicker":
                ((settingColor)eb.o).DefaultValue = (Color)getValFromString(eb.guiType, v);
                break;
            case "Button":
                eb.keyCode = v;
                break;
            case "Toggle":
                ((settingToggle)eb.o).DefaultValue = (bool)getValFromString(eb.guiType, v);
                break;
            case "Text":
                ((settingText)eb.o).DefaultValue = v;
                break;
            case "FileBrowser":
                ((settingFileBrowser)eb.o).DefaultValue = v;
                break;
            case "SelectionGrid":
                ((settingSelection)eb.o).DefaultValue = v;
                break;
            case "HorizontalSlider":
            case "VerticalSlider":
                ((settingSlider)eb.o).CurrentValue = (float)getValFromString(eb.guiType, v);
                break;
            case "Number":
                ((settingNumber)eb.o).CurrentValue = (float)getValFromString(eb.guiType, v);
                break;
            case "Vector":
                ((settingVector)eb.o).SetValues((float[])getValFromString(eb.guiType, v), 0);
                break;
            case "Point":
                // Always six numbers: the first three go to position and the last three to
                // rotation.
                f = (float[])getValFromString(eb.guiType, v);
                settingPoint p = (settingPoint)eb.o;
                for (int i = 0; i < 3; i++)
                {
                    p.position.values[i].DefaultValue = f[i];
                    p.rotation.values[i].DefaultValue = f[i + 3];
                }
                break;
            case "Box":
                f = (float[])getValFromString(eb.guiType, v);
                settingBox sB = (settingBox)eb.o;
                for (int i = 0; i < 3; i++)
                {
                    sB.min.values[i].DefaultValue = f[i];
                    sB.max.values[i].DefaultValue = f[i + 3];
                }
                break;
        }
    }

    /// <summary>
    /// Returns a boxed value whose runtime type depends on guiType: Color, bool, string, float,
    /// float[] or string[]. An unknown type gives null, so callers must cast to match.
    /// </summary>
    public object getValFromString(string guiType, string v)
    {
        string[] s;
        float[] f;

        switch (guiType)
        {
            case "ColorPicker":
                //supporta sia Color(R,G,B,A) sia R,G,B,A
                if (v.Contains('('))
                    v = v.Split('(')[1].Replace(')', ' ');
                s = v.Trim().Split(',');
                f = new float[4];
                f[0] = f[1] = f[2] = f[3] = 1.0f;
                int cn = s.Length > 4 ? 4 : s.Length;
                for (int i = 0; i < cn; i++)
                    f[i] = ConvertToFloat(s[i].Trim());
                return new Color(f[0], f[1], f[2], f[3]);
            case "Toggle":
                return ConvertToBool(v);
            case "Text":
            case "FileBrowser":
            case "SelectionGrid":
                return v;
            case "HorizontalSlider":
            case "VerticalSlider":
            case "Number":
                return ConvertToFloat(v);
            case "Vector":
                //supporta sia Vector(...) sia ...
                if (v.Contains('('))
                    v = v.Split('(')[1].Replace(')', ' ');
                s = v.Trim().Split(',');
                f = new float[s.Length];
                for (int i = 0; i < s.Length; i++)
                    f[i] = ConvertToFloat(s[i].Trim());
                return f;
            // Splits the list into strings without parsing numbers.
            case "VectorString":
                //supporta sia Vector(...) sia ...
                if (v.Contains('('))
                    v = v.Split('(')[1].Replace(')', ' ');
                s = v.Trim().Split(',');
                return s;
            case "Point":
                // supporta: Point(position(xp,yp,zp),rotation(xr,yr,zr)), position(xp,yp,zp),rotation(xr,yr,zr) e xp,yp,zp,xr,yr,zr
                if (v.Contains('('))
                {
                    string[] ss = v.Split('(');
                    v = ss[1].Replace('(', ' ');
                    v = ss[1].Replace(')', ' ');
                }
                s = v.Trim().Split(',');
                f = new float[6];
                int pn = s.Length > 6 ? 6 : s.Length;
                for (int i = 0; i < pn; i++)
                    f[i] = ConvertToFloat(s[i].Trim());
                for (int i = pn; i < 6; i++)
                    f[i] = 0;
                return f;
            case "Box":
                // supporta: Box(min(xp,yp,zp),max(xr,yr,zr)), min(xp,yp,zp),max(xr,yr,zr) e xp,yp,zp,xr,yr,zr
                if (v.Contains('('))
                {
                    string[] ss = v.Split('(');
                    v = ss[1].Replace('(', ' ');
                    v = ss[1].Replace(')', ' ');
                }
                s = v.Trim().Split(',');
                f = new float[6];
                int bn = s.Length > 6 ? 6 : s.Length;
                for (int i = 0; i < bn; i++)
                    f[i] = ConvertToFloat(s[i].Trim());
                for (int i = bn; i < 6; i++)
                    f[i] = 0;
                return f;
        }
        return null;
    }

    /// <summary>
    /// A negative index asks for the group count; otherwise it counts the group's editable entries.
    /// </summary>
    public int EditableCount(int index)
    {
        if (index < 0)
            return SettingsGroups.Count();

        int count = 0;
        foreach (int key in SettingsGroups[index].sBaseIdx)
            if (SettingsList[key].editable)
                count++;
        return count;
    }
    /// <summary>
    /// Row estimates for laying out a group, full and compact. A colour takes 4 rows for its RGBA
    /// sliders. A vector takes 2 full or 1.5 compact rows per three components, so 4 components
    /// take 4 and 3. A negative index gives the group count for both.
    /// </summary>
    public Vector2 EditableRows(int index)
    {
        float row_compact = 0;
        int row = 0;
        if (index < 0)
        {
            int n = SettingsGroups.Count();
            return new Vector2(n, n);
        }
        foreach (int key in SettingsGroups[index].sBaseIdx)
        {
            if (!SettingsList[key].editable)
                continue;
            switch (SettingsList[key].guiType)
            {
                case "ColorPicker":
                    row += 4;
                    row_compact += 4;
                    break;
                case "Button":
                case "Toggle":
                case "SelectionGrid":
                case "HorizontalSlider":
                case "VerticalSlider":
                case "Number":
                case "Text":
                case "FileBrowser":
                    row++;
                    row_compact++;
                    break;
                case "Vector":
                    int div = Mathf.CeilToInt(((settingVector)SettingsList[key].o).values.Count / 3.0f);
                    row += 2 * div;
                    row_compact += 1.5f * div;
                    break;
                case "Point":
                case "Box":
                    row += 3;
                    row_compact += 3;
                    break;
            }
        }
        return new Vector2(row, row_compact);
    }

    #region Reset
    /// <summary>
    /// Resets every group in list order.
    /// </summary>
    public void settingsReset()
    {
        for (int i = 0; i < SettingsGroups.Count; i++)
            settingsReset(i);
    }
    public void settingsReset(string id)
    {
        settingGroup sG = getSettingGroup(id);
        if (sG != null)
            settingsReset(sG);
    }
    public void settingsReset(int index)
    {
        if (index < 0 || index >= SettingsGroups.Count)
            return;
        settingsReset(SettingsGroups[index]);
    }
    /// <summary>
    /// Resets each editable setting of the group to its stored default. Buttons have no value and
    /// are left alone: a reset presses none of them.
    /// </summary>
    public void settingsReset(settingGroup sGroup)
    {
        // Indexes come from the group, so they point into SettingsList as it was when the group
        // was built.
        foreach (int key in sGroup.sBaseIdx)
        {
            if (!SettingsList[key].editable)
                continue;

            switch (SettingsList[key].guiType)
            {
                case "ColorPicker":
                    settingColor sC = (settingColor)SettingsList[key].o;
                    sC.CurrentValue = sC.DefaultValue;
                    break;
                case "Toggle":
                    settingToggle sT = (settingToggle)SettingsList[key].o;
                    sT.CurrentValue = sT.DefaultValue;
                    break;
                case "Text":
                    settingText sTt = (settingText)SettingsList[key].o;
                    sTt.CurrentValue = sTt.DefaultValue;
                    break;
                case "FileBrowser":
                    settingFileBrowser sFb = (settingFileBrowser)SettingsList[key].o;
                    sFb.CurrentValue = sFb.DefaultValue;
                    break;
                // Returns to the entry chosen when the selection was initialised.
                case "SelectionGrid":
                    settingSelection sS = (settingSelection)SettingsList[key].o;
                    sS.CurrentValue = sS.DefaultValue;
                    break;
                case "HorizontalSlider":
                case "VerticalSlider":
                    // Goes through CurrentValue, so a default outside the current range is
                    // clamped.
                    settingSlider slid = (settingSlider)SettingsList[key].o;
                    slid.CurrentValue = slid.DefaultValue;
                    break;
                case "Number":
                    settingNumber num = (settingNumber)SettingsList[key].o;
                    num.CurrentValue = num.DefaultValue;
                    break;
                case "Vector":
                    settingVector v = (settingVector)SettingsList[key].o;
                    foreach (settingNumber n in v.values)
                        n.CurrentValue = n.DefaultValue;
                    break;
                case "Point":
                    settingPoint p = (settingPoint)SettingsList[key].o;
                    foreach (settingNumber pn in p.position.values)
                        pn.CurrentValue = pn.DefaultValue;
                    foreach (settingNumber rn in p.rotation.values)
                        rn.CurrentValue = rn.DefaultValue;
                    break;
                case "Box":
                    settingBox b = (settingBox)SettingsList[key].o;
                    foreach (settingNumber mn in b.min.values)
                        mn.CurrentValue = mn.DefaultValue;
                    foreach (settingNumber Mn in b.max.values)
                        Mn.CurrentValue = Mn.DefaultValue;
                    break;

            }
        }
    }
    #endregion Reset
    /// <summary>
    /// Limits each margin so the opposite margin plus the minimum window size still fit on screen,
    /// and never lets a maximum fall below its minimum. With width 1920, right 40 and minimum width
    /// 400, the left maximum is 1480. It needs four components in left, right, top, bottom order.
    /// </summary>
    public void UpdateWindowMargin(settingVector vector)
    {
        vector.values[0].MaxValue = Mathf.Max(vector.values[0].MinValue, Screen.width - vector.values[1].CurrentValue - Engine.gui.minWindowSize.x);
        vector.values[1].MaxValue = Mathf.Max(vector.values[1].MinValue, Screen.width - vector.values[0].CurrentValue - Engine.gui.minWindowSize.x);
        vector.values[2].MaxValue = Mathf.Max(vector.values[2].MinValue, Screen.height - vector.values[3].CurrentValue - Engine.gui.minWindowSize.y);
        vector.values[3].MaxValue = Mathf.Max(vector.values[3].MinValue, Screen.height - vector.values[2].CurrentValue - Engine.gui.minWindowSize.y);
        // Re-clamps each current value to its new maximum before building the RectOffset.
        foreach (settingNumber value in vector.values)
            value.inRange(value.CurrentValue);
        Engine.gui.windowMargin = new RectOffset(Mathf.RoundToInt(vector.values[0].CurrentValue),
                                                 Mathf.RoundToInt(vector.values[1].CurrentValue),
                                                 Mathf.RoundToInt(vector.values[2].CurrentValue),
                                                 Mathf.RoundToInt(vector.values[3].CurrentValue));
    }
    /// <summary>
    /// Reads "true" or "false" in any case; any other text is read as a number, where anything
    /// above 0 is true. "1" gives true, while "0" and "abc" give false.
    /// </summary>
    public static bool ConvertToBool(string s)
    {
        bool b = false;
        try
        {
            b = Convert.ToBoolean(s);
        }
        catch
        {
            if (ConvertToFloat(s) <= 0)
                b = false;
            else
                b = true;
        }
        return b;
    }
    /// <summary>
    /// Parses with the current culture, which Init sets to en-US, so '.' is the decimal point. Text
    /// that fails to parse gives 0.
    /// </summary>
    public static float ConvertToFloat(string s)
    {
        float f = 0;
        try
        {
            f = (float)Convert.ToDouble(s);
        }
        catch
        {
            f = 0;
        }
        return f;
    }
    /// <summary>
    /// Needs integer text: "2.5" and "abc" give 0.
    /// </summary>
    public static int ConvertToInt(string s)
    {
        int f = 0;
        try
        {
            f = Convert.ToInt32(s);
        }
        catch
        {
            f = 0;
        }
        return f;
    }
    #endregion Utility

    /// <summary>
    /// An IMGUI drop-down that must be drawn through Show on every OnGUI pass. The static fields
    /// are shared by every instance, so clicking one combo box clears the click state of another.
    /// </summary>
    public class ComboBox
    {
        public delegate void OnClose();
        public OnClose OnCloseCallback = null;
        public int SelectedItemIndex { get; set; }
        public Rect rect { get; set; }
        public GUIContent buttonContent;
        public GUIContent[] listContent;
        private static bool forceToUnShow = false;
        private static int useControlID = -1;
        private bool isClickedComboButton = false;
        private bool isOpenedComboButton = false;
        private string boxStyle;
        private GUIStyle listStyle;
        public ComboBox(Rect rect, GUIContent buttonContent, GUIContent[] listContent)
        {
            this.rect = rect;
            this.buttonContent = buttonContent;
            this.listContent = listContent;
            this.boxStyle = "box";
        }

        public ComboBox(Rect rect, GUIContent buttonContent, GUIContent[] listContent, GUIStyle listStyle)
        {
            this.rect = rect;
            this.buttonContent = buttonContent;
            this.listContent = listContent;
            this.listStyle = listStyle;
            this.boxStyle = "box";
        }

        public ComboBox(Rect rect, GUIContent buttonContent, GUIContent[] listContent, GUIStyle listStyle, string boxStyle)
        {
            this.rect = rect;
            this.buttonContent = buttonContent;
            this.listContent = listContent;
            this.listStyle = listStyle;
            this.boxStyle = boxStyle;
        }

        /// <summary>
        /// Needs a non-empty list and an index below its length.
        /// </summary>
        public bool IsValid()
        {
            if (listContent == null || listContent.Length == 0 || SelectedItemIndex >= listContent.Length)
                return false;
            return true;
        }
        /// <summary>
        /// Draws the button and, while open, the list below it, returning the selected index, or -1
        /// while invalid. listStyle must be set first, through the longer constructors or SetStyle.
        /// </summary>
        public int Show()
        {
            if (!IsValid())
                return -1;

            buttonContent = listContent[SelectedItemIndex];

            // Set when another combo box was clicked, so this one drops its pending click.
            if (forceToUnShow)
            {
                forceToUnShow = false;
                isClickedComboButton = false;
            }

            bool done = false;
            // Control ids stay stable only while controls are drawn in the same order on each
            // pass. The static useControlID remembers which combo box was clicked last.
            int controlID = GUIUtility.GetControlID(FocusType.Passive);
            EventType eventType = Event.current.GetTypeForControl(controlID);

            if (eventType == EventType.MouseUp && isClickedComboButton)
            {
                done = true;
            }

            // Draws the button in the active text colour, then restores the normal colour for the
            // list.
            Color sc = listStyle.normal.textColor;
            listStyle.normal.textColor = listStyle.active.textColor;
            if (GUI.Button(rect, buttonContent, listStyle))
            {
                isOpenedComboButton = !isOpenedComboButton;
                if (useControlID == -1)
                {
                    useControlID = controlID;
                    isClickedComboButton = false;
                }

                if (useControlID != controlID)
                {
                    forceToUnShow = true;
                    useControlID = controlID;
                }
                isClickedComboButton = true;
                if (!isOpenedComboButton)
                    OnCloseCallback?.Invoke();
            }
            listStyle.normal.textColor = sc;


            if (isOpenedComboButton)
            {
                // One row per entry, each as tall as the button, directly below it.
                Rect listRect = new Rect(rect.x, rect.y + rect.height, rect.width, rect.height * listContent.Length);

                GUI.Box(listRect, "", boxStyle);

                int newSelectedItemIndex = GUI.SelectionGrid(
                    listRect,
                    SelectedItemIndex,
                    listContent,
                    1,
                    listStyle);

                // Picking a different entry closes the list, updates the button and notifies the
                // close callback.
                if (newSelectedItemIndex != SelectedItemIndex)
                {
                    isOpenedComboButton = !isOpenedComboButton;
                    SelectedItemIndex = newSelectedItemIndex;
                    buttonContent = listContent[SelectedItemIndex];
                    OnCloseCallback?.Invoke();
                }
                else if (eventType == EventType.MouseUp)
                {
                    // Input.mousePosition has its origin at the bottom left, while GUI rectangles
                    // start at the top left, so y is flipped before the test. A release inside the
                    // list on the current entry also closes it.
                    Vector2 pos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                    if (GUIUtility.GUIToScreenRect(listRect).Contains(pos))
                    {
                        isOpenedComboButton = !isOpenedComboButton;
                        OnCloseCallback?.Invoke();
                    }
                }
            }

            // A mouse release ends the click that opened or closed the list.
            if (done)
            {
                isClickedComboButton = false;
            }

            return SelectedItemIndex;
        }
        public void SetRect(Rect rect)
        {
            this.rect = rect;
        }
        public void SetStyle(GUIStyle listStyle)
        {
            this.listStyle = listStyle;
        }
        public bool isClicked()
        {
            return isClickedComboButton;
        }
        public bool isOpened()
        {
            return isOpenedComboButton;
        }
        /// <summary>
        /// Clears the shared id, so the next click on any combo box is treated as the first.
        /// </summary>
        public void Reset()
        {
            useControlID = -1;
        }

        /// <summary>
        /// The same height the open list is drawn with: the button height times the entry count.
        /// </summary>
        public float getListHeight()
        {
            return rect.height * listContent.Length;
        }

        public Rect getButtonRect()
        {
            return rect;
        }
    }
}
