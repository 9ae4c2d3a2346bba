// Stand-in for the Graph and Chart asset (ChartAndGraph): the batching shared by the charts' data sources.
using System;

namespace ChartAndGraph
{
    /// <summary>Tells its chart about every change; inside StartBatch/EndBatch only once, at EndBatch.</summary>
    public abstract class ChartDataSource
    {
        readonly Action changed;
        bool inBatch;

        protected ChartDataSource(Action changed)
        {
            this.changed = changed;
        }

        public void StartBatch() => inBatch = true;

        public void EndBatch()
        {
            inBatch = false;
            Changed();
        }

        protected void Changed()
        {
            if (!inBatch)
                changed?.Invoke();
        }

        protected static void Move<T>(System.Collections.Generic.List<T> list, T item, int position)
        {
            if (!list.Remove(item))
                throw new ArgumentException("no such entry: " + item);
            list.Insert(Math.Clamp(position, 0, list.Count), item);
        }
    }
}
