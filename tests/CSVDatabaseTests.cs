using System.Collections.Generic;
using Xunit;

/// <summary>
/// The rules every table's rows rest on: cells are read by column name, a missing or empty cell
/// gives the caller's default, quoted cells keep their commas and quotes, and rows are kept by
/// their first column (GameSettingsDatabase reads its settings that way).
/// </summary>
public class CSVDatabaseTests
{
    /// <summary>
    /// A table fed from text, keeping the rows ParseRow is given.
    /// </summary>
    class TextTable : CSVDatabase
    {
        public List<CSVRow> m_Parsed = new List<CSVRow>();
        public bool m_Processed;

        public TextTable(string text)
        {
            LoadFromData(text, true);
        }

        public CSVRow Row(string key)
        {
            return m_Rows[key];
        }

        public int RowCount()
        {
            return m_Rows.Count;
        }

        protected override void ParseRow(CSVRow entry)
        {
            m_Parsed.Add(entry);
        }

        protected override void Process()
        {
            m_Processed = true;
        }
    }

    [Fact]
    public void MissingOrEmptyCellsGiveTheDefault()
    {
        TextTable table = new TextTable("ID,Qty,Time,Flag\nWood,5,1.5,TRUE\nStone,,x,\n");

        CSVDatabase.CSVRow wood = table.Row("Wood");
        Assert.Equal(5, wood.GetInteger("Qty", 7));
        Assert.Equal(1.5f, wood.GetNumber("Time", 0f));
        Assert.True(wood.GetBool("Flag"));
        Assert.Equal(7, wood.GetInteger("Missing", 7));
        Assert.Equal(2.5f, wood.GetNumber("Missing", 2.5f));
        Assert.Equal(string.Empty, wood.GetString("Missing"));
        Assert.False(wood.GetBool("Missing"));

        CSVDatabase.CSVRow stone = table.Row("Stone");
        Assert.Equal(-1, stone.GetInteger("Qty", -1));
        Assert.Equal(3f, stone.GetNumber("Time", 3f));
        Assert.False(stone.GetBool("Flag"));
    }

    [Fact]
    public void QuotedCellsKeepCommasAndRowsGoToParseRowInOrder()
    {
        TextTable table = new TextTable("ID,Description,Key\r\n\r\nA, \"Big, \"\"old\"\" island\" ,x\r\n// a comment row\r\nB,plain , y\r\n");

        Assert.Equal("Big, \"old\" island", table.Row("A").GetString("Description"));
        Assert.Equal("plain", table.Row("B").GetString("Description"));
        Assert.Equal("y", table.Row("B").GetString("Key"));

        // Every line after the header reaches ParseRow, comment rows included: skipping them is
        // the tables' own rule. Blank lines are no rows.
        Assert.Equal(new[] { "A", "// a comment row", "B" }, table.m_Parsed.ConvertAll(x => x.GetString("ID")));
        Assert.True(table.m_Processed);
    }
}
