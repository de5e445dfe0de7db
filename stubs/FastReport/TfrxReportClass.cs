// Stand-in for the engine's report object (there is no engine and no COM here). It loads and saves
// .fr3 templates as XML, prepares them with the selected user datasets, and shows the prepared
// pages as text on standard output in place of the preview window, the printer and the designer.
namespace FastReport {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;

    public class TfrxReportClass : ComObject, TfrxReport, IConnectionPointContainer {
        private static readonly Regex FieldPattern = new Regex("\\[([^\\[\\]\"]+)\\.\"([^\"]+)\"\\]");

        private XmlDocument _template = new XmlDocument();
        private List<IfrxDataSet> _datasets = new List<IfrxDataSet>();
        private List<string> _preparedPages = new List<string>();
        private ConnectionPoint _connectionPoint = new ConnectionPoint();
        private IfrxReportEvents_EventProvider _provider;
        private int _mainWindowHandle;

        static TfrxReportClass() {
            ExtensibleClassFactory.RegisterObjectCreationCallback(Create);
        }

        public TfrxReportClass() {
            _template.LoadXml("<TfrxReport/>");
        }

        public int MainWindowHandle {
            get { return _mainWindowHandle; }
            set { _mainWindowHandle = value; }
        }

        public void LoadReportFromStream(Stream Stream) {
            XmlDocument template = new XmlDocument();
            template.Load(Stream);
            _template = template;
        }

        public void LoadReportFromFile(string FileName) {
            XmlDocument template = new XmlDocument();
            template.Load(FileName);
            _template = template;
        }

        public void SaveReportToStream(Stream Stream) {
            using (XmlWriter writer = XmlWriter.Create(Stream))
                _template.Save(writer);
        }

        public void SelectDataset(bool IsSelected, IfrxDataSet DataSet) {
            if (IsSelected)
                _datasets.Add(DataSet);
            else
                _datasets.Remove(DataSet);
        }

        internal IfrxDataSet FindDataset(string name) {
            foreach (IfrxDataSet dataset in _datasets) {
                if (dataset.Name == name)
                    return dataset;
            }
            return null;
        }

        public void FindObject(string ObjectName, out IfrxComponent Obj) {
            Obj = TfrxComponent.Find(_template.DocumentElement, ObjectName, this);
        }

        /// <summary>
        /// Every band of every page prints once, a data band once per record of its dataset and not
        /// at all without one. A band prints as one line: its memos' texts, each [Table."Field"]
        /// replaced by the field's value.
        /// </summary>
        public void PrepareReport(bool ClearLastReport) {
            if (ClearLastReport)
                _preparedPages.Clear();
            foreach (IfrxReportEvents sink in _connectionPoint.Sinks)
                sink.OnBeginDoc(this);

            foreach (XmlElement page in _template.DocumentElement.SelectNodes("TfrxReportPage")) {
                StringBuilder text = new StringBuilder();
                foreach (XmlElement band in page.SelectNodes("*")) {
                    if (!TfrxComponent.IsDataBand(band)) {
                        PrintBand(band, text);
                        continue;
                    }
                    TfrxUserDataSetClass dataset = FindDataset(band.GetAttribute("DataSetName")) as TfrxUserDataSetClass;
                    if (null == dataset)
                        continue;
                    for (dataset.First(); !dataset.Eof; dataset.Next())
                        PrintBand(band, text);
                }
                _preparedPages.Add(text.ToString());
            }

            foreach (IfrxReportEvents sink in _connectionPoint.Sinks)
                sink.OnEndDoc(this);
        }

        private void PrintBand(XmlElement band, StringBuilder text) {
            List<string> memos = new List<string>();
            foreach (XmlElement memo in band.SelectNodes(".//*[@Text]"))
                memos.Add(FieldPattern.Replace(memo.GetAttribute("Text"), FieldValue));
            text.AppendLine(string.Join(" ", memos.ToArray()));
        }

