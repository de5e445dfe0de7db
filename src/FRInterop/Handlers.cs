namespace FRInterop {
    /// <summary>
    /// Called with a new report before data is bound and templates are loaded.
    /// </summary>
    public delegate void OnInitReportHandler(FastReport.TfrxReport report);

    /// <summary>
    /// Called before binding (isUnbind false) and before unbinding (isUnbind true). Setting
    /// canceled skips that step; frxDataSet is null when unbinding after a canceled binding.
    /// </summary>
    public delegate void OnBindDataToReportHandler(FrxDataSet frxDataSet, bool isUnbind, out bool canceled);
}
