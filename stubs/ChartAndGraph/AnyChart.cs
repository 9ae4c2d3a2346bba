// Stand-in for the Graph and Chart asset (ChartAndGraph): the chart behaviour base; regenerates after data changes.
using UnityEngine;
using UnityEngine.Events;

namespace ChartAndGraph
{
    /// <summary>
    /// A chart draws nothing: GenerateChart lays out the child objects the project reads back
    /// (bars, pie slices) and raises OnRedraw. A change to the data regenerates in LateUpdate.
    /// </summary>
    public abstract class AnyChart : MonoBehaviour
    {
        public UnityEvent OnRedraw = new UnityEvent();
        bool invalid;

        protected void Invalidate() => invalid = true;

        public void GenerateChart()
        {
            invalid = false;
            Generate();
            OnRedraw.Invoke();
        }

        protected abstract void Generate();

        protected virtual void LateUpdate()
        {
            if (invalid)
                GenerateChart();
        }

        /// <summary>The child named `name`, made if missing.</summary>
        protected Transform Child(Transform parent, string name)
        {
            Transform t = parent.Find(name);
            if (t != null)
                return t;
            t = new GameObject(name).transform;
            t.SetParent(parent, false);
            return t;
        }
    }
}
