// Stand-in for the engine's COM objects other than the report (there is no COM and no engine
// here): the base that makes each stand-in a COM object, the connection point, the template's
// components and the user dataset.
namespace FastReport {
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Xml;

    [ComImport, Guid("8c5e2f7a-41d3-4b6e-9f02-d7a1c3e58b64")]
    public class ComObjectBase {
    }

    /// <summary>
    /// Each concrete class registers Create in its own static constructor, so that new builds it
    /// as a COM object: Marshal.ReleaseComObject works on it, and its members run as managed code.
    /// Fields are read only by the object's own instance members.
    /// </summary>
    public abstract class ComObject : ComObjectBase {
        protected static IntPtr Create(IntPtr aggregator) {
            return Marshal.GetIUnknownForObject(new object());
        }
    }

    /// <summary>
    /// Keeps the advised sinks in the order they were advised.
    /// </summary>
    public class ConnectionPoint : ComObject, IConnectionPoint {
        private SortedList<int, object> _sinks = new SortedList<int, object>();
        private int _lastCookie;

        static ConnectionPoint() {
            ExtensibleClassFactory.RegisterObjectCreationCallback(Create);
        }

        public void Advise(object pUnkSink, out int pdwCookie) {
            pdwCookie = ++_lastCookie;
            _sinks.Add(pdwCookie, pUnkSink);
        }

        public void Unadvise(int dwCookie) {
            _sinks.Remove(dwCookie);
        }

        internal object[] Sinks {
            get { return new List<object>(_sinks.Values).ToArray(); }
        }

        public void GetConnectionInterface(out Guid pIID) {
            throw new NotImplementedException();
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) {
            throw new NotImplementedException();
        }

        public void EnumConnections(out IEnumConnections ppEnum) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A named element of the loaded template (band, memo, ...). Its state lives in the template.
    /// </summary>
    public class TfrxComponent : ComObject, IfrxComponent {
        private XmlElement _element;
        private TfrxReportClass _report;

        static TfrxComponent() {
            ExtensibleClassFactory.RegisterObjectCreationCallback(Create);
        }

        internal TfrxComponent(XmlElement element, TfrxReportClass report) {
            _element = element;
            _report = report;
        }

        internal XmlElement Element {
            get { return _element; }
        }

        internal TfrxReportClass Report {
            get { return _report; }
        }

        public void FindObject(string ObjectName, out IfrxComponent Obj) {
            Obj = Find(_element, ObjectName, _report);
        }

        internal static bool IsDataBand(XmlElement element) {
            return element.LocalName.EndsWith("Data");
        }

        internal static IfrxComponent Find(XmlElement root, string name, TfrxReportClass report) {
            foreach (XmlElement element in root.SelectNodes(".//*[@Name]")) {
                if (element.GetAttribute("Name") == name)
                    return IsDataBand(element) ? new TfrxDataBand(element, report) : new TfrxComponent(element, report);
            }
            return null;
        }
    }

    /// <summary>
    /// A data band. Setting DataSet writes the dataset's name into DataSetName.
    /// </summary>
    public class TfrxDataBand : TfrxComponent, IfrxDataBand {
        static TfrxDataBand() {
            ExtensibleClassFactory.RegisterObjectCreationCallback(Create);
        }

        internal TfrxDataBand(XmlElement element, TfrxReportClass report) : base(element, report) {
        }

        public IfrxDataSet DataSet {
            get { return Report.FindDataset(Element.GetAttribute("DataSetName")); }
            set { Element.SetAttribute("DataSetName", null == value ? string.Empty : value.Name); }
        }
    }

    /// <summary>
    /// A dataset whose records come from its event handlers: the engine moves through it and reads
    /// its values only by raising OnFirst, OnNext, OnCheckEOF and OnGetValue to the advised sinks.
    /// </summary>
    public class TfrxUserDataSetClass : ComObject, IfrxDataSet, IfrxUserDataSetEvents_Event, IConnectionPointContainer {
        private string _name = string.Empty;
        private string _fields = string.Empty;
        private ConnectionPoint _connectionPoint = new ConnectionPoint();
        private IfrxUserDataSetEvents_EventProvider _provider;

        static TfrxUserDataSetClass() {
            ExtensibleClassFactory.RegisterObjectCreationCallback(Create);
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The field names, one a line.
        /// </summary>
        public string Fields {
            get { return _fields; }
            set { _fields = value; }
        }

        private IfrxUserDataSetEvents_EventProvider Provider {
            get {
                if (null == _provider)
                    _provider = new IfrxUserDataSetEvents_EventProvider(this);
                return _provider;
            }
        }

        public event IfrxUserDataSetEvents_OnGetValueEventHandler OnGetValue {
            add { Provider.add_OnGetValue(value); }
            remove { Provider.remove_OnGetValue(value); }
        }

        public event IfrxUserDataSetEvents_OnCheckEOFEventHandler OnCheckEOF {
            add { Provider.add_OnCheckEOF(value); }
            remove { Provider.remove_OnCheckEOF(value); }
        }

        public event IfrxUserDataSetEvents_OnFirstEventHandler OnFirst {
            add { Provider.add_OnFirst(value); }
            remove { Provider.remove_OnFirst(value); }
        }

        public event IfrxUserDataSetEvents_OnNextEventHandler OnNext {
            add { Provider.add_OnNext(value); }
            remove { Provider.remove_OnNext(value); }
        }

        public event IfrxUserDataSetEvents_OnPriorEventHandler OnPrior {
            add { Provider.add_OnPrior(value); }
            remove { Provider.remove_OnPrior(value); }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) {
            ppCP = _connectionPoint;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) {
            throw new NotImplementedException();
        }

        internal bool HasField(string field) {
            return Array.IndexOf(_fields.Split('\r', '\n'), field) >= 0;
        }

        internal void First() {
            foreach (IfrxUserDataSetEvents sink in _connectionPoint.Sinks)
                sink.OnFirst();
        }

        internal void Next() {
            foreach (IfrxUserDataSetEvents sink in _connectionPoint.Sinks)
                sink.OnNext();
        }

        /// <summary>
        /// With no handler the dataset counts as empty.
        /// </summary>
        internal bool Eof {
            get {
                bool eof = true;
                foreach (IfrxUserDataSetEvents sink in _connectionPoint.Sinks)
                    sink.OnCheckEOF(ref eof);
                return eof;
            }
        }

        internal object GetValue(string field) {
            object value = null;
            foreach (IfrxUserDataSetEvents sink in _connectionPoint.Sinks)
                sink.OnGetValue(field, ref value);
            return value;
        }
    }
}
