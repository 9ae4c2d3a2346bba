namespace BelneTec
{
    /// <summary>
    /// Kind of a chart cluster; the names fill the "add chart" dropdown and name the Template.xlsx sheets.
    /// </summary>
    public enum DataSetType { InfoStand, Graph, Bar, Pie }

    /// <summary>
    /// STANDARD uses the built-in look, CUSTOM the values stored with the cluster.
    /// </summary>
    public enum SettingsMode { STANDARD, BASIC, CUSTOM }

    /// <summary>
    /// How chart contents appear and disappear: scaling, sliding one way, or at once.
    /// </summary>
    public enum FadeEffect { SCALE, SLIDE_RIGHT, SLIDE_LEFT, SLIDE_UP, SLIDE_DOWN, None }

    /// <summary>
    /// Row filter of a CSV column against its filter value ("a &amp;&amp; b" for the BETWEEN ones); the _EQUAL ones
    /// include the bounds.
    /// </summary>
    public enum FilterOperator { NONE, EQUAL, LESS, LESS_EQUAL, GREATER, GREATER_EQUAL, BETWEEN, BETWEEN__EQUAL }

    public enum GraphCategoryType { BOX_LINE, CYLINDER_LINE, FLAT_LINE, FILL, ROUNDED_DOT, BOXED_DOT }

    public enum BarCategoryType { CIRCLE, HARD, SMOOTH }

    /// <summary>
    /// The value is the index of the prefab in IVE_Pie.Prefabs.
    /// </summary>
    public enum PieCategoryType { SMOOTH_EDGE, FLAT }

    /// <summary>
    /// What the cells of a CSV column hold: dates, numbers or text (UNKNOWN while no cell has been read).
    /// </summary>
    public enum CsvColumnType { UNKNOWN, FLOAT, STRING, TIME }
}
