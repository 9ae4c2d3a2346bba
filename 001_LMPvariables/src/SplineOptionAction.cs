using BezierSolution;
using UnityEngine;


public class SplineOptionAction : MonoBehaviour
{
    public enum Operation
    {
        NEW, EDIT
    }
    
    private SplineController splineController;
    private IveSelectionWindowController selectionController;
    public Operation currentOperation = Operation.NEW;

    private ObjectSelection objectSelection;
    public enum ObjectSelection
    {
        SplineType, LookAtMode
    }

    public SplineOptionController Controller { get; protected set; }
    private Vector3 FixedPointCoordinateStartPos;
    private Vector3 CircleCenterCoordinateStartPos;

    /// <summary>
    /// True if either the circle-center or the look-at fixed-point controller uses global
    /// coordinates; reading it before Start assigns Controller dereferences null.
    /// </summary>
    public bool GlobalCoordinate => Controller.CircleCenterController.GlobalCoordinate || Controller.LookAtFixedPointController.GlobalCoordinate;
    private IVE_Settings.Spline Edited => ActionManager.Instance.SplineAction.edited;

    private static SplineOptionAction _instance;
    public static SplineOptionAction Instance => _instance;
    private void Awake()
    {
        // Keeps one instance: a later duplicate destroys its whole GameObject, not just this
        // component, and returns before overwriting _instance.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
    }

    private void Start()
    {
        // Lookups run in Start, after every Awake, so window controllers registered during Awake
        // can be found.
        Controller = UIManager.GetWindowController<SplineOptionController>();
        selectionController = UIManager.GetWindowController<IveSelectionWindowController>();
    }
}
