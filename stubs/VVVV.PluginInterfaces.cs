// Stand-in for vvvv's plug-in interfaces (VVVV.PluginInterfaces.V1 and V2): only what the nodes and the example host call.
using System;
using System.Collections.Generic;

namespace VVVV.PluginInterfaces.V1
{
    /// <summary>
    /// Plug-in pins are Spread lists: an index past SliceCount throws here, unlike vvvv, whose
    /// spreads wrap around.
    /// </summary>
    public interface IPluginEvaluate
    {
        void Evaluate(int SpreadMax);
    }
}

namespace VVVV.PluginInterfaces.V2
{
    public class PluginInfoAttribute : Attribute
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string Help { get; set; }
        public string Tags { get; set; }
    }

    public class InputAttribute : Attribute
    {
        public InputAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class OutputAttribute : Attribute
    {
        public OutputAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public interface ISpread<T>
    {
        int SliceCount { get; set; }
        T this[int index] { get; set; }
    }

    public class Spread<T> : List<T>, ISpread<T>
    {
        public int SliceCount
        {
            get { return Count; }
            set
            {
                if (value < Count) RemoveRange(value, Count - value);
                while (Count < value) Add(default(T));
            }
        }
    }
}
