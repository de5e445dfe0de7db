/*
 * Runs FastReportService.ShowReport, ShowDesigner and FrxDataSet against the report engine and
 * compares what they write to the console with expected text. Each template is an XML string
 * turned into a UTF-8 stream. Data builds a fresh DataSet with three Customers rows and two Orders
 * rows for each call. Output swaps the process-wide Console.Out, and every test goes through the
 * shared FastReportService.Instance, so the assembly attribute turns off parallel runs to keep one
 * test's output out of another's capture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using FastReport;
using FRInterop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ReportTests
{
    /// <summary>
    /// A title memo and a MasterData band bound to the dataset named Customers, which prints one
    /// "Name City" line per row; &amp;quot; puts the quotes of the field expression inside the XML
    /// attribute.
    /// </summary>
    const string Customers = "<TfrxReport><TfrxReportPage Name=\"Page1\">"
        + "<TfrxReportTitle Name=\"Title1\"><TfrxMemoView Name=\"Memo1\" Text=\"Customers\"/></TfrxReportTitle>"
        + "<TfrxMasterData Name=\"MasterData1\" DataSetName=\"Customers\">"
        + "<TfrxMemoView Name=\"Memo2\" Text=\"[Customers.&quot;Name&quot;] [Customers.&quot;City&quot;]\"/>"
        + "</TfrxMasterData></TfrxReportPage></TfrxReport>";
    const string Orders = "<TfrxReport><TfrxReportPage Name=\"Page1\">"
        + "<TfrxReportTitle Name=\"Title1\"><TfrxMemoView Name=\"Memo1\" Text=\"Orders\"/></TfrxReportTitle>"
        + "<TfrxMasterData Name=\"MasterData1\" DataSetName=\"Orders\">"
        + "<TfrxMemoView Name=\"Memo2\" Text=\"#[Orders.&quot;Id&quot;]\"/>"
        + "</TfrxMasterData></TfrxReportPage></TfrxReport>";

    /// <summary>
    /// Expected preview of both templates as one document: the Customers page, then the Orders
    /// page. The print test reuses it with only the first word replaced.
    /// </summary>
    static readonly string Both = Lines("Preview: 2 page(s)", "--- Page 1 ---", "Customers", "Ann Oslo", "Bob Rome",
        "Cid Lima", "--- Page 2 ---", "Orders", "#1", "#2");

    static string Lines(params string[] lines)
    {
        // Every console line ends with a newline, so the joined text also gets a trailing one:
        // Lines("a", "b") gives "a", newline, "b", newline.
        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }

    static DataSet Data()
    {
        DataSet ds = new DataSet();
        DataTable customers = ds.Tables.Add("Customers");
        customers.Columns.Add("Name");
        customers.Columns.Add("City");
        customers.Rows.Add("Ann", "Oslo");
        customers.Rows.Add("Bob", "Rome");
        customers.Rows.Add("Cid", "Lima");
        DataTable orders = ds.Tables.Add("Orders");
        // Name and City are added without a type and so hold strings; Id is an int column.
        orders.Columns.Add("Id", typeof(int));
        orders.Rows.Add(1);
        orders.Rows.Add(2);
        return ds;
    }

    static Stream Template(string xml)
    {
        return new MemoryStream(Encoding.UTF8.GetBytes(xml));
    }

    /// <summary>
    /// The finally block puts the original writer back even when the action throws, so later tests
    /// and xUnit do not keep writing into this StringWriter; on a throw the captured text is
    /// discarded.
    /// </summary>
    static string Output(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>
    /// Fresh streams on every call, Customers first and Orders second; this order sets the page
    /// order in the expected text.
    /// </summary>
    static string Show(OnInitReportHandler handler, OnBindDataToReportHandler bindHandler, DataSet ds,
        bool isShowPrepared, bool isPrintingNow)
    {
        return Output(() => FastReportService.Instance.ShowReport(handler, bindHandler, ds, isShowPrepared,
            isPrintingNow, new List<Stream> { Template(Customers), Template(Orders) }));
    }

    // A template that cannot be loaded makes the call throw; Mono's ReleaseComObject answers -1 for
    // a report that the call has already released.
    static void AssertReleasedAfterFailure(Action<OnInitReportHandler> show)
    {
        TfrxReport shown = null;
        Assert.Throws<FileNotFoundException>(() => show(delegate(TfrxReport report) { shown = report; }));
        // The init handler has to run before loading fails; otherwise shown stays null and this
        // check cannot pass.
        Assert.Equal(-1, Marshal.ReleaseComObject(shown));
    }

    /// <summary>
    /// A new GUID under the temp folder, so no file is expected at this path and loading it throws
    /// FileNotFoundException.
    /// </summary>
    static readonly string Missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fr3");

    [Fact]
    public void ShowReport_PreviewsAllTemplatesAsOneDocumentAndUnbinds()
    {
        DataSet ds = Data();

        Assert.Equal(Both, Show(null, null, ds, true, false));
        // After the call the dataset no longer carries the "FrxDataSet" extended property, so the
        // binding was undone.
        Assert.False(ds.ExtendedProperties.Contains("FrxDataSet"));
    }

    [Fact]
    public void ShowReport_ShowsTheLastTemplateAfreshOrPrintsWithEvents()
    {
        // With isShowPrepared false only the last template, Orders, is shown, as one page.
        Assert.Equal(Lines("Preview: 1 page(s)", "--- Page 1 ---", "Orders", "#1", "#2"),
            Show(null, null, Data(), false, false));

        List<string> events = new List<string>();
        IfrxReportEvents_OnBeginDocEventHandler beginDoc = delegate { events.Add("BeginDoc"); };
        string printed = Show(delegate(TfrxReport report)
        {
            // Adding the handler twice and removing it once leaves a single subscription, so each
            // document records one BeginDoc.
            report.OnBeginDoc += beginDoc;
            report.OnBeginDoc += beginDoc;
            report.OnBeginDoc -= beginDoc;
            report.OnEndDoc += delegate { events.Add("EndDoc"); };
            report.OnPrintReport += delegate { events.Add("PrintReport"); };
        }, null, Data(), true, true);

        Assert.Equal(Both.Replace("Preview", "Printed on the stand-in printer"), printed);
        // Each template gives a BeginDoc and EndDoc pair; PrintReport comes once, after both.
        Assert.Equal(new[] { "BeginDoc", "EndDoc", "BeginDoc", "EndDoc", "PrintReport" }, events);
    }

    [Fact]
    public void ShowReport_LoadsThePathsWhenThereAreNoStreams()
    {
        string customers = Path.GetTempFileName();
        string orders = Path.GetTempFileName();
        File.WriteAllText(customers, Customers);
        File.WriteAllText(orders, Orders);

        // With the stream list null, the report is loaded from the path arguments instead, in the
        // given order.
        string shown = Output(() => FastReportService.Instance.ShowReport(null, null, Data(), true, false, null,
            customers, orders));

        Assert.Equal(Both, shown);
        AssertReleasedAfterFailure(handler => FastReportService.Instance.ShowReport(handler, null, Data(), true,
            false, null, Missing));
    }

    [Fact]
    public void ShowReport_LeavesDataUnboundWhenTheBindHandlerCancels()
    {
        List<bool> calls = new List<bool>();
        DataSet ds = Data();

        // The handler is called once to bind (false) and once to unbind (true). Cancelling both
        // times leaves the bands without rows, so only the titles print.
        string shown = Show(null, delegate(FrxDataSet frxDataSet, bool isUnbind, out bool canceled)
        {
            calls.Add(isUnbind);
            canceled = true;
        }, ds, true, false);

        Assert.Equal(Lines("Preview: 2 page(s)", "--- Page 1 ---", "Customers", "--- Page 2 ---", "Orders"), shown);
        Assert.Equal(new[] { false, true }, calls);
        Assert.False(ds.ExtendedProperties.Contains("FrxDataSet"));
    }

    [Fact]
    public void ShowDesigner_DesignsTheFileAndSavesTheResult()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, Orders);
        MemoryStream result = new MemoryStream();

        // The stream holds Customers and the file holds Orders. The saved result is expected to
        // contain the Orders memo, so the file's template is the one designed and saved.
        string shown = Output(() => FastReportService.Instance.ShowDesigner(null, null, Data(), Template(Customers),
            path, result));

        Assert.Contains("Stand-in designer opened (MainWindowHandle 0)", shown);
        Assert.Contains("Text=\"#[Orders.&quot;Id&quot;]\"", Encoding.UTF8.GetString(result.ToArray()));
        // This overload passes 42 as MainWindowHandle; the call above leaves it at 0.
        Assert.Contains("Stand-in designer opened (MainWindowHandle 42)",
            Output(() => FastReportService.Instance.ShowDesigner(42, Data())));
        AssertReleasedAfterFailure(handler => FastReportService.Instance.ShowDesigner(handler, null, Data(), null,
            Missing, result));
    }

    [Fact]
    public void BindTableToBand_SwitchesOrDetachesADataBand()
    {
        TfrxReportClass report = new TfrxReportClass();
        FrxDataSet frxDs = new FrxDataSet(Data());
        frxDs.BindToReport(report);
        report.LoadReportFromStream(Template(Customers));

        // An unknown band name is expected not to throw.
        frxDs.BindTableToBand("Orders", report, "NoSuchBand");
        frxDs.BindTableToBand("Orders", report, "MasterData1");
        report.PrepareReport(true);
        frxDs.BindTableToBand("", report, "MasterData1");
        // The band switched to Orders runs once for each of the two order rows, but its memo still
        // reads Customers fields, so "Ann Oslo" prints twice. The empty table name detaches the
        // band, so the second run prints only the title. PrepareReport(false) adds that run as
        // page 2 instead of replacing page 1.
        report.PrepareReport(false);
        string shown = Output(() => report.ShowPreparedReport());
        frxDs.UnbindFromReport(report);

        Assert.Equal(Lines("Preview: 2 page(s)", "--- Page 1 ---", "Customers", "Ann Oslo", "Ann Oslo",
            "--- Page 2 ---", "Customers"), shown);
    }
}
