namespace Dalrolin.Data
{
    using System.Data;

    public static partial class DataRowUtilities
    {
        /// <summary>
        /// A range from two columns of the row.
        /// </summary>
        public static MinMaxInt GetMinMaxInt(this DataRow row, string minColumn, string maxColumn)
        {
            return new MinMaxInt(GetInt32(row, minColumn), GetInt32(row, maxColumn));
        }
    }
}
