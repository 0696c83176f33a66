/*
 * Checks that two lists of tables hold the same data by pairing tables by position and comparing
 * each sorted view cell by cell as text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DORTAFEN.Migration
{
    public class DatabaseVerifier
    {
        /// <summary>
        /// Fails on a null list or on differing table counts, then stops at the first table pair
        /// that differs; two empty lists count as a match.
        /// </summary>
        public bool Verify(List<DataTable> datatableList1, List<DataTable> datatableList2)
        {
            if (datatableList1 == null || datatableList2 == null || datatableList1.Count != datatableList2.Count)
            {
                return false;
            }

            for (int i = 0; i < datatableList1.Count; i++)
            {
                if (Verify(datatableList1[i], datatableList2[i]) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads rows through DefaultView, so the sort set by the readers fixes the row order.
        /// Cells are compared by column index after Convert.ToString, so an integer 5 and a long 5
        /// both give "5" and match, and a DBNull becomes an empty string.
        /// </summary>
        private bool Verify(DataTable table1, DataTable table2)
        {
            int rowCount1 = table1.DefaultView.Count;
            int rowCount2 = table2.DefaultView.Count;

            if (rowCount1 != rowCount2 || table1.Columns.Count != table2.Columns.Count)
            {
                return false;
            }

            for (int rowIndex = 0; rowIndex < rowCount1; rowIndex++)
            {
                for (int colIndex = 0; colIndex < table1.Columns.Count; colIndex++)
                {
                    string value1 = Convert.ToString(table1.DefaultView[rowIndex][colIndex]);
                    string value2 = Convert.ToString(table2.DefaultView[rowIndex][colIndex]);
                    if (value1 != value2)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
