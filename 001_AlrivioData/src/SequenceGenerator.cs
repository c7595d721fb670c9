using System;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>
    /// Utility class for generating sequences
    /// </summary>
    public abstract class SequenceGenerator
    {
        /// <summary>
        /// Generate a temporary table containing a sequence of integers
        /// </summary>
        /// <param name="tableName">name of table</param>
        /// <param name="columnName">name of column</param>
        /// <param name="fromValue">first value (inclusive)</param>
        /// <param name="toValue">last value (inclusive)</param>
        /// <param name="step">increment for each row</param>
        /// <returns></returns>
        public static AxDataTable Generate(string tableName, string columnName, int fromValue, int toValue, int step)
        {
            AxDataTable result = new AxDataTable(tableName);
            result.Columns.Add(columnName, typeof(int));

            // A step below one would make the loop never end, so it is rejected here.
            if (step < 1)
                throw new Exception("Invalid step value");

            // For example, from 1 to 10 with step 3 gives 1, 4, 7 and 10; if fromValue is greater
            // than toValue the table is empty. Near int.MaxValue, i += step can wrap and loop
            // forever.
            for (int i = fromValue; i <= toValue; i += step)
                result.Rows.Add(new object[] { (int)i });

            return result;
        }

        /// <summary>
        /// Generate a temporary table containing a sequence of Dates
        /// </summary>
        /// <param name="tableName">name of table</param>
        /// <param name="columnName">name of column</param>
        /// <param name="fromValue">first value (inclusive)</param>
        /// <param name="toValue">last value (inclusive)</param>
        /// <param name="step">increment for each row</param>
        /// <returns></returns>
        public static AxDataTable Generate(string tableName, string columnName, AxDate fromValue, AxDate toValue, int step)
        {
            AxDataTable result = new AxDataTable(tableName);
            result.Columns.Add(columnName, typeof(AxDate));

            if (step < 1)
                throw new Exception("Invalid step value");

            DateTime fromValueDT = fromValue.ToDateTime();
            DateTime toValueDT = toValue.ToDateTime();
            // The limit counts days and not rows, so a large step does not let a range wider than
            // 100,000 days through.
            if (toValueDT.Subtract(fromValueDT).TotalDays > 100000)
                throw new Exception("Can only sequence up to 100,000 rows");

            for (DateTime i = fromValue.ToDateTime(); i <= toValueDT; i = i.AddDays(step))
                result.Rows.Add(new object[] { new AxDate(i) });

            return result;
        }
    }
}
