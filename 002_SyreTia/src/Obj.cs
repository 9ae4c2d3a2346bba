using UnityEngine;
using System.Xml.Linq;
using UnityEditor;

namespace SyreTia{
	/// <summary>
	/// Static helpers that measure, re-pivot and frame GameObjects using axis-aligned boxes built
	/// from a collider or from mesh vertices.
	/// </summary>
	public class Obj{

		// Create a empty parent and move the pivot to center.
		public static GameObject PivotCenter(GameObject go){
			// Moving to the origin first makes the measured center relative to the object's own
			// position.
			go.transform.position = Vector3.zero;

			Bounds bounds = CalculateBoundingBox(go, true);

			GameObject parent = new GameObject(go.name);

			parent.transform.position = go.transform.rotation * bounds.center;
			// Reparenting keeps the world position, so the child's local position becomes minus
			// the center. Example: center (1,2,0) gives local (-1,-2,0), and moving the parent to
			// the origin then puts the geometry's center there.
			go.transform.parent = parent.transform;
			parent.transform.position = Vector3.zero;

			return parent; 
		}

		public static void AddBoxCollider(GameObject go){
			// Any existing box collider is removed so the new one replaces it rather than being
			// added as a second.
			UnityEngine.Object.DestroyImmediate(go.GetComponent<BoxCollider>());

			// Measured with position and rotation zeroed so center and size line up with the
			// collider's local frame.
			Bounds bounds = CalculateBoundingBox(go, true);

			BoxCollider c = go.AddComponent<BoxCollider>();
			Vector3 s = go.transform.lossyScale;
			c.center = new Vector3(bounds.center.x / s.x, bounds.center.y / s.y, bounds.center.z / s.z);
			c.size = new Vector3(bounds.size.x / Mathf.Abs(s.x), bounds.size.y / Mathf.Abs(s.y), bounds.size.z / Mathf.Abs(s.z));
		}

		public static Vector3 CalculateSize(GameObject go, bool recenter){
			return CalculateBounds(go, recenter).size;
		}

		public static Bounds CalculateBounds(GameObject go, bool recenter){
			// A collider takes precedence when present. A zero size means there is no collider,
			// and the mesh vertices are used instead.
			Bounds b = BoundsFromCollider(go, recenter);
			if (b.size == Vector3.zero) {
				b = CalculateBoundingBox(go, recenter);
			}
			return b;

		}

		/// <summary>
		/// Collider.bounds is a world-space box. With recenter it is taken at the origin with no
		/// rotation, and the transform is restored afterwards.
		/// </summary>
		public static Bounds BoundsFromCollider(GameObject go, bool recenter){
			Bounds b = new Bounds(Vector3.zero, Vector3.zero);

			Vector3 back_center = go.transform.position;
			Quaternion back_rotation = go.transform.rotation;

			if (recenter) {
				go.transform.position = Vector3.zero;
				go.transform.rotation = Quaternion.identity;
			}

			Collider c = go.GetComponent<Collider>();
			if (c != null) {
				b = c.bounds;
			}

			if (recenter) {
				go.transform.rotation = back_rotation;
				go.transform.position = back_center;
			}

			return b;
		}

		/// <summary>
		/// Union of every active descendant's mesh box, in world space, or in the object's
		/// unrotated frame at the origin when recenter is true. Descendants without a mesh add only
		/// their position. Returns a zero box for null.
		/// </summary>
		public static Bounds CalculateBoundingBox(GameObject go, bool recenter){

			Bounds b = new Bounds( Vector3.zero, Vector3.zero ); 

			if (go == null) {
				return b;
			}

			// Deactivating light objects drops them, and anything under them, from the transform
			// walk below, which skips inactive objects. Lights that were already inactive are not
			// found here and stay inactive.
			Light[] lights = go.GetComponentsInChildren<Light>();
			foreach (Light l in lights) {
				l.gameObject.SetActive(false);
			}

			Vector3 back_center = go.transform.position;
			Quaternion back_rotation = go.transform.rotation;

			if (recenter) {
				go.transform.position = Vector3.zero;
				go.transform.rotation = Quaternion.identity;
			}

			Transform[] allChildren = go.GetComponentsInChildren<Transform>();
			if (allChildren.Length > 0) {
				b = getBoundingBox(allChildren[0].gameObject);
			}
			foreach (Transform child in allChildren) { 

				Bounds b1 = getBoundingBox(child.gameObject);

				Vector3 bmin = b.min;
				Vector3 bmax = b.max;
				VectorMinMax(ref bmin, ref bmax, b1.max);
				VectorMinMax(ref bmin, ref bmax, b1.min);
				b.max = bmax;
				b.min = bmin;

			}

			if (recenter) {
				go.transform.rotation = back_rotation;
				go.transform.position = back_center;
			}

			// This center is discarded, since SetMinMax sets both center and extents from min and
			// max.
			Vector3 center = (b.max - b.min) / 2f;
			Bounds b2 = new Bounds(center, Vector3.zero);
			b2.SetMinMax(b.min, b.max);

			foreach (Light l in lights) {
				l.gameObject.SetActive(true);
			}

			return b2;


		}

