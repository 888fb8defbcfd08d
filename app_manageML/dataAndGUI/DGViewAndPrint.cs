/*
 * Shows semicolon-separated text in its own window as a read-only grid, with one row per non-blank
 * line and one column per field, the columns headed by their position.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace app_manageML.dataAndGUI
{
    /// <summary>
    /// Okno z tabela: wiersz na linie tekstu, kolumna na pole rozdzielone znakiem ';'.
    /// </summary>
    class DGViewAndPrint : Form
    {
        private DataGridView dataGV;

        public DGViewAndPrint(string fileStr)
        {
            this.Text = "Dane";
            this.Size = new Size(1000, 600);
            dataGV = new DataGridView();
            dataGV.Dock = DockStyle.Fill;
            dataGV.ReadOnly = true;
            dataGV.AllowUserToAddRows = false;
            this.Controls.Add(dataGV);

            string[] lines = fileStr.Replace("\r\n", "\n").Split('\n');
            foreach (string line in lines)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                string[] fields = line.Split(';');
                // Lines may have different field counts, so a column is added whenever a longer
                // line arrives, headed 1, 2, 3 and so on. For example, "a;b" followed by "c;d;e"
                // gives three columns, and the first row's third cell stays empty.
                while (dataGV.ColumnCount < fields.Length)
                {
                    dataGV.Columns.Add("c" + dataGV.ColumnCount, (dataGV.ColumnCount + 1).ToString());
                }
                dataGV.Rows.Add(Array.ConvertAll(fields, f => (object)f.Trim()));
            }
        }
    }
}
