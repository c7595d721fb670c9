/*
 * Fills a text template from a data row by replacing each #ColumnName# span with that column's
 * value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace Alrivio.Forms
{
    public class TextMerger
    {
        private string template;

        public TextMerger(string template)
        {
            this.template = template;
        }

        public string Build(DataRow row)
        {
            DataTable table = row.Table;
            string textTemplate = template;
            StringBuilder ret = new StringBuilder(textTemplate);
            int i = 0;
            while (true)
            {
                int from = ret.ToString().IndexOf('#', i);
                if (from < 0)
                {
                    break;
                }
                int upTo = ret.ToString().IndexOf('#', from + 1);
                if (upTo < 0)
                {
                    break;
                }
                // Names are trimmed, so "# Name #" also matches column Name.
                string colName = ret.ToString().Substring(from + 1, upTo - from - 1).Trim();
                DataColumn col = table.Columns[colName];
                if (col != null)
                {
                    ret.Remove(from, (upTo-from) + 1);
                    string insert = row[col].ToString();
                    ret.Insert(from, insert);
                    // Searching resumes after the inserted value, so a '#' inside it is never read
                    // as a marker. Example: "Hi #Name#!" with Name "Ann" gives "Hi Ann!" and i
                    // becomes 6.
                    i = from + insert.Length;
                }
                else
                {
                    // For an unknown name the closing '#' becomes the next opener; an unpaired
                    // final '#' is left as is.
                    i = upTo;
                }
            }
            return ret.ToString();
        }
    }
}
