/*
 * Moves the GameObject from its place in the scene to a spot in front of the main camera, then
 * through a list of step offsets. OnForeground measures the object's collider bounds against the
 * camera's field of view to find a viewing distance. It also stores the background transform and
 * the first step target, and Play then runs the steps as coroutine segments. Set draws each
 * segment by interpolating from the previous* fields to the target* fields along an arc.
 * OnBackground points the target back at the stored background transform and plays one segment.
 * The previous*, target*, arc and journeyTime fields are shared state read by Play and Set, so
 * they must describe a segment before it starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IVE_Animation : MonoBehaviour
{
    // MUST BE PUBLIC
    public enum ForeSizeMode {Overall, Width, Height}
    /// <summary>
    /// Picks which collider dimension OnForeground fits to the view: Overall uses the largest of x,
    /// y and z, Width uses x, Height uses y.
    /// </summary>
    public ForeSizeMode foreSizeMod = ForeSizeMode.Overall;
    public enum ForeBack { Foreground, Background }
    /// <summary>
    /// True while a Play loop is running; Stop or the end of the last step clears it.
    /// </summary>
    public bool playing { get; protected set; } = false;
    /// <summary>
    /// End transform of the current segment; Set moves toward it from the previous* fields.
    /// </summary>
    public Vector3 targetPos = Vector3.zero;
    public Quaternion targetRot = Quaternion.identity;
    public Vector3 targetScale = Vector3.one;
    private Vector3 previousPos = Vector3.zero;
    private Quaternion previousRot = Quaternion.identity;
    private Vector3 previousScale = Vector3.one;
    /// <summary>
    /// Curve offset of the segment being played, taken from the current step; see Set.
    /// </summary>
    private Vector3 arc = Vector3.zero;

    /// <summary>
    /// Transform the object had when OnForeground was called; OnBackground returns to it, and
    /// RotationAt and ScaleAt build on it.
    /// </summary>
    private Vector3 backgroundPos = Vector3.zero;
    private Quaternion backgroundRot = Quaternion.identity;
    private Vector3 backgroundScale = Vector3.one;
    /// <summary>
    /// Target of the first foreground segment: the camera spot plus step 0's position offset, with
    /// rotation and scale applied to the transform at call time.
    /// </summary>
    private Vector3 firstStepPos = Vector3.zero;
    private Quaternion firstStepRot = Quaternion.identity;
    private Vector3 firstStepScale = Vector3.one;

    /// <summary>
    /// Spot in front of the camera found by OnForeground; PositionAt and Position build on it.
    /// </summary>
    private Vector3 foregroundPos = Vector3.zero;
    private List<IVE_Settings.Foreground> step = new List<IVE_Settings.Foreground>();
    public ForeBack fbStatus = ForeBack.Background;

    /// <summary>
    /// Length in seconds of the segment being played; Play replaces it with each step's
    /// animationTime as it advances.
    /// </summary>
    public float journeyTime = 1f;

    public void OnForeground(IVE_Interaction fi)
    {
        // Computes the distance and targets with step 0's duration, then sets the zoom's far limit
        // to twice that distance.
        var dist = OnForeground(fi.selectedItem.Item, fi.selectedItem.Item.step[0].animationTime);
        fi.selectedItem.zoom.Far = dist * 2;

        // Step 0 runs from the background to the first target, and each later step runs as an
        // offset from where the one before it ended.
        StartCoroutine(Play(step, 0, step.Count - 1));
    }
    
    /// <summary>
    /// Returns the camera-to-first-step distance; Item.step must hold at least one entry because
    /// step[0] is read.
    /// </summary>
    public float OnForeground(IVE_Settings.Item Item, float journeyDuration)
    {
        // Stops any running segment so the transform read below is not moving.
        this.Stop();
        
        fbStatus = ForeBack.Foreground;
        var collider = transform.GetComponent<Collider>();
        var size = collider.bounds.size;

        switch (Item.type)
        {
            case IVE_Settings.ItemType.DATABASE: 
            case IVE_Settings.ItemType.MOVIE:
                size *= 1.1f; // easy way to make some margins
                break;
            default:
                break;
        }

        var largestSize = 0f;
        switch (this.foreSizeMod)
        {
            case ForeSizeMode.Overall:
                largestSize = Mathf.Max(size.x, size.y, size.z);
                break;
            case ForeSizeMode.Width:
                largestSize = size.x;
                break;
            case ForeSizeMode.Height:
                largestSize = size.y;
                break;
            default:
                break;
        }
        
        // 2·tan(fov/2), with the field of view converted from degrees to radians, is the visible
        // height per unit of distance; fov 60 gives about 1.155.
        var convFactor = 2 * Mathf.Tan(0.0174532925f * 0.5f * Camera.main.fieldOfView);
        // Distance at which largestSize fills the view height: a size of 2 with fov 60 gives about
        // 1.73.
        var z = largestSize / convFactor;

        // Fits the width to the view width (view height times the camera aspect); in Overall mode
        // the height must fit as well.
        if (this.foreSizeMod == ForeSizeMode.Width ||
            (this.foreSizeMod == ForeSizeMode.Overall && size.x > size.y))
            z = Mathf.Max(size.x / (convFactor * Camera.main.aspect),
                this.foreSizeMod == ForeSizeMode.Width ? 0f : size.y / convFactor);

        // With Width mode, size.x 2, fov 60 and aspect 16:9, z becomes 2/(1.155·1.778) ≈ 0.97
        // before the object is placed that far along the camera's forward axis.
        var position = Camera.main.transform.position + z * Camera.main.transform.forward;
        // BOOK items sit half a unit toward the camera's right.
        if (Item.type == IVE_Settings.ItemType.BOOK)
            position += Camera.main.transform.right * 0.5f;

        // store position and transform of gameObject
        journeyTime = journeyDuration;
        // Saved before anything moves so OnBackground can return here.
        backgroundPos = transform.position;
        backgroundRot = transform.rotation;
        backgroundScale = transform.localScale;
        foregroundPos = position;
        // Keeps the item's step list for Play, PositionAt, RotationAt and ScaleAt.
        step = Item.step;
        arc = step[0].arc;

        firstStepPos = foregroundPos + step[0].offsetPos;
        // Rotation and scale are relative to the current transform, while the position is relative
        // to the camera spot.
        firstStepRot = Quaternion.Euler(transform.eulerAngles + step[0].offsetRot);
        firstStepScale = Vector3.Scale(transform.localScale, step[0].offsetScale);
        
        // Makes the first segment run from the background transform to the first step.
        SetTargetPoint();
        // Measured to the first step position, which is step 0's offset away from the camera spot.
        z = Vector3.Distance(firstStepPos, Camera.main.transform.position);
        return z;
    }
    
    /// <summary>
    /// Returns to the stored background transform using step 0's arc and the journeyTime left from
    /// the last segment played.
    /// </summary>
    public void OnBackground(IVE_Settings.Item Item)
    {
        fbStatus = ForeBack.Background;

        arc = Item.step[0].arc;

        // Stop must come before the new target because it overwrites targetPos and targetRot with
        // the current transform.
        this.Stop();
        SetTargetPoint(backgroundPos, backgroundRot, backgroundScale);
        StartCoroutine(Background(Item));
    }

    IEnumerator Background(IVE_Settings.Item Item)
    {
        // Start and end of 0 make Play run only the segment already targeted, then snap to it.
        yield return StartCoroutine(Play(Item.step, 0, 0));

        // force attach on carousel
        if (IVE_Gesture.carousel)
        {
            // Runs only after the return segment finishes; a Stop during the segment cancels this
            // coroutine as well, so Attach is skipped.
            IVE_Gesture.carousel.Attach();
        }
    }

    /// <summary>
    /// Camera spot plus the offsetPos of steps 0 through the clamped index; offsets (0,0,1) and
    /// (1,0,0) at index 1 give foregroundPos + (1,0,1).
    /// </summary>
    public Vector3 PositionAt(int index)
    {
        var pos = foregroundPos;

        index = Mathf.Clamp(index, 0, step.Count - 1);
        for (var i = 0; i <= index; i++)
            pos += step[i].offsetPos;
        return pos;
    }
    
    /// <summary>
    /// Adds Euler offsets to the background rotation, so the result is in degrees and is not
    /// wrapped.
    /// </summary>
    public Vector3 RotationAt(int index)
    {
        var rot = backgroundRot.eulerAngles;

        index = Mathf.Clamp(index, 0, step.Count - 1);
        for (var i = 0; i <= index; i++)
            rot += step[i].offsetRot;
        return rot;
    }

    /// <summary>
    /// Multiplies the background scale component-wise by each step's offsetScale in turn.
    /// </summary>
    public Vector3 ScaleAt(int index)
    {
        var scale = backgroundScale;

        index = Mathf.Clamp(index, 0, step.Count - 1);
        for (var i = 0; i <= index; i++)
            scale = Vector3.Scale(scale, step[i].offsetScale);
        return scale;
    }

    /// <summary>
    /// These apply a single step's offset to the same bases without adding earlier steps.
    /// </summary>
    public Vector3 Position(IVE_Settings.Foreground offset)
    {
        return foregroundPos + offset.offsetPos;
    }
    public Vector3 Rotation(IVE_Settings.Foreground offset)
    {
        return backgroundRot.eulerAngles + offset.offsetRot;
    }
    public Vector3 Scale(IVE_Settings.Foreground offset)
    {
        return Vector3.Scale(backgroundScale, offset.offsetScale);
    }
    /// <summary>
    /// Starts a segment from wherever the object is now.
    /// </summary>
    void SetTargetPoint(Vector3 pos, Quaternion rot, Vector3 scale)
    {
        // store actual gameObject transform
        previousPos = transform.position;
        previousRot = transform.rotation;
        previousScale = transform.localScale;

        // store target transform
        targetPos = pos;
        targetRot = rot;
        targetScale = scale;
    }

    /// <summary>
    /// Uses the stored background transform as the start even if the object has moved, so it needs
    /// the fields OnForeground sets.
    /// </summary>
    public void SetTargetPoint()
    {
        // store actual gameObject transform
        previousPos = backgroundPos;
        previousRot = backgroundRot;
        previousScale = backgroundScale;

        // store target transform
        targetPos = firstStepPos;
        targetRot = firstStepRot;
        targetScale = firstStepScale;
    }

    /// <summary>
    /// Jumps straight to the target without interpolation.
    /// </summary>
    public void SetToTarget()
    {
        transform.position = targetPos;
        transform.rotation = targetRot;
        transform.localScale = targetScale;
    }
    
    /// <summary>
    /// Ends every coroutine on this component, Background included, and pins the target position
    /// and rotation to the current transform.
    /// </summary>
    public void Stop()
    {
        playing = false;
        StopAllCoroutines();

        targetPos = transform.position;
        targetRot = transform.rotation;
    }

    /// <summary>
    /// Each frame calls Set with the elapsed fraction of journeyTime; previous*, target*, arc and
    /// journeyTime must already describe the first segment.
    /// </summary>
    public IEnumerator Play(List<IVE_Settings.Foreground> step, int start, int end)
    {
        // A start past the list exits at once without setting playing.
        if (start >= step.Count)
            yield break;
        end = Mathf.Clamp(end, 0, step.Count - 1);

        var stepIndex = start;
        var startTime = Time.time;

        playing = true;
        while (playing)
        {
            // A zero or negative duration reaches the end in one frame.
            float fracTime = journeyTime <= 0 ? 1 : (Time.time - startTime) / journeyTime;

            Set(fracTime);

            yield return null;

            // end of step
            if ((Time.time - startTime) >= journeyTime)
            {
                // After the last step, Set(1) lands exactly on the target, because the fraction
                // from the last frame may still be below 1.
                if (++stepIndex > end)
                {
                    Set(1);
                    playing = false;
                    yield break;
                }
                arc = step[stepIndex].arc;
                
                journeyTime = step[stepIndex].animationTime;
                startTime = Time.time;

                // store actual gameObject transform
                previousPos = transform.position;
                previousRot = transform.rotation;
                previousScale = transform.localScale;

                // compute offset from the actual position
                targetPos = transform.position + step[stepIndex].offsetPos;
                // Later steps are relative to where the object stands when the step begins, unlike
                // the first segment.
                targetRot = Quaternion.Euler(transform.eulerAngles + step[stepIndex].offsetRot);
                targetScale = Vector3.Scale(transform.localScale, step[stepIndex].offsetScale);
            }
        }
        playing = false;
    }

    /// <summary>
    /// Moves around a center shifted by -arc from the midpoint; from (0,0,0) to (2,0,0) with arc
    /// (0,1,0), the center is (1,-1,0) and time 0.5 gives about (1,0.41,0).
    /// </summary>
    public void Set(float normalizedTime)
    {
        var center = (previousPos + targetPos) * 0.5f;
        center -= arc;
        var riCenter = previousPos - center;
        var rfCenter = targetPos - center;

        transform.position = Vector3.Slerp(riCenter, rfCenter, normalizedTime);
        transform.position += center;
        // Unity's Slerp clamps the time to 0..1, so fractions past 1 land on the target.
        transform.rotation = Quaternion.Slerp(previousRot, targetRot, normalizedTime);
        // Scale also uses Vector3.Slerp, so it follows angle-and-length interpolation, not a
        // straight line.
        transform.localScale = Vector3.Slerp(previousScale, targetScale, normalizedTime);
    }
}