        /// <summary>
        /// A dataset that is not selected, or a field it does not list, leaves the text as it is.
        /// </summary>
        private string FieldValue(Match field) {
            TfrxUserDataSetClass dataset = FindDataset(field.Groups[1].Value) as TfrxUserDataSetClass;
            if (null == dataset || !dataset.HasField(field.Groups[2].Value))
                return field.Value;
            return Convert.ToString(dataset.GetValue(field.Groups[2].Value));
        }

        public void ShowReport() {
            PrepareReport(true);
            ShowPreparedReport();
        }

        public void ShowPreparedReport() {
            WritePages("Preview");
        }

        public void PrintReport() {
            WritePages("Printed on the stand-in printer");
            foreach (IfrxReportEvents sink in _connectionPoint.Sinks)
                sink.OnPrintReport(this);
        }

        /// <summary>
        /// This only writes one console line and returns. The engine's DesignReport opens its
        /// designer window, where the template can be edited, and this stub never changes the
        /// template.
        /// </summary>
        public void DesignReport() {
            Console.WriteLine("Stand-in designer opened (MainWindowHandle {0}); the template is left as it was.", _mainWindowHandle);
        }

        private void WritePages(string heading) {
            Console.WriteLine("{0}: {1} page(s)", heading, _preparedPages.Count);
            for (int i = 0; i < _preparedPages.Count; i++)
                Console.Write("--- Page {0} ---{1}{2}", i + 1, Environment.NewLine, _preparedPages[i]);
        }

        /// <summary>
        /// riid is ignored, so every interface id gets this one point. A COM connection point
        /// container instead answers CONNECT_E_NOCONNECTION for an interface it has no point for.
        /// </summary>
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) {
            ppCP = _connectionPoint;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) {
            throw new NotImplementedException();
        }

        private IfrxReportEvents_EventProvider Events {
            get {
                if (null == _provider)
                    _provider = new IfrxReportEvents_EventProvider(this);
                return _provider;
            }
        }

        public event IfrxReportEvents_OnClickObjectEventHandler OnClickObject {
            add { Events.OnClickObject += value; }
            remove { Events.OnClickObject -= value; }
        }

        public event IfrxReportEvents_OnBeforePrintEventHandler OnBeforePrint {
            add { Events.OnBeforePrint += value; }
            remove { Events.OnBeforePrint -= value; }
        }

        public event IfrxReportEvents_OnAfterPrintEventHandler OnAfterPrint {
            add { Events.OnAfterPrint += value; }
            remove { Events.OnAfterPrint -= value; }
        }

        public event IfrxReportEvents_OnUserFunctionEventHandler OnUserFunction {
            add { Events.OnUserFunction += value; }
            remove { Events.OnUserFunction -= value; }
        }

        public event IfrxReportEvents_OnBeginDocEventHandler OnBeginDoc {
            add { Events.OnBeginDoc += value; }
            remove { Events.OnBeginDoc -= value; }
        }

        public event IfrxReportEvents_OnEndDocEventHandler OnEndDoc {
            add { Events.OnEndDoc += value; }
            remove { Events.OnEndDoc -= value; }
        }

        public event IfrxReportEvents_OnPrintReportEventHandler OnPrintReport {
            add { Events.OnPrintReport += value; }
            remove { Events.OnPrintReport -= value; }
        }

        public event IfrxReportEvents_OnProgressEventHandler OnProgress {
            add { Events.OnProgress += value; }
            remove { Events.OnProgress -= value; }
        }

        public event IfrxReportEvents_OnProgressStartEventHandler OnProgressStart {
            add { Events.OnProgressStart += value; }
            remove { Events.OnProgressStart -= value; }
        }

        public event IfrxReportEvents_OnProgressStopEventHandler OnProgressStop {
            add { Events.OnProgressStop += value; }
            remove { Events.OnProgressStop -= value; }
        }
    }
}
