/*
 * Runs the chart category editing window for Graph, Bar and Pie clusters. It keeps two copies of a
 * cluster: OriginalCluster, read from the current ChartData, and EditedCluster, which every widget
 * handler writes into. Each frame LateUpdate compares the chart manager's CurrentCluster with
 * EditedCluster and pushes any difference to the chart, so most edits show without an explicit
 * refresh. Category changes that alter which CSV columns are plotted (show, abscissa, overall,
 * filter) go through the ReloadData coroutine instead, which reloads the data and then calls
 * SetCluster again to rebuild both copies. Apply saves EditedCluster through Utils.SaveCluster and
 * then copies it into OriginalCluster; discard restores the chart from OriginalCluster.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelneTec;
using ChartAndGraph;
using UnityEngine.UIElements;
using Utils = BelneTec.Utils;

public class ChartCategoriesAction : BaseAction {
	#region Fields

	/// <summary>
	/// Window controller for this action; Start subscribes every handler to it, so Start must run
	/// before Open or SetCluster.
	/// </summary>
	private ChartCategoriesController controller;

	/// <summary>
	/// OriginalCluster is the cluster held by ChartData and is only overwritten on apply or reload;
	/// EditedCluster is a separate Cluster filled by CopyFrom, so edits can be compared against the
	/// original and discarded.
	/// </summary>
	private Cluster OriginalCluster;
	private Cluster EditedCluster;

	/// <summary>
	/// Each list holds its own DeepCopy of the reader's current columns, filled by GetCSVColumns.
	/// On discard EditedColumns is rebuilt from OriginalColumns.
	/// </summary>
	private List<CsvColumn> EditedColumns = new List<CsvColumn>();
	private List<CsvColumn> OriginalColumns = new List<CsvColumn>();

	/// <summary>
	/// GetManagers reassigns only the field that matches the cluster type, so the other typed
	/// fields keep whatever they held before. BaseManager always points at the manager of the
	/// cluster being edited.
	/// </summary>
	private IVE_Pie_Manager PieManager;
	private IVE_Bar_Manager BarManager;
	private IVE_Graph_Manager GraphManager;
	private IVE_AnyChart_Manager BaseManager;

	/// <summary>
	/// Selection from the column dropdown, set by SetCurrentCategory. CurrentReaderCategory is
	/// either the matching entry of EditedCluster.LegendCategories or, when none exists, the
	/// column's own Category.
	/// </summary>
	private CsvColumn CurrentReaderColumn;
	private Category CurrentReaderCategory;
	private IveLabelCategory CurrentIveLabelCategory;

	/// <summary>
	/// True while ReloadData runs; LateUpdate skips its frame sync until the reload finishes.
	/// </summary>
	private bool reloadingData = false;

	public override bool MouseOver => controller.MouseOver;
	#endregion

	#region Function
	private void Start() {
		base.Start();

		// Handlers below mostly write only into EditedCluster and let LateUpdate push the change
		// to the chart on the next frame.
		controller = UIManager.GetWindowController<ChartCategoriesController>();
		InitWindowController( controller.WindowController );

		controller.OnChartOptionsSettingDrop += (value) => {
			switch( EditedCluster.Type ) {
				case DataSetType.Graph:
					// SettingsMode names are parsed ignoring case. Enum.Parse throws
					// ArgumentException when the name is not a member.
					EditedCluster.GraphSetting.Mode = (SettingsMode)Enum.Parse( typeof(SettingsMode) , value , true );
					break;
				case DataSetType.Bar:
					EditedCluster.BarSetting.Mode = (SettingsMode)Enum.Parse( typeof(SettingsMode) , value , true );
					break;
				case DataSetType.Pie:
					EditedCluster.PieSetting.Mode = (SettingsMode)Enum.Parse( typeof(SettingsMode) , value , true );
					break;
			}
		};

		controller.OnChartTypeDrop += (value) => {
			switch( EditedCluster.Type ) {
				case DataSetType.Graph:
					// Chart type names are parsed case-sensitively, into a different enum for each
					// cluster type.
					EditedCluster.GraphSetting.Type = (GraphCategoryType)Enum.Parse( typeof(GraphCategoryType) , value );
					break;
				case DataSetType.Bar:
					EditedCluster.BarSetting.Type = (BarCategoryType)Enum.Parse( typeof(BarCategoryType) , value );
					break;
				case DataSetType.Pie:
					EditedCluster.PieSetting.Type = (PieCategoryType)Enum.Parse( typeof(PieCategoryType) , value );
					break;
			}
		};

		controller.OnLineThicknessSlider += ( value ) => { EditedCluster.GraphSetting.LineThickness = value; };
		controller.OnPointSizeSlider += ( value ) => { EditedCluster.GraphSetting.PointSize = value; };
		controller.OnIsCurveToggle += ( value ) => { EditedCluster.GraphSetting.IsCurve = value; };
		controller.OnDepthSlider += ( value ) => { EditedCluster.GraphSetting.Depth = value; };

		controller.OnShowGroupToggle += ( value ) => { EditedCluster.BarSetting.ShowGroupLabels = value; };
		controller.OnShowCategoryToggle += ( value ) => { EditedCluster.BarSetting.ShowCategoryLabels = value; };
		controller.OnChartHeightSlider += ( value ) => { EditedCluster.BarSetting.Height = value; };

		controller.OnAxisBreadthSlider += ( value ) => { EditedCluster.BarSetting.AxisSeperation.Breadth = value; };
		controller.OnAxisDepthSlider += ( value ) => { EditedCluster.BarSetting.AxisSeperation.Depth = value; };
		controller.OnBarBreadthSlider += ( value ) => { EditedCluster.BarSetting.BarSeperation.Breadth = value; };
		controller.OnBarDepthSlider += ( value ) => { EditedCluster.BarSetting.BarSeperation.Depth = value; };
		controller.OnGroupBreadthSlider += ( value ) => { EditedCluster.BarSetting.GroupSeperation.Breadth = value; };
		controller.OnGroupDepthSlider += ( value ) => { EditedCluster.BarSetting.GroupSeperation.Depth = value; };
		controller.OnBarSizeBreadthSlider += ( value ) => { EditedCluster.BarSetting.BarSize.Breadth = value; };
		controller.OnBarSizeDepthSlider += ( value ) => { EditedCluster.BarSetting.BarSize.Depth = value; };

		controller.OnStartAngleSlider += ( value ) => { EditedCluster.PieSetting.StartAngle = value; };
		controller.OnRadiusSlider += ( value ) => { EditedCluster.PieSetting.Radius = value; };
		controller.OnTorusRadiusSlider += ( value ) => { EditedCluster.PieSetting.TorusRadius = value; };
		controller.OnExtrusionSlider += ( value ) => { EditedCluster.PieSetting.Extrusion = value; };
		controller.OnOuterSlider += ( value ) => { EditedCluster.PieSetting.OuterDepth = value; };
		controller.OnInnerSlider += ( value )  => { EditedCluster.PieSetting.InnerDepth = value; };

		controller.OnLegendSettingDrop += ( value ) => { EditedCluster.Legend.Mode = (SettingsMode)Enum.Parse( typeof(SettingsMode) , value , true ); };
		controller.OnTitleField += ( value ) => { EditedCluster.Legend.Title = value; };
		controller.OnDateFormatField += ( value ) => { EditedCluster.Legend.DateFormat = value; };
		controller.OnShowLegendToggle += ( value ) => { EditedCluster.Legend.Show = value; };
		controller.OnLegendShowValueToggle += ( value ) => { EditedCluster.Legend.ShowValue = value; };
		controller.OnLegendShowPercentageToggle += ( value ) => { EditedCluster.Legend.ShowPercentage = value; };
		controller.OnFontDecreaseSlider += ( value ) => { EditedCluster.Legend.FontDecrease = value; };
		controller.OnLegendWorldPositionToggle += ( value ) => { EditedCluster.Legend.WorldPos = value; };
		controller.OnLegendLookCameraToggle += ( value ) => { EditedCluster.Legend.LookAtCamera = value; };
		// Unlike the other legend handlers, the scale is also applied to the live legend at once,
		// not only through the LateUpdate sync.
		controller.OnScaleSlider += ( value ) => {
			EditedCluster.Legend.Scale = value;
			BaseManager.ChartLegend.Scale( value );
		};
		controller.OnMainHorizontalSlider += ( value ) => { EditedCluster.Legend.MainHorizontalSpacing = value; };
		controller.OnHorizontalSlider += ( value ) => { EditedCluster.Legend.LegendHorizontalSpacing = value;};
		controller.OnVerticalSlider += ( value ) => { EditedCluster.Legend.LegendVerticalSpacing = value; };
		controller.OnScreenPositionChanged += ( value ) => { EditedCluster.Legend.ScreenPosition = value; };
		controller.OnOffsetPositionChanged += ( value ) => { EditedCluster.Legend.OffsetPosition = value; };

		controller.OnIveSettingDrop += ( value ) => { EditedCluster.IveLabel.Mode = (SettingsMode)Enum.Parse( typeof(SettingsMode) , value , true ); };
		controller.OnShowIveLabelsToggle += ( value ) => { EditedCluster.IveLabel.Show = value; };
		controller.OnIveShowValueToggle += ( value ) => { EditedCluster.IveLabel.AddValue = value; };
		controller.OnIveShowPercentageToggle += ( value ) => { EditedCluster.IveLabel.AddPercentage = value; };
		controller.OnIveShowDateToggle += ( value ) => { EditedCluster.IveLabel.AddDate = value; };
		controller.OnIveWrapLabelToggle += ( value ) => { EditedCluster.IveLabel.WrapLabel = value; };
		controller.OnIvePrefixField += ( value ) => { EditedCluster.IveLabel.Prefix = value; };
		controller.OnIveInterfixField += ( value ) => { EditedCluster.IveLabel.Interfix = value; };
		controller.OnIveSuffixField += ( value ) => { EditedCluster.IveLabel.Suffix = value; };
		controller.OnIveValueFormatField += ( value ) => { EditedCluster.IveLabel.ValueFormat = value; };
		controller.OnIveDateFormatField += ( value ) => { EditedCluster.IveLabel.DateFormat = value; };
		controller.OnIvePointSizeSlider += ( value ) => { EditedCluster.IveLabel.PointSize = value; };
		controller.OnIveLineThicknessSlider += (value) => { EditedCluster.IveLabel.LineThickness = value; };
		// ShowElement indices 0 to 2 hold the three point toggles and indices 3 and 4 hold the two
		// line toggles.
		controller.OnIvePoint1Toggle += ( value ) => { EditedCluster.IveLabel.ShowElement[0] = value; };
		controller.OnIvePoint2Toggle += ( value ) => { EditedCluster.IveLabel.ShowElement[1] = value; };
		controller.OnIvePoint3Toggle += ( value ) => { EditedCluster.IveLabel.ShowElement[2] = value; };
		controller.OnIveLine1Toggle += ( value ) => { EditedCluster.IveLabel.ShowElement[3] = value; };
		controller.OnIveLine2Toggle += ( value ) => { EditedCluster.IveLabel.ShowElement[4] = value; };

		controller.OnShowItemLabelsToggle += ( value ) => { EditedCluster.ItemLabel.Show = value; };
		controller.OnItemSettingDrop += ( value ) => { EditedCluster.ItemLabel.Mode = (SettingsMode)Enum.Parse( typeof(SettingsMode) , value , true ); };
		controller.OnItemAlignmentDrop += ( value ) => { EditedCluster.ItemLabel.Alignment = (ChartLabelAlignment)Enum.Parse( typeof(ChartLabelAlignment) , value , true ); };
		controller.OnItemSeparationSlider += ( value ) => { EditedCluster.ItemLabel.Seperation = value; };
		controller.OnItemBreadthSlider += ( value ) => { EditedCluster.ItemLabel.Breadth = value; };
		controller.OnItemDepthSlider += ( value ) => { EditedCluster.ItemLabel.Depth = value; };
		controller.OnItemPrefixField += ( value ) => { EditedCluster.ItemLabel.Prefix = value; };
		controller.OnItemSuffixField += ( value ) => { EditedCluster.ItemLabel.Suffix = value; };
		controller.OnItemFormatField += ( value ) => { EditedCluster.ItemLabel.Format = value; };

		// The date index and date field drive each other. SetValueWithoutNotify updates the other
		// widget without raising its change event, so the two handlers do not call each other in a
		// loop. Bar charts also rescale the vertical axis for the selected date.
		controller.OnDateIndexSlider += ( value ) => {
			BaseManager.SetDateIndex( value );
			controller.DateValueField.SetValueWithoutNotify( BaseManager.GetDate( value ) );
			if( EditedCluster.Type == DataSetType.Bar ) {
				BarManager.UpdateVerticalAxis( value );
			}
		};

		controller.OnDateValueField += (value) => {
			BaseManager.SetDate( value );
			// The manager resolves the typed date to an index; the slider shows that resolved
			// index and not the text as typed.
			controller.DateIndexSlider.SetValueWithoutNotify( BaseManager.CurrentDateIndex );
			if( EditedCluster.Type == DataSetType.Bar ) {
				BarManager.UpdateVerticalAxis( BaseManager.CurrentDateIndex );
			}
		};

		controller.OnDataColumnDrop += ( value ) => { SetCurrentCategory(); };
		controller.OnColumnAbscissaToggle += CategoryAbscissaChanged;
		controller.OnColumnShowToggle += CategoryShowChanged;
		controller.OnColumnOverallToggle += CategoryOverallChanged;

		// The operator is stored at once, but the data is reloaded only when the apply-filter
		// button is pressed.
		controller.OnFilterDrop += ( value ) => { CurrentReaderCategory.filterOperator = (FilterOperator)Enum.Parse( typeof(FilterOperator) , value , true ); };
		controller.OnApplyFilterBtn += () => {
			CurrentReaderCategory.filterValue = controller.GetFilter();
			// NeedReload compares edited categories with the original ones, so an unchanged filter
			// does not start a reload.
			if( NeedReload() ) {
				StartCoroutine(ReloadData( EditedCluster ));
			}
		};
		// These edits change CurrentReaderCategory directly. When it is a legend entry of
		// EditedCluster, the change shows in Changes() and is saved on apply.
		controller.OnCategoryDataPickerChanged += ( value ) => { CurrentReaderCategory.SetColor( value ); };
		controller.OnLegendField += ( value ) => { CurrentReaderCategory.Label = value; };

		controller.OnDefaultIveLabel += ResetToDefaultIveLabel;

		controller.OnApplyBtn += ApplyChanges;
		// The reset button either reloads the data or simply restores EditedCluster, depending on
		// NeedReload.
		controller.OnResetBtn += CheckIfNeedReload;
	}

	public override void Open() {
		// A result of -1 returns without a message here. A result of 0 means the cluster type is
		// not supported by this window.
		int clusterRes = SetCluster( false , true );
		if( clusterRes < 0 ) {
			return;
		}

		if( clusterRes == 0 ) {
			Engine.Message( "Operazioni applicabili solo a cluster di tipo Graph, Bar o Pie" );
			return;
		}

		UIManager.ShowAndInitializeWindow<ChartCategoriesController , Cluster>( EditedCluster , false );
	}

	/// <summary>
	/// Before closing, the chart is moved back to its last date (MaxDateIndex), so a date picked
	/// while editing does not stay on screen.
	/// </summary>
	public override void Close() {
		if( BarManager ) {
			BarManager.UpdateVerticalAxis( BarManager.MaxDateIndex );
		}
		if( BaseManager ) {
			BaseManager.SetDateIndex( BaseManager.MaxDateIndex );

		}
		base.Close();
	}

	/// <summary>
	/// Answer to the save prompt. WindowButton.Si applies the changes; any other button restores
	/// the chart from OriginalCluster.
	/// </summary>
	protected override void SaveChanges( WindowButton button, int a , string __) {
		if( button == WindowButton.Si ) {
			StartCoroutine( ApplyChangesCoroutine() );
		} else {
			if( PieManager ) {
				// Turned off so the pie manager stops taking updates from the editor; UpdateChart
				// turns it back on.
				PieManager.UpdateFromEditor = false;
			}

			// When the visible columns or filters differ, redrawing from settings is not enough.
			// The column copies are restored from OriginalColumns and the original cluster is
			// reloaded with readCSV set to true.
			if( NeedReload() ) {
				EditedColumns.Clear();
				foreach( CsvColumn column in OriginalColumns ) {
					EditedColumns.Add( column.DeepCopy() );
				}
				StartCoroutine( ReloadData( OriginalCluster , true ));
			} else {
				// Only settings differ, so the chart is redrawn from OriginalCluster without a
				// reload.
				switch( OriginalCluster.Type ) {
					case DataSetType.Graph:
						GraphManager.SetFromCluster( OriginalCluster , false );
						break;
					case DataSetType.Bar:
						BarManager.SetFromCluster( OriginalCluster , false );
						break;
					case DataSetType.Pie:
						PieManager.SetFromCluster( OriginalCluster , false );
						break;
				}
			}
		}

		// Runs for both answers, after the apply or revert has started.
		Engine.camera.enabled = true;
		if( wantsToQuit ) {
			StartCoroutine( QuitDelay() );
		}
	}

	/// <returns>-1 = error , 0 = not a proper cluster, 1 = ok</returns>
	public int SetCluster( bool checkForChanges, bool showMessage ) {
		// Pending edits on the previous cluster are offered for saving before both fields are
		// cleared.
		if( checkForChanges && Changes() ) {
			SaveQuestion( true );
		}
		// Both fields are cleared first, so an invalid selection leaves EditedCluster null.
		// Changes() and LateUpdate then treat that as nothing to edit.
		EditedCluster = OriginalCluster = null;
		(bool, ChartData) tuple = ValidateCluster( showMessage );
		bool valid = tuple.Item1;
		ChartData chartData = tuple.Item2;
		if( !valid ) {
			return -1;
		}

		OriginalCluster = chartData.GetCurrentCluster();
		// InfoStand clusters return 0 before the managers are fetched. BaseManager may then still
		// point at a previously edited chart.
		if( OriginalCluster.Type == DataSetType.InfoStand ) {
			return 0;
		}
		GetManagers();
		// Managers must be fetched before GetCSVColumns and controller.SetCategory, which read
		// BaseManager.
		BaseManager.ColumnColor(OriginalCluster);

		// A new Cluster is made here rather than reused, so EditedCluster is never the same object
		// as the ChartData cluster.
		EditedCluster = new Cluster();
		EditedCluster.CopyFrom( OriginalCluster );

		controller.DataColumnDrop.choices = GetCSVColumns();
		controller.DataColumnDrop.index = 0;
		controller.SetCategory( BaseManager);
		// Reset copies OriginalCluster into EditedCluster again and fills the widgets from it.
		Reset();
		return 1;
	}

	/// <summary>
	/// Builds the dropdown headers from the CSVReader found under the cluster's GameObject and
	/// stores two separate deep copies of every column. With no reader, both lists and the dropdown
	/// are left empty. The date slider range is set to 0..MaxDateIndex and both date widgets are
	/// filled without raising events.
	/// </summary>
	private List<string> GetCSVColumns() {
		EditedColumns = new List<CsvColumn>();
		OriginalColumns = new List<CsvColumn>();
		List<string> columns = new List<string>();
		CSVReader reader = EditedCluster.Go.GetComponentInChildren<CSVReader>();
		if( reader ) {
			foreach( CsvColumn column in reader.Current.Columns ) {
				EditedColumns.Add( column.DeepCopy() );
				OriginalColumns.Add( column.DeepCopy() );
				columns.Add( column.Header );
			}
		}

		controller.DataColumnDrop.choices = columns;
		controller.DataColumnDrop.index = 0;
		controller.DateIndexSlider.lowValue = 0;
		controller.DateIndexSlider.highValue = BaseManager.MaxDateIndex;
		controller.DateIndexSlider.SetValueWithoutNotify( BaseManager.CurrentDateIndex );
		controller.DateValueField.SetValueWithoutNotify( BaseManager.GetCurrentDate() );
		return columns;
	}

	/// <summary>
	/// Finds the chart manager component under the cluster's GameObject for the three supported
	/// types. For any other type no field is changed.
	/// </summary>
	private void GetManagers() {
		switch( OriginalCluster.Type ) {
			case DataSetType.Graph:
				GraphManager = OriginalCluster.Go.GetComponentInChildren<IVE_Graph_Manager>();
				BaseManager = GraphManager;
				break;
			case DataSetType.Bar:
				BarManager = OriginalCluster.Go.GetComponentInChildren<IVE_Bar_Manager>();
				BaseManager = BarManager;
				break;
			case DataSetType.Pie:
				PieManager = OriginalCluster.Go.GetComponentInChildren<IVE_Pie_Manager>();
				BaseManager = PieManager;
				break;
		}
	}

	/// <summary>
	/// The title gets the prefix "(*)" while Changes() reports unsaved edits; without a name it is
	/// just "Chart". saveMsg holds the text of the save prompt.
	/// </summary>
	private void SetTitle() {
		string s = EditedCluster.Name.Length > 0 ? "Chart " + EditedCluster.Name : "Chart";
		if( Changes() ) {
			s = "(*)" + s;
		}
		controller.WindowController.SetTitleWindow( s );
		saveMsg = "Vuoi salvare le modifiche del grafico " + EditedCluster.Name + "?";
	}

	/// <summary>
	/// Throws away unsaved edits by copying OriginalCluster back into EditedCluster. A destroyed or
	/// missing GameObject stops here, before any manager is used.
	/// </summary>
	protected override void Reset() {
		EditedCluster.CopyFrom( OriginalCluster );
		if( !EditedCluster.Go ) {
			return;
		}

		SetCurrentCategory();

		// With the window hidden, the chart is redrawn directly. Otherwise the widgets are filled
		// and LateUpdate pushes the values to the chart.
		if( controller.IsWindowHide ) {
			UpdateChart();
		} else {
			controller.Initialize( EditedCluster );
		}
	}

	/// <summary>
	/// Links the header picked in the dropdown to its column, its category and its label category.
	/// Each lookup matches by Header, and when a lookup finds nothing the later selections stay
	/// null.
	/// </summary>
	private void SetCurrentCategory() {
		this.CurrentReaderCategory = null;
		CurrentIveLabelCategory = null;
		CurrentReaderColumn = EditedColumns.Find( (x) => { return x.Header == controller.DataColumnDrop.value; } );
		if( CurrentReaderColumn == null ) {
			return;
		}

		// A column not yet in the legend falls back to its own Category, so its toggles and color
		// can still be edited before it is shown.
		this.CurrentReaderCategory = EditedCluster.LegendCategories.Find(x => x.Header == CurrentReaderColumn.Header);
		if( CurrentReaderCategory == null ) {
			this.CurrentReaderCategory = CurrentReaderColumn.Category;
		}

		controller.SetCategory( CurrentReaderCategory );

		CurrentIveLabelCategory = EditedCluster.IveLabelCategories.Find( (x) => { return x.Header == CurrentReaderColumn.Header; } );
		if( CurrentIveLabelCategory == null ) {
			return;
		}

		// The manager keeps its own label object for the category. Its line lengths are read into
		// the edited copy before the widgets are filled.
		BaseManager.CurrentIveLabelCategory = BaseManager.IveLabelCategories.Find( (x) => { return x.Header == CurrentIveLabelCategory.Header; } );
		if( BaseManager.CurrentIveLabelCategory != null ) {
			BaseManager.CurrentIveLabelCategory.GetOffsetLenght( out CurrentIveLabelCategory.LineLenght2 , out CurrentIveLabelCategory.LineLenght3 );
		}
		SetWidgetFromCurrentIveLabelCategory();
	}

	/// <summary>
	/// Passes the offsets and line lengths through Utils.Round with 3 and stores the results in the
	/// category before the widgets show it. The per-frame comparisons in
	/// SetCurrentIveLabelCategoryFromWidget then compare against these stored values.
	/// </summary>
	private void SetWidgetFromCurrentIveLabelCategory() {
		if( CurrentIveLabelCategory == null ) {
			return;
		}
		CurrentIveLabelCategory.Point1Offset = Utils.Round( CurrentIveLabelCategory.Point1Offset , 3 );
		CurrentIveLabelCategory.Point2Offset = Utils.Round( CurrentIveLabelCategory.Point2Offset , 3 );
		CurrentIveLabelCategory.Point3Offset = Utils.Round( CurrentIveLabelCategory.Point3Offset , 3 );
		CurrentIveLabelCategory.TextOffset = Utils.Round( CurrentIveLabelCategory.TextOffset , 3 );
		CurrentIveLabelCategory.LineLenght2 = Utils.Round( CurrentIveLabelCategory.LineLenght2 , 3 );
		CurrentIveLabelCategory.LineLenght3 = Utils.Round( CurrentIveLabelCategory.LineLenght3 , 3 );

		controller.SetCategory( CurrentIveLabelCategory );
	}

	/// <summary>
	/// Runs every frame from LateUpdate and copies widget edits into the selected label. The text
	/// offset is always copied. The other three checks act only on a difference, and each one reads
	/// the label back from the manager before the next check, so later checks compare against
	/// values that are already up to date.
	/// </summary>
	private void SetCurrentIveLabelCategoryFromWidget() {
		if( CurrentIveLabelCategory == null ) {
			return;
		}
		if( BaseManager.CurrentIveLabelCategory == null ) {
			return;
		}

		BaseManager.CurrentIveLabelCategory.TextOffset = CurrentIveLabelCategory.TextOffset = controller.categoryOffsetVectorController.GetValue();
		// A new first point moves the label origin. Bar charts pass 0 for both line lengths, Pie
		// charts pass the slider lengths, and Graph charts have no origin update here but still
		// read back from the manager.
		if( !Utils.Vector3Equals( CurrentIveLabelCategory.Point1Offset , controller.categoryP1OffsetVectorController.GetValue() ) ) {
			switch( EditedCluster.Type ) {
				case DataSetType.Bar:
					BarManager.UpdateIveLabelOrigin( BaseManager.CurrentIveLabelCategory , controller.categoryP1OffsetVectorController.GetValue() , 0 , 0 );
					break;
				case DataSetType.Pie:
					PieManager.UpdateIveLabelOrigin( BaseManager.CurrentIveLabelCategory , controller.categoryP1OffsetVectorController.GetValue() , controller.Line2Slider.value , controller.Line3Slider.value );
					break;
			}
			SetCurrentIveLabelCategoryFromBaseManager();
			SetWidgetFromCurrentIveLabelCategory();
			BaseManager.UpdateCurrentCluster( EditedCluster );
		}
		// A changed line length moves the label points through the manager for that chart type.
		// The results are read back, so the widgets show the lengths the manager actually used.
		if( CurrentIveLabelCategory.LineLenght2 != controller.Line2Slider.value || CurrentIveLabelCategory.LineLenght3 != controller.Line3Slider.value ) {
			switch( EditedCluster.Type ) {
				case DataSetType.Graph:
					BaseManager.UpdateIveLabelPoint( BaseManager.CurrentIveLabelCategory , controller.Line2Slider.value , controller.Line3Slider.value );
					break;
				case DataSetType.Bar:
					BarManager.UpdateIveLabelPoint( BaseManager.CurrentIveLabelCategory , controller.Line2Slider.value , controller.Line3Slider.value );
					break;
				case DataSetType.Pie:
					PieManager.UpdateIveLabelPoint( BaseManager.CurrentIveLabelCategory , controller.Line2Slider.value , controller.Line3Slider.value );
					break;
			}
			SetCurrentIveLabelCategoryFromBaseManager();
			SetWidgetFromCurrentIveLabelCategory();
			BaseManager.UpdateCurrentCluster( EditedCluster );
		}
		if( !Utils.Vector3Equals( CurrentIveLabelCategory.Point2Offset , controller.categoryP2OffsetVectorController.GetValue() ) || !Utils.Vector3Equals( CurrentIveLabelCategory.Point3Offset , controller.categoryP3OffsetVectorController.GetValue() ) ) {
			CurrentIveLabelCategory.Point2Offset = controller.categoryP2OffsetVectorController.GetValue();
			CurrentIveLabelCategory.Point3Offset = controller.categoryP3OffsetVectorController.GetValue();

			// Points 2 and 3 are set from the widgets while the manager's own first point is kept.
			// The line lengths that follow from them are then read back.
			BaseManager.CurrentIveLabelCategory.SetPointOffset( BaseManager.CurrentIveLabelCategory.Point1Offset , CurrentIveLabelCategory.Point2Offset , CurrentIveLabelCategory.Point3Offset );
			BaseManager.CurrentIveLabelCategory.GetOffsetLenght( out CurrentIveLabelCategory.LineLenght2 , out CurrentIveLabelCategory.LineLenght3 );

			SetWidgetFromCurrentIveLabelCategory();
			BaseManager.UpdateCurrentCluster( EditedCluster );
		}
	}

	/// <summary>
	/// Copies the manager's label into the edited label. The manager stores the first point as
	/// OriginOffset, which becomes Point1Offset here.
	/// </summary>
	private void SetCurrentIveLabelCategoryFromBaseManager() {
		if( CurrentIveLabelCategory == null || BaseManager.CurrentIveLabelCategory is null ) {
			return;
		}

		CurrentIveLabelCategory.TextOffset = BaseManager.CurrentIveLabelCategory.TextOffset;
		CurrentIveLabelCategory.Point1Offset = BaseManager.CurrentIveLabelCategory.OriginOffset;
		CurrentIveLabelCategory.Point2Offset = BaseManager.CurrentIveLabelCategory.Point2Offset;
		CurrentIveLabelCategory.Point3Offset = BaseManager.CurrentIveLabelCategory.Point3Offset;
		BaseManager.CurrentIveLabelCategory.GetOffsetLenght( out CurrentIveLabelCategory.LineLenght2 , out CurrentIveLabelCategory.LineLenght3 );
	}

	/// <summary>
	/// Asks the manager for that chart type to restore its default label. The cluster is updated
	/// before the defaults are read back into the edited category and the widgets.
	/// </summary>
	private void ResetToDefaultIveLabel() {
		if( BaseManager.CurrentIveLabelCategory is null ) {
			return;
		}

		switch( EditedCluster.Type ) {
			case DataSetType.Graph:
				GraphManager.SetDefaultIveLabel( GraphManager.CurrentIveLabelCategory );
				break;
			case DataSetType.Bar:
				BarManager.SetDefaultIveLabel( BarManager.CurrentIveLabelCategory );
				break;
			case DataSetType.Pie:
				PieManager.SetDefaultIveLabel( PieManager.CurrentIveLabelCategory );
				break;
		}
		BaseManager.UpdateCurrentCluster( EditedCluster );

		SetCurrentIveLabelCategoryFromBaseManager();
		SetWidgetFromCurrentIveLabelCategory();
	}

	/// <summary>
	/// Writes EditedCluster into the ChartData table at the current cluster index. A non-empty
	/// Utils.Error means the save failed: the message is shown and the edits are thrown away with
	/// Reset. Only after a successful save does OriginalCluster take the edited values, which
	/// clears Changes().
	/// </summary>
	private IEnumerator ApplyChangesCoroutine() {
		ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();

		Utils.SaveCluster( chartData.Option.DataTable , chartData.ClusterIndex , EditedCluster , false );
		if( Utils.Error.Length > 0 ) {
			Engine.Message( Utils.Error );
			Reset();
			yield break;
		}

		OriginalCluster.CopyFrom( EditedCluster );
		Engine.Message( "Modifiche Effettuate!" );
	}

	protected override void ApplyChanges() {
		StartCoroutine( ApplyChangesCoroutine() );
		
	}

	/// <summary>
	/// Handler for the reset button.
	/// </summary>
	private void CheckIfNeedReload() {
		if( NeedReload() ) {
			// Edits are thrown away before the reload, so the data is reloaded with the original
			// category settings.
			EditedCluster.CopyFrom( OriginalCluster );
			StartCoroutine( ReloadData( EditedCluster ) );
		} else {
			Reset();
		}
	}

	/// <summary>
	/// Showing a category adds it to the legend list and adds an empty label category with the same
	/// Header. Hiding removes both at one index, which relies on the two lists being in the same
	/// order; the adds here always append to both together.
	/// </summary>
	private void CategoryShowChanged( bool on ) {
		CurrentReaderCategory.show = CurrentReaderColumn.Category.show = on;
		int index = EditedCluster.LegendCategories.FindIndex( (x) => { return x.Header == CurrentReaderCategory.Header; } );
		if( CurrentReaderCategory.show && index < 0 ) {
			// A fully transparent black color (0,0,0,0) counts as unset, and a color from
			// Utils.GetColor() is assigned before the category is copied into the legend.
			if( CurrentReaderCategory.GetColor() == new UnityEngine.Color(0f,0f,0f,0f)) {
				CurrentReaderCategory.SetColor( Utils.GetColor() );
			}

			EditedCluster.LegendCategories.Add( CurrentReaderCategory.DeepCopy() );
			EditedCluster.IveLabelCategories.Add( new IveLabelCategory {
				Header = CurrentReaderCategory.Header
			} );
		} else if( !CurrentReaderCategory.show && index >= 0 ) {
			EditedCluster.LegendCategories.RemoveAt( index );
			EditedCluster.IveLabelCategories.RemoveAt( index );
		}

		StartCoroutine( ReloadData( EditedCluster ) );
	}

	/// <summary>
	/// Only one abscissa category is allowed. If another legend entry already has the flag, a
	/// message is shown and the selected category's flag is cleared again. A category is removed
	/// only when it is neither abscissa nor shown. For example, a shown column that loses its
	/// abscissa flag stays in the legend.
	/// </summary>
	private void CategoryAbscissaChanged( bool on ) {
		CurrentReaderColumn.Category.abscissa = CurrentReaderCategory.abscissa = on;
		int index = EditedCluster.LegendCategories.FindIndex( (x) => { return x.Header == CurrentReaderCategory.Header; } );
		if( CurrentReaderCategory.abscissa && index < 0 ) {
			Category abscissa = EditedCluster.LegendCategories.Find( (x) => { return x.abscissa; } );
			if( abscissa != null ) {
				Engine.Message( "Risulta gia' presente una categoria ascissa (" + abscissa.Header + ")" + Environment.NewLine + "Non e' possible aggiungerne un'altra." );
				CurrentReaderCategory.abscissa = false;
				return;
			}

			EditedCluster.LegendCategories.Add( CurrentReaderCategory.DeepCopy() );
			EditedCluster.IveLabelCategories.Add( new IveLabelCategory {
				Header = CurrentReaderCategory.Header
			} );
		} else if( !CurrentReaderCategory.abscissa && !CurrentReaderCategory.show && index >= 0 ) {
			EditedCluster.LegendCategories.RemoveAt( index );
			EditedCluster.IveLabelCategories.RemoveAt( index );
		}

		StartCoroutine( ReloadData( EditedCluster ) );
	}

	/// <summary>
	/// Only the flag is set; the reload handles the rest.
	/// </summary>
	private void CategoryOverallChanged( bool on ) {
		CurrentReaderCategory.overall = on;
		StartCoroutine( ReloadData( EditedCluster ) );
	}

	/// <summary>
	/// Reports true when an edited category is missing from the original and is shown or abscissa,
	/// or when a matching original differs in abscissa, show, filterOperator or filterValue.
	/// Besides reporting, it writes those four fields from each edited category into the matching
	/// original. A second call right after therefore returns false for categories that were already
	/// matched.
	/// </summary>
	private bool NeedReload() {
		bool reload = false;
		foreach( Category edited in EditedCluster.LegendCategories ) {
			Category category = OriginalCluster.LegendCategories.Find( (x) => { return x.Header == edited.Header; } );
			if( category == null ) {
				if( edited.abscissa || edited.show ) {
					reload = true;
				}
				continue;
			}

			if( edited.abscissa != category.abscissa || edited.show != category.show || edited.filterOperator != category.filterOperator || edited.filterValue != category.filterValue ) {
				category.abscissa = edited.abscissa;
				category.show = edited.show;
				category.filterOperator = edited.filterOperator;
				category.filterValue = edited.filterValue;
				reload = true;
			}
		}

		return reload;
	}

	/// <summary>
	/// Reloads chart data for the cluster's type. The data is taken from cluster, while the type,
	/// GameObject and abscissa check come from EditedCluster. readCSV is passed on to LoadData.
	/// </summary>
	private IEnumerator ReloadData( Cluster cluster , bool readCSV = false ) {
		reloadingData = true;
		// Without an abscissa category, every reader column loses its abscissa flag and the chart
		// is cleared before loading.
		if( EditedCluster.LegendCategories.Find( (x) => { return x.abscissa; } ) == null ) {
			foreach( CsvColumn column in BaseManager.Reader.Current.Columns ) {
				column.Category.abscissa = false;
			}

			switch( EditedCluster.Type ) {
				case DataSetType.Graph:
					GraphManager.Clear();
					break;
				case DataSetType.Bar:
					BarManager.Clear();
					break;
				case DataSetType.Pie:
					PieManager.Clear();
					break;
			}
		}
		UIManager.ShowAndInitializeWindow<MessageController , MessageController.Data>( new MessageController.Data { Text = "Operazione in corso ... Attendere prego!" , ShowCloseButton = false } , false );
		// Waits one frame so the modal message is drawn before the load starts.
		yield return null;
		switch( EditedCluster.Type ) {
			case DataSetType.Graph:
				yield return StartCoroutine( IVE_MainChart.ChartDataManager.LoadData<IVE_Graph>( cluster , EditedCluster.Go , readCSV ) );
				break;
			case DataSetType.Bar:
				yield return StartCoroutine( IVE_MainChart.ChartDataManager.LoadData<IVE_Bar>( cluster , EditedCluster.Go , readCSV ) );
				break;
			case DataSetType.Pie:
				yield return StartCoroutine( IVE_MainChart.ChartDataManager.LoadData<IVE_Pie>( cluster , EditedCluster.Go , readCSV ) );
				break;
		}
		controller.DateIndexSlider.SetValueWithoutNotify( BaseManager.CurrentDateIndex );
		controller.DateValueField.SetValueWithoutNotify( BaseManager.GetDate( BaseManager.CurrentDateIndex ) );
		// The reloaded cluster is stored in ChartData. SetCluster then rebuilds OriginalCluster,
		// EditedCluster, the column copies and the widgets from it.
		IVE_MainChart.ChartDataManager.GetChartData().GetCurrentCluster().CopyFrom( cluster );
		SetCluster( false , false );
		UIManager.HideWindow<MessageController>();
		reloadingData = false;
	}

	/// <summary>
	/// True when any edit is pending. Cluster.Equals is checked first, then each legend category by
	/// Header, and finally the counts. For example, if the original has 3 categories and the edited
	/// copy has 2 that both match, checkedCategory is 2, which is not 3, so the result is true.
	/// </summary>
	protected override bool Changes() {
		if( EditedCluster == null ) {
			return false;
		}
		if( !EditedCluster.Equals( OriginalCluster ) ) {
			return true;
		}

		int checkedCategory = 0;
		foreach( Category edited in EditedCluster.LegendCategories ) {
			Category original = OriginalCluster.LegendCategories.Find( (x) => { return x.Header == edited.Header; } );
			if( original == null ) {
				return true;
			}
			if( !edited.Equals( original ) ) {
				return true;
			}
			checkedCategory++;
		}
		if( checkedCategory != OriginalCluster.LegendCategories.Count ) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Runs once per frame after updates and is the only place settings edits reach the chart. It
	/// is skipped while a reload runs or when no cluster is loaded.
	/// </summary>
	private void LateUpdate() {
		if( !CanUpdate ) {
			return;
		}
		if( reloadingData || EditedCluster == null ) {
			return;
		}

		BaseManager.IveLabelUpdate( EditedCluster.IveLabel );
		SetCurrentIveLabelCategoryFromWidget();

		// When the settings differ, the chart is redrawn and the manager's CurrentCluster takes
		// the edited values. The next frame then finds them equal, so each change is pushed only
		// once.
		if( BaseManager.CurrentCluster.Equals( EditedCluster ) ) {
			SetTitle();
		} else {
			UpdateChart();
			BaseManager.CurrentCluster.CopyFrom( EditedCluster );
			SetTitle();
		}
	}

	/// <summary>
	/// Sets the visibility of legend, item labels and labels on the manager first, then applies
	/// EditedCluster with SetFromCluster and refreshes the color of the selected category.
	/// </summary>
	private void UpdateChart() {
		BaseManager.ShowLegend = EditedCluster.Legend.Show;
		BaseManager.ShowItemLabels = EditedCluster.ItemLabel.Show;
		BaseManager.IveLabel.Show = EditedCluster.IveLabel.Show;

		switch( EditedCluster.Type ) {
			case DataSetType.Graph:
				GraphManager.SetFromCluster( EditedCluster , true );
				GraphManager.UpdateColor( CurrentReaderCategory );
				break;
			case DataSetType.Bar:
				BarManager.SetFromCluster( EditedCluster , true );
				BarManager.UpdateColor( CurrentReaderCategory );
				break;
			case DataSetType.Pie:
				// Turned back on before the pie is redrawn from editor values; discarding in
				// SaveChanges turns it off.
				PieManager.UpdateFromEditor = true;
				PieManager.SetFromCluster( EditedCluster , true );
				PieManager.UpdateColor( CurrentReaderCategory );
				break;
		}
	}
	#endregion
}
