/*
 * Runs the service's two jobs on the sample core and checks what comes back. Execute1 takes a
 * table named after the input region and returns one named after the output region, with results
 * as doubles. Execute2 takes rows split by newlines and items split by semicolons. It returns each
 * value followed by a semicolon and each row followed by a newline.
 */
using System.Data;
using System.IO;
using StrategyLight;
using Xunit;

/// <summary>
/// the service's jobs, run on cores/Sample.xlsx: InputData is A1:B3, OutputData is C1:D3 with A+B and A*B
/// </summary>
public class StrategyLightServiceTests
{
    private StrategyLightService _service = new StrategyLightService();

    [Fact]
    public void Execute1WritesTableAndReturnsOutputRegion()
    {
        DataTable input = new DataTable("InputData");
        input.Columns.Add("a", typeof(int));
        input.Columns.Add("b", typeof(int));
        input.Rows.Add(1, 2);
        input.Rows.Add(3, 4);
        input.Rows.Add(5, 6);

        DataTable output = _service.Execute1("Sample.xlsx", input);

        Assert.Equal("OutputData", output.TableName);
        Assert.Equal(3, output.Rows.Count);
        // first row 1 and 2 gives A+B = 3 and A*B = 2, read back from the formulas as doubles.
        Assert.Equal(new object[] { 3.0, 2.0 }, output.Rows[0].ItemArray);
        Assert.Equal(new object[] { 7.0, 12.0 }, output.Rows[1].ItemArray);
        Assert.Equal(new object[] { 11.0, 30.0 }, output.Rows[2].ItemArray);
    }

    [Fact]
    public void Execute2SplitsTextAndLeavesUnsetCells()
    {
        // only two rows are given, so the third row of A1:B3 stays unset and both formulas yield
        // 0.
        Assert.Equal("3;2;\n7;12;\n0;0;\n", _service.Execute2("Sample.xlsx", "1;2\n3;4\n"));
        // decimals, an empty item (a blank cell) and text (#VALUE! in the formulas)
        Assert.Equal("3.5;3;\n3;0;\n#VALUE!;#VALUE!;\n", _service.Execute2("Sample.xlsx", "1.5;2\n3;;4\nabc;1"));
    }

    [Fact]
    public void InputIsClippedToInputRegion()
    {
        // the third item of each line and the fourth line fall outside A1:B3, so only 1 to 6 are
        // written.
        Assert.Equal("3;2;\n7;12;\n11;30;\n", _service.Execute2("Sample.xlsx", "1;2;9\n3;4;9\n5;6;9\n7;8;9"));
    }

    [Fact]
    public void MissingCoreOrRegionThrows()
    {
        CalculateException missing = Assert.Throws<CalculateException>(() => _service.Execute2("Missing.xlsx", "1"));
        // the name is looked up under the cores folder, so the message shows the combined path.
        Assert.Equal("Invalid calculation core '" + Path.Combine("cores", "Missing.xlsx") + "'", missing.Message);

        CalculateException noRegion = Assert.Throws<CalculateException>(() => _service.Execute2("NoRegions.xlsx", "1"));
        Assert.Contains("'InputData'", noRegion.Message);

        // workbooks outside the configured folder are refused like missing ones
        foreach (string outside in new[] { Path.GetFullPath(Path.Combine("data", "NoRegions.xlsx")), Path.Combine("..", "data", "NoRegions.xlsx") })
        {
            Assert.StartsWith("Invalid calculation core", Assert.Throws<CalculateException>(() => _service.Execute2(outside, "1")).Message);
        }
    }
}
