using System.Collections.Generic;

namespace RISSimulator
{
    /// <summary>
    /// A value the simulator places in a template: the text of field ComponentNum of the
    /// SegmentNum-th segment line.
    /// </summary>
    public class RISSimulatorInfo
    {
        public int SegmentNum { get; private set; }
        public int ComponentNum { get; private set; }
        public string Value { get; private set; }

        public RISSimulatorInfo(int SegmentNum, int ComponentNum, string Value)
        {
            this.SegmentNum = SegmentNum;
            this.ComponentNum = ComponentNum;
            this.Value = Value;
        }
    }

    /// <summary>
    /// The values the simulator dialog fills in, in the order they were added.
    /// </summary>
    public class RISSimulatorInfoList
    {
        private List<RISSimulatorInfo> _items = new List<RISSimulatorInfo>();

        public List<RISSimulatorInfo> Items
        {
            get { return _items; }
        }

        public void AddNewValue(int SegmentNum, int ComponentNum, string Value)
        {
            _items.Add(new RISSimulatorInfo(SegmentNum, ComponentNum, Value));
        }

        public void ClearAll()
        {
            _items.Clear();
        }
    }
}
