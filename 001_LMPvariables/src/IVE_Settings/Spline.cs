/*
 * Describes one animated path for a camera or scene object. The path is kept as editable Place
 * points and mirrored into a BezierSpline component built under a parent transform. Editing
 * methods change Points and then call Update, which rebuilds the Bezier points and recomputes
 * NormalizedTime, the per-point fraction of the path that PointTime scales by the duration. Init
 * resolves the moving object and the look-at target from a Scene; after that, Position moves the
 * object along the curve and LookAt turns it according to the chosen mode. SetElement writes the
 * configuration and points to XML, and Destroy removes the Unity objects this instance created.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using BezierSolution;
using UnityEngine;
using static IVE_Main;

namespace IVE_Settings {
    /// <summary>
    /// Public value fields are the saved settings; the Transform and BezierSpline fields are scene
    /// references rebuilt by Init or CreateAndUpdate.
    /// </summary>
    [System.Serializable]
    public class Spline : ITimelineType {

        #region Variables
        // configurations
        public string id = "";
        public string item = "";
        public float time;

        /// <summary>
        /// Holds the id of another Spline in Spline mode, or the value of GetVirtual in FixedPoint
        /// mode; SetLookAtType clears it before each change.
        /// </summary>
        public string lookAtSpline = "";
        public string lookAtObject = "";
        /// <summary>
        /// Target for FixedPoint mode and the fallback in Object mode when LookAtObject is missing;
        /// in Object mode SetElement saves it as an offset.
        /// </summary>
        public Vector3 lookAtPoint = Vector3.zero;
        public SplineLookAtMode lookAtMode;
        
        public SplineMode splineMode = SplineMode.ONCE;
        public SplineSpeed speed;
        public bool closed;
        public int laps = 1;
        
        // spline
        public List<Place> Points = new List<Place>();
        /// <summary>
        /// One fraction per Bezier point from 0 to 1, plus a closing entry when the spline loops;
        /// rebuilt by Update only while IsValid holds.
        /// </summary>
        public List<float> NormalizedTime = new List<float>();
        
        // local spline
        public Transform Obj;
        /// <summary>
        /// In Spline mode this is the Sphere found in SplineObjects, which LookAt moves on each
        /// call; in Object mode it is the target's transform.
        /// </summary>
        public Transform LookAtObject;
        public BezierSpline spline;
        public BezierSpline LookAtSpline;
        /// <summary>
        /// Parent for the GameObject that Create builds; set by the constructors that take a parent
        /// and by Init.
        /// </summary>
        private Transform SplineParent;
        public bool playing;
        public float currentTime;
        /// <summary>
        /// Set during Init so that look-at splines pointing back at this one, directly or through a
        /// cycle, do not call Init on it again.
        /// </summary>
        private bool initializing;
        /// <summary>
        /// True only for a look-at spline that CopyFrom built for this instance; Destroy deletes
        /// the look-at GameObject only then, because otherwise it belongs to another Spline.
        /// </summary>
        private bool ownsLookAtSpline;

        // path type
        public SplinePath pathType;
        public Vector3 pathCenter = Vector3.zero;
        public float pathRadius = 2f;
        #endregion
        #region Constructors

        public Spline() {
        }

        /// <summary>
        /// Follows the main camera but adds no points, so no BezierSpline is built until at least
        /// two points are added.
        /// </summary>
        public Spline(string id) {
            this.id = id;
            // if a spline id is provided, create a new spline with the camera
            Obj = UnityEngine.Camera.main.transform;
            item = "Camera";
        }

        public Spline(string id, string item, Transform splineObj, Transform parent) {
            this.id = id;
            this.item = item;
            Obj = splineObj;
            // create a new spline from the object
            Place[] pl = new Place[2] {
                new Place(),
                new Place()
            };
            pl[0].SetFrom(Obj);
            pl[1].SetFrom(Obj);
            // For the camera, both points sit 4 units ahead, one 2 to the left and one 2 to the
            // right, so the path crosses the view; any other object gets its current pose and a
            // point 4 units along its forward axis.
            if (Obj == UnityEngine.Camera.main.transform) {
                pl[0].pos += Obj.forward * 4 - Obj.right * 2;
                pl[1].pos += Obj.forward * 4 + Obj.right * 2;
            }
            else pl[1].pos += Obj.forward * 4;

            Points.Add(pl[0]);
            Points.Add(pl[1]);
            SplineParent = parent;
            
            CreateAndUpdate();
        }

        /// <summary>
        /// Always drives the main camera, whatever item says, starting from its current pose with a
        /// second point 2 units ahead.
        /// </summary>
        public Spline(string id, string item, Transform parent) {
            this.id = id;
            this.item = item;
            Obj = UnityEngine.Camera.main.transform;
            // create a new spline with 2 points
            Place p0 = new Place();
            p0.SetFrom(Obj);
            Points.Add(p0);

            Place p1 = new Place();
            p1.SetFrom(Obj);
            p1.pos += Obj.forward * 2;
            Points.Add(p1);
            
            SplineParent = parent;
            
            CreateAndUpdate();
        }
        #endregion
        #region Editor

        /// <summary>
        /// Must run after loading and before Position or LookAt. It resolves Obj from item (the
        /// main camera, the Sphere for the virtual marker, or a named scene object), reconnects the
        /// look-at target, and then builds the curve. If the named object or look-at target is not
        /// found, Obj or the stored look-at name keeps its previous value.
        /// </summary>
        public void Init(Scene parentScene) {
            initializing = true;
            // try to find the object
            GameObject go;
            if (IsCamera()) Obj = UnityEngine.Camera.main.transform;
            else if (IsVirtual()) Obj = SplineObjects.Find("Sphere");
            else {
                go = parentScene.Find(item, out _);
                if (go != null) Obj = go.transform;
            }
            
            // look at stuff
            switch (lookAtMode) {
                case SplineLookAtMode.FixedPoint:
                case SplineLookAtMode.None:
                    SetLookAtType(lookAtMode);
                    break;
                
                case SplineLookAtMode.Spline:
                    Spline ls = parentScene.Splines.Find(x => x.id == lookAtSpline);
                    if (ls != null) {
                        // The initializing flag stops recursion when splines look at each other; a
                        // target already inside Init is linked as it stands.
                        if (!ls.initializing) ls.Init(parentScene);
                        SetLookAtType(lookAtMode, ls);
                    }
                    break;
                
                case SplineLookAtMode.Object:
                    GameObject lookAtTemp = parentScene.Find(lookAtObject, out _);
                    if (lookAtTemp != null) {
                        SetLookAtType(lookAtMode, lookAtTemp, lookAtObject);
                    }
                    break;
            }

            // Set before CreateAndUpdate so that a newly built spline is parented under the
            // scene's Spline object.
            SplineParent = parentScene.Spline.transform;
            CreateAndUpdate();
            initializing = false;
        }

        /// <summary>
        /// Replaces Points with a circle of pathRadius around pathCenter in the XZ plane. The angle
        /// a, in radians, feeds Sin for X and Cos for Z and grows by a quarter turn each step until
        /// it reaches one turn beyond its start, while each point's yaw grows by 90 degrees,
        /// wrapped at 360. It does not rebuild the BezierSpline, so Update or CreateAndUpdate must
        /// follow.
        /// </summary>
        public void CreateCircle(bool setProperties) {
            Points.Clear();
            float r = 180, a = 180, step = 0.5f * Mathf.PI, yawCam = 0, yawStep = 90;
            
            while (a < 2f * Mathf.PI + r) {
                Place p = new Place() {
                    pos = pathCenter + new Vector3(
                                    Mathf.Sin(a), 
                                    0f, 
                                    Mathf.Cos(a)
                                ) * pathRadius
                };
                p.rot.y = yawCam;
                
                Points.Add(p);
                a += step;
                yawCam += yawStep;
                yawCam %= 360;
            }

            // set spline mode
            if (setProperties) {
                pathType = SplinePath.Circle;
                splineMode = SplineMode.LOOP;
                lookAtMode = SplineLookAtMode.FixedPoint;
                lookAtPoint = pathCenter;
                SetLookAtType(lookAtMode);
            }
        }

        /// <summary>
        /// Each step returns early when its prerequisites are missing: Create needs a valid object
        /// with two points, SetLoop needs the spline, and Update needs IsValid. Calling it again
        /// reuses the existing spline.
        /// </summary>
        public void CreateAndUpdate() {
            // create spline objects
            Create(ref spline, id);
            
            // config loop
            SetLoop();
            
            // update spline
            Update();
        }
        
        /// <summary>
        /// Builds a GameObject with a smoothly auto-constructed BezierSpline only when s is null or
        /// destroyed, since Unity objects test false once destroyed. Validity and the parent come
        /// from this instance even when s belongs to another Spline.
        /// </summary>
        private void Create(ref BezierSpline s, string name) {
            // check if object already exists
            if (s) return;
            
            if (!(IsValid())) {
                return;
            }
            
            GameObject tempTransform = new GameObject(name);
            tempTransform.transform.SetParent(SplineParent);
            s = tempTransform.AddComponent<BezierSpline>();
            s.autoConstructMode = SplineAutoConstructMode.Smooth;
            s.autoCalculateNormals = true;
        }

        /// <summary>
        /// A Circle path or LOOP mode forces a closed curve and ONCE forces an open one; any other
        /// mode keeps the closed flag. closed is then written back so the saved data matches the
        /// curve.
        /// </summary>
        public void SetLoop() {
            if (spline == null) return;

            // if it is a circular spline, it is a loop
            if (pathType == SplinePath.Circle || splineMode == SplineMode.LOOP) {
                spline.loop = true;
            }
            else if (splineMode == SplineMode.ONCE) {
                spline.loop = false;
            }
            else {
                spline.loop = closed;
            }
            closed = spline.loop;
        }
        #endregion

        #region Computed Variables

        /// <summary>
        /// Item comparisons ignore case, so "Camera" and "CAMERA" both select the main camera.
        /// </summary>
        public bool IsCamera() => item.ToLower() == "camera";
        public bool IsVirtual() => item.ToLower() == GetVirtual();
        public static string GetVirtual() => "_virtual_";
        public string LookAtSplineName() => id + "LookAt";

        /// <summary>
        /// True when the look-at target is driven by code rather than by a scene object: either a
        /// fixed point or a linked look-at spline.
        /// </summary>
        public bool HasVirtualLookAt() {
            return lookAtMode == SplineLookAtMode.FixedPoint ||
                   (lookAtMode == SplineLookAtMode.Spline && LookAtSpline != null);
        }

        /// <summary>
        /// Clears every look-at name and reference first, so a failed match leaves the mode set
        /// with no target. Spline mode needs lookAt to be a Spline and Object mode needs a
        /// GameObject; name overrides the stored object name, which otherwise defaults to the
        /// GameObject's name.
        /// </summary>
        public void SetLookAtType(SplineLookAtMode stt, object lookAt = null, string name = null) {
            lookAtSpline = lookAtObject = "";
            LookAtObject = null;
            LookAtSpline = null;
            ownsLookAtSpline = false;

            lookAtMode = stt;
            switch (lookAtMode) {
                case SplineLookAtMode.FixedPoint:
                    lookAtSpline = GetVirtual();
                    LookAtObject = SplineObjects.Find("Sphere");
                    break;
                
                case SplineLookAtMode.Spline:
                    if (lookAt is Spline targetSpline) {
                        LookAtObject = SplineObjects.Find("Sphere");
                        // create the spline if it doesn't exist
                        if (!targetSpline.spline) {
                            Create(ref targetSpline.spline, targetSpline.id);
                            targetSpline.SetLoop();
                            targetSpline.Update();
                        }
                        LookAtSpline = targetSpline.spline;
                        this.lookAtSpline = targetSpline.id;
                    }
                    break;
                
                case SplineLookAtMode.Object:
                    if (lookAt is GameObject targetObject && targetObject != null) {
                        LookAtObject = targetObject.transform;
                        this.lookAtObject = name == null? targetObject.name: name;
                    }
                    break;
            }
        }
        #endregion
        #region Points Manipulation

        /// <summary>
        /// The index is clamped to 0..Count, so the default appends and a negative index inserts at
        /// the start. Reaching exactly two points is when the object first becomes valid, so the
        /// BezierSpline is created then.
        /// </summary>
        public void AddPoint(Place point, int index=int.MaxValue) {
            index = Mathf.Clamp(index, 0, Points.Count);
            if (index < Points.Count) Points.Insert(index, point);
            else Points.Add(point);
            
            if (Points.Count == 2) {
                Create(ref spline, id);
            }
            
            Update();
        }

        /// <summary>
        /// Adds a point after index, clamped to the last point. After the last point it repeats the
        /// last step: with points at x=0 and x=2 the new one goes to x=4, and with a single point
        /// it copies that point. Between two points it takes the midpoint of position and Euler
        /// rotation, so x=0 and x=2 give x=1.
        /// </summary>
        public void InsertPointAfter(int index) {
            index = Mathf.Clamp(index, 0, Points.Count-1);
            
            // add in place
            Place insert = new Place();
            
            // insert at end
            if (index == Points.Count-1) {
                insert.CopyFrom(Points[Points.Count-1]);
                
                if (Points.Count > 1) {
                    insert.pos -= (Points[Points.Count-2].pos - Points[Points.Count-1].pos);
                    insert.rot -= (Points[Points.Count-2].rot - Points[Points.Count-1].rot);
                }
            }
            // insert between points
            else {
                insert.CopyFrom(Points[index]);
                insert.pos -= .5f * (Points[index].pos - Points[index+1].pos);
                insert.rot -= .5f * (Points[index].rot - Points[index+1].rot);
            }

            AddPoint(insert, index + 1);
        }
        
        /// <summary>
        /// The index is clamped to the existing points. Once fewer than two points remain, Update
        /// returns early, so the BezierSpline and NormalizedTime keep their previous state.
        /// </summary>
        public void RemovePointAt(int index) {
            index = Mathf.Clamp(index, 0, Points.Count-1);
            
            Points.RemoveAt(index);
            
            Update();
        }

        /// <summary>
        /// Sets the fixed target to the average of all point positions; points at (0,0,0) and
        /// (4,0,2) give (2,0,1). With no points it uses a spot 4 units in front of the main camera.
        /// </summary>
        public void InitLookAtPoint() {
            if (Points.Count == 0) {
                lookAtPoint = UnityEngine.Camera.main.transform.position + UnityEngine.Camera.main.transform.forward * 4;
                return;
            }
            
            lookAtPoint = Vector3.zero;
            foreach (Place point in Points) {
                lookAtPoint += point.pos;
            }

            lookAtPoint /= Points.Count;
        }
        #endregion
        #region Lookat

        /// <summary>
        /// Copies every Place into the BezierSpline, resizing it to the point count and converting
        /// Euler angles to quaternions, then recomputes NormalizedTime as evenly spaced fractions.
        /// Three points give 0, 0.5, 1 when open and 0, 1/3, 2/3, 1 when looped.
        /// </summary>
        public void Update() {
            if (!IsValid()) {
                return;
            }
            
            // update Spline points
            spline.Initialize(Points.Count);
            for (int i = 0; i < Points.Count; i++) {
                spline[i].position = Points[i].pos;
                spline[i].rotation = Quaternion.Euler(Points[i].rot);
                spline[i].Refresh();
            }
            int pointsAdjusted = Points.Count;
            // The extra closing entry depends on spline.loop, so SetLoop must already have run.
            if (spline.loop) {
                pointsAdjusted += 1;
            }

            // calculate normalized time
            NormalizedTime = new List<float>();
            for (int i = 0; i < pointsAdjusted; i++) {
                NormalizedTime.Add((float)i / (pointsAdjusted-1));
            }
        }
        
        public bool IsValid() {
            if (Obj == null || Points.Count < 2) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// t is the same curve parameter used for the position. Spline mode moves the look-at
        /// object to the matching point on the look-at spline and faces it. Object mode falls back
        /// to lookAtPoint when its target is missing. Any other mode takes the path's own rotation
        /// at t.
        /// </summary>
        public void LookAt(float t) {
            // look at spline
            if (lookAtMode == SplineLookAtMode.Spline) {
                if (LookAtSpline == null || LookAtObject == null) return;
                LookAtObject.position = LookAtSpline.GetPoint(t);
                Obj.LookAt(LookAtObject.position);
            }
            // look at fixed point
            else if (lookAtMode == SplineLookAtMode.FixedPoint) {
                Obj.LookAt(lookAtPoint);
            }
            // look at custom object
            else if (lookAtMode == SplineLookAtMode.Object) {
                if (LookAtObject) {
                    Obj.LookAt(LookAtObject.position);
                }
                else {
                    Obj.LookAt(lookAtPoint);
                }
            }
            else if (spline) {
                Obj.rotation = spline.GetRotation(t);
            }
        }

        /// <summary>
        /// Out-of-range indices are ignored; the index picks the point's fraction from
        /// NormalizedTime.
        /// </summary>
        public void LookAt(int index) {
            if (index < 0 || index >= Points.Count) {
                return;
            }
			
            float t = NormalizedTime[index];
            LookAt(t);
        }
        #endregion
        #region Time

        /// <summary>
        /// Returns the time at which a point is reached; with time 10 and three open points this
        /// gives 0, 5 and 10. A return of -1 flags an index outside Points.
        /// </summary>
        public float PointTime(int index) {
            if (index < 0 || index >= Points.Count) {
                return -1f;
            }
        
            return NormalizedTime[index] * time;
        }

        /// <summary>
        /// Ties keep the earlier index. With no points, PointTime(0) returns -1 and the method
        /// returns 0.
        /// </summary>
        public int GetNearIndexToTime(float time) {
            // check which point is closer to the current time
            float minDif = Mathf.Abs(PointTime(0) - time);
            int nearIndex = 0;
            for (int i = 1; i < Points.Count; i++) {
                float dif = Mathf.Abs(PointTime(i) - time);
                
                if (dif < minDif) {
                    minDif = dif;
                    nearIndex = i;
                }
            }

            return nearIndex;
        }
        #endregion
        #region Movement
        public void Reset() {
            Position(0f);
        }
        
        /// <summary>
        /// t is the normalized curve parameter; nothing moves until the object and two points
        /// exist.
        /// </summary>
        public void Position(float t) {
            if (!IsValid()) {
                return;
            }

            // move object
            Obj.position = spline.GetPoint(t);
            
            LookAt(t);
        }

        /// <summary>
        /// MoveAlongSpline returns the new position and updates t through the ref, and LookAt then
        /// uses that updated t so position and facing match.
        /// </summary>
        public void Position(ref float t, float speed) {
            if (!IsValid()) {
                return;
            }
            
            Obj.position = spline.MoveAlongSpline(ref t, speed, 3);
            
            LookAt(t);
        }
        #endregion
        #region Xml Parser

        public XElement GetElement() {
            XElement e = new XElement("spline");
            SetElement(e);
            return e;
        }
        
        /// <summary>
        /// Rewrites e from scratch with the current state. A virtual spline saves only id, item and
        /// its path; others also save time, mode, speed, loop, laps and a lookAt element whose
        /// attributes depend on the mode. Point rotations are saved only for Free paths on
        /// non-virtual splines, and circle paths also save center and radius.
        /// </summary>
        public void SetElement(XElement e) {
            e.RemoveAll();
            e.Attributes().Remove();
            
            e.Add(new XAttribute("id", id));
            e.Add(new XAttribute("item", item));
            bool isVirtual = IsVirtual();
            if (!isVirtual) {
                e.Add(new XAttribute("time", time.ToString("0.0")));
                e.Add(new XAttribute("mode", splineMode.ToString()));
                e.Add(new XAttribute("speed", speed.ToString()));
                e.Add(new XAttribute("loop", closed));
                e.Add(new XAttribute("laps", laps.ToString()));
                
                XElement lookAt = new XElement("lookAt");
                lookAt.Add(new XAttribute("mode", lookAtMode.ToString()));
                switch (lookAtMode) {
                    case SplineLookAtMode.FixedPoint:
                        lookAt.Add(new XAttribute("point", lookAtPoint.ToString("F3")));
                        break;
                    
                    case SplineLookAtMode.Spline:
                        lookAt.Add(new XAttribute("spline", lookAtSpline));
                        break;
                    
                    case SplineLookAtMode.Object:
                        lookAt.Add(new XAttribute("object", lookAtObject));
                        if (lookAtPoint != Vector3.zero) {
                            lookAt.Add(new XAttribute("offset", lookAtPoint.ToString("F3")));
                        }
                        break;
                }
                e.Add(lookAt);
            }
            
            XElement path = new XElement("path");
            path.Add(new XAttribute("type", pathType.ToString()));
            if (pathType == SplinePath.Circle) {
                path.Add(new XAttribute("center", pathCenter.ToString("F3")));
                path.Add(new XAttribute("radius", pathRadius.ToString("F3")));
            }
            
            bool rot = !isVirtual && pathType == SplinePath.Free;
            for (int i = 0; i < Points.Count; i++) {
                XElement point = new XElement("point");
                Points[i].GetElement(point, rot, false);
                path.Add(point);
            }
            e.Add(path);
        }
        #endregion
        #region Destroy

        /// <summary>
        /// Removes the Unity objects this instance made; a look-at spline it does not own is only
        /// unlinked, since another Spline still uses it.
        /// </summary>
        public void Destroy() {
            if (spline) {
                Object.DestroyImmediate(spline.gameObject);
                spline = null;
            }

            if (LookAtSpline) {
                if (ownsLookAtSpline) Object.DestroyImmediate(LookAtSpline.gameObject);
                LookAtSpline = null;
                ownsLookAtSpline = false;
            }
        }
        #endregion
        #region Copy From
        /// <summary>
        /// Copies the configuration and makes new Place copies, while Obj and LookAtObject stay
        /// shared references. The old curve is destroyed and rebuilt from the copied points, and a
        /// look-at spline from other is cloned into a new owned spline holding only its point
        /// positions.
        /// </summary>
        public void CopyFrom(Spline other) {
            id = other.id;
            Obj = other.Obj;
            
            LookAtObject = other.LookAtObject;

            item = other.item;
            time = other.time;

            lookAtMode = other.lookAtMode;
            splineMode = other.splineMode;
            speed = other.speed;
            closed = other.closed;
            laps = other.laps;

            lookAtSpline = other.lookAtSpline;
            lookAtPoint = other.lookAtPoint;
            lookAtObject = other.lookAtObject;

            pathType = other.pathType;
            pathCenter = other.pathCenter;
            pathRadius = other.pathRadius;
            Points.Clear();
            foreach (Place place in other.Points) {
                Place p = new Place();
                p.CopyFrom(place);
                Points.Add(p);
            }
            
            Destroy();
            CreateAndUpdate();

            if (other.LookAtSpline) {
                Create(ref LookAtSpline, other.LookAtSpline.name);
                // Ownership is recorded only if Create actually built the object.
                ownsLookAtSpline = LookAtSpline;
                LookAtSpline.Initialize(other.LookAtSpline.Count);
                for (int i = 0; i < other.LookAtSpline.Count; i++) {
                    LookAtSpline[i].position = other.LookAtSpline[i].position;
                }
            }
        }
        #endregion
        #region Overrides

        /// <summary>
        /// Compares configuration, every point, and the look-at spline's point positions one by
        /// one; time is compared with Mathf.Approximately. Obj, the path type, center and radius
        /// are not compared.
        /// </summary>
        public override bool Equals(object obj) {
            var other = obj as Spline;
            if (other == null) return false;
            if (id != other.id ||
                item != other.item ||
                lookAtSpline != other.lookAtSpline ||
                lookAtPoint != other.lookAtPoint ||
                lookAtObject != other.lookAtObject ||
                lookAtMode != other.lookAtMode ||
                speed != other.speed ||
                splineMode != other.splineMode ||
                closed != other.closed ||
                laps != other.laps ||
                LookAtObject != other.LookAtObject ||
                !Mathf.Approximately(time, other.time)) 
                return false;

            if (Points.Count != other.Points.Count) return false;
            for (int i = 0; i < Points.Count; i++) {
                if (!Points[i].Equals(other.Points[i])) return false;
            }
            
            if (LookAtSpline && !other.LookAtSpline) return false;
            if (!LookAtSpline && other.LookAtSpline) return false;
            if (LookAtSpline && other.LookAtSpline) {
                if (LookAtSpline.Count != other.LookAtSpline.Count) return false;
                for (int i = 0; i < LookAtSpline.Count; i++) {
                    if (LookAtSpline[i].position != other.LookAtSpline[i].position) return false;
                }
            }
            
            return true;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        
        #endregion
    }
}
