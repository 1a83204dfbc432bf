// Stand-in for Spire.XLS (not served here): a block of cells of a Worksheet.
namespace Spire.Xls
{
    public class CellRange
    {
        private Worksheet mSheet;
        private int mFirstRow;
        private int mFirstCol;
        private int mLastRow;
        private int mLastCol;

        internal CellRange(Worksheet sheet, int firstRow, int firstCol, int lastRow, int lastCol)
        {
            mSheet = sheet;
            mFirstRow = firstRow;
            mFirstCol = firstCol;
            mLastRow = lastRow;
            mLastCol = lastCol;
        }

        /// <summary>
        /// One range per column of this range; for a row, its cells.
        /// </summary>
        public CellRange[] Columns
        {
            get
            {
                CellRange[] columns = new CellRange[mLastCol - mFirstCol + 1];
                for (int c = 0; c < columns.Length; c++)
                {
                    columns[c] = new CellRange(mSheet, mFirstRow, mFirstCol + c, mLastRow, mFirstCol + c);
                }
                return columns;
            }
        }

        /// <summary>
        /// The text of the range's first cell; "" when it is empty.
        /// </summary>
        public string Value
        {
            get { return mSheet.GetValue(mFirstRow, mFirstCol); }
            set { mSheet.SetValue(mFirstRow, mFirstCol, value); }
        }

        public CellRange MergeArea
        {
            get { return mSheet.GetMergeArea(mFirstRow, mFirstCol); }
        }

        public int Count
        {
            get { return (mLastRow - mFirstRow + 1) * (mLastCol - mFirstCol + 1); }
        }
    }
}