		/// <summary>
		/// A MeshFilter's mesh is preferred, with a SkinnedMeshRenderer's mesh as fallback.
		/// sharedMesh avoids creating a mesh copy.
		/// </summary>
		static Bounds getBoundingBox(GameObject aObj) {  

			Bounds b = new Bounds( aObj.transform.position, Vector3.zero );  

			if ( aObj == null ) { // no object selected  
				Debug.LogError("CalculateBoundingBox: object is null");
				return b;
			}

			Transform t = aObj.transform;

			Mesh m = null;

			MeshFilter meshFilter = aObj.GetComponent<MeshFilter>();
			if (meshFilter != null) {
				m = meshFilter.sharedMesh;
			}
			else {
				
				SkinnedMeshRenderer smf = aObj.GetComponent<SkinnedMeshRenderer>();
				if (smf != null) {
					m = smf.sharedMesh;
				}
			}

			if (m == null) { 
				return b;
			}

			Vector3[] v = m.vertices; // get the vertices  
			if (v.Length == 0) { 
				return b; // no vertices to check. Don't change bounding box bounds.
			}

			return MinMax( t, v );


		}

		/// <summary>
		/// Vertices must be non-empty. Each vertex is transformed to world space, so position,
		/// rotation and scale all apply.
		/// </summary>
		static Bounds MinMax( Transform t, Vector3[] vertices ) {

			Vector3 vMin, vMax;
			vMin = vMax = t.TransformPoint( vertices[0] );

			for ( int i = 1; i < vertices.Length; i++ ) { // start at 1 because 0 was done above.

				Vector3 V = t.TransformPoint( vertices[i] );

				VectorMinMax( ref vMin, ref vMax, V );


			} 

			Vector3 center = (vMax - vMin) / 2f;
			Bounds b = new Bounds(center, Vector3.zero );  
			b.SetMinMax( vMin, vMax );
			return b;
		}

		// Set the min and max values of minv and maxv that are of vector3 V.
		static void VectorMinMax( ref Vector3 min, ref Vector3 max, Vector3 V)  {

			// Each axis is checked independently, so min and max only ever move outward.
			for ( int i = 0; i < 3; i++ ) { // go through each array of X,Y,Z.
				if ( V[i] > max[i]) {
					max[i] = V[i]; 
				}
				if ( V[i] < min[i]) {  
					min[i] = V[i];
				}
			}

		}

		/// <summary>
		/// Determines the camera view of a selected game object.
		/// </summary>
		/// <param name="go">The game object the view is centered on</param>
		public static void CenterObjectView(GameObject go)
		{
			CenterObjectView(go, Camera.main, false);
		}

		/// <summary>
		/// Determines the camera view of a selected game object.
		/// </summary>
		/// <param name="go">The game object the view is centered on</param>
		/// <param name="c">The camera that is positioned</param> 
		public static void CenterObjectView(GameObject go, Camera c)
		{
			CenterObjectView(go, c, false);
		}

		/// <summary>
		/// Determines the camera view of a selected game object.
		/// </summary>
		/// <param name="go">The game object the view is centered on</param>
		/// <param name="moveCamera">If set to <c>true</c> camera focus on the game object, otherwise set game object view on  the camera</param>
		public static void CenterObjectView(GameObject go, bool moveCamera)
		{
			CenterObjectView(go, Camera.main, moveCamera);
		}

		/// <summary>
		/// Determines the camera view of a selected game object.
		/// </summary>
		/// <param name="go">The game object the view is centered on</param>
		/// <param name="c">The camera that is positioned</param>  
		/// <param name="moveCamera">If set to <c>true</c> camera focus on the game object, otherwise set game object view on  the camera</param>
		public static void CenterObjectView(GameObject go, Camera c, bool moveCamera)
		{
			// Bounds are measured in place, without recentering.
			Bounds b = CalculateBounds(go, false);

			// The distance equals the box diagonal. Example: size (2,2,1) has magnitude 3, so the
			// object ends up 3 units along the camera's forward axis.
			Vector3 diff = c.transform.forward * b.size.magnitude;

			if (moveCamera)
			{
				c.transform.position = go.transform.position - diff;
			}
			else
			{
				go.transform.position = c.transform.position + diff;
			}
		}
	}
}
