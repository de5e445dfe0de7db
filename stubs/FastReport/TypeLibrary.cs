// Stand-in for the report engine's type library (there is no engine and no COM here): only the
// interfaces and delegates that FRInterop and the interop parts in src/FastReport use.
namespace FastReport {

    public interface IfrxComponent {
        void FindObject(string ObjectName, out IfrxComponent Obj);
    }

    public interface IfrxView : IfrxComponent {
    }

    public interface IfrxDataSet {
        string Name { get; set; }
    }

    public interface IfrxDataBand : IfrxComponent {
        IfrxDataSet DataSet { get; set; }
    }

    public interface TfrxReport : IfrxComponent, IfrxReportEvents_Event {
        int MainWindowHandle { get; set; }
    }

    public interface IfrxReportEvents {
        void OnClickObject(IfrxView pObject, int X);
        void OnBeforePrint(IfrxComponent pComponent);
        void OnAfterPrint(IfrxComponent pComponent);
        object OnUserFunction(string FunctionName, object Params);
        void OnBeginDoc(IfrxComponent pReport);
        void OnEndDoc(IfrxComponent pReport);
        void OnPrintReport(IfrxComponent pReport);
        void OnProgress(TfrxReport pSender, int Stage, int Count);
        void OnProgressStart();
        void OnProgressStop();
    }

    public delegate void IfrxReportEvents_OnClickObjectEventHandler(IfrxView pObject, int X);
    public delegate void IfrxReportEvents_OnBeforePrintEventHandler(IfrxComponent pComponent);
    public delegate void IfrxReportEvents_OnAfterPrintEventHandler(IfrxComponent pComponent);
    public delegate object IfrxReportEvents_OnUserFunctionEventHandler(string FunctionName, object Params);
    public delegate void IfrxReportEvents_OnBeginDocEventHandler(IfrxComponent pReport);
    public delegate void IfrxReportEvents_OnEndDocEventHandler(IfrxComponent pReport);
    public delegate void IfrxReportEvents_OnPrintReportEventHandler(IfrxComponent pReport);
    public delegate void IfrxReportEvents_OnProgressEventHandler(TfrxReport pSender, int Stage, int Count);
    public delegate void IfrxReportEvents_OnProgressStartEventHandler();
    public delegate void IfrxReportEvents_OnProgressStopEventHandler();

    public interface IfrxReportEvents_Event {
        event IfrxReportEvents_OnClickObjectEventHandler OnClickObject;
        event IfrxReportEvents_OnBeforePrintEventHandler OnBeforePrint;
        event IfrxReportEvents_OnAfterPrintEventHandler OnAfterPrint;
        event IfrxReportEvents_OnUserFunctionEventHandler OnUserFunction;
        event IfrxReportEvents_OnBeginDocEventHandler OnBeginDoc;
        event IfrxReportEvents_OnEndDocEventHandler OnEndDoc;
        event IfrxReportEvents_OnPrintReportEventHandler OnPrintReport;
        event IfrxReportEvents_OnProgressEventHandler OnProgress;
        event IfrxReportEvents_OnProgressStartEventHandler OnProgressStart;
        event IfrxReportEvents_OnProgressStopEventHandler OnProgressStop;
    }

    public interface IfrxPreviewEvents {
        void OnClick();
        void OnPageChanged(int param0);
    }

    public delegate void IfrxPreviewEvents_OnClickEventHandler();
    public delegate void IfrxPreviewEvents_OnPageChangedEventHandler(int param0);

    public interface IfrxPreviewEvents_Event {
        event IfrxPreviewEvents_OnClickEventHandler OnClick;
        event IfrxPreviewEvents_OnPageChangedEventHandler OnPageChanged;
    }

    public interface IfrxUserDataSetEvents {
        void OnGetValue(object param0, ref object param1);
        void OnCheckEOF(ref bool param0);
        void OnFirst();
        void OnNext();
        void OnPrior();
    }

    public delegate void IfrxUserDataSetEvents_OnGetValueEventHandler(object param0, out object param1);
    public delegate void IfrxUserDataSetEvents_OnCheckEOFEventHandler(out bool param0);
    public delegate void IfrxUserDataSetEvents_OnFirstEventHandler();
    public delegate void IfrxUserDataSetEvents_OnNextEventHandler();
    public delegate void IfrxUserDataSetEvents_OnPriorEventHandler();

    public interface IfrxUserDataSetEvents_Event {
        event IfrxUserDataSetEvents_OnGetValueEventHandler OnGetValue;
        event IfrxUserDataSetEvents_OnCheckEOFEventHandler OnCheckEOF;
        event IfrxUserDataSetEvents_OnFirstEventHandler OnFirst;
        event IfrxUserDataSetEvents_OnNextEventHandler OnNext;
        event IfrxUserDataSetEvents_OnPriorEventHandler OnPrior;
    }
}
