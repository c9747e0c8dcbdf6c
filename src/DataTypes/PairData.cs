namespace Melbeto.Communication.Modbus.DataTypes
{
    /// <summary>
    /// Helper structure for pair data into one record.
    /// </summary>
    public struct PairData<THight, TLow>
        where THight : struct
        where TLow : struct
    {
        private readonly THight h;
        private readonly TLow l;

        /// <summary>
        /// The high value is the first constructor argument and the low value the second, matching
        /// the Hight/Low order used by the byte split helpers.
        /// </summary>
        public PairData(THight hight, TLow low)
        {
            l = low;
            h = hight;
        }

        public THight Hight { get { return h; } }
        public TLow Low { get { return l; } }
    }
}
