/*
 * Manages the lifetime of the FastReport COM component and runs reports through it. When
 * CustomRegSvr is set, InitializeService registers a private copy of the DLL under a use count
 * that several processes share. Otherwise it checks that the report class can be created, and
 * registers a copy in the application folder if it cannot. UnloadService undoes the counted
 * registration. ShowReport and ShowDesigner each create a report COM object and bind a DataSet to
 * it through an FrxDataSet kept in the DataSet's ExtendedProperties. They then run the report or
 * the designer, and finally unbind the data and release the object.
 */
namespace FRInterop {
    using System;
    using System.Data;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Microsoft.Win32;
    using System.Collections.Generic;

    /// <summary>
    /// Fastreport向外提供的服务
    /// </summary>
    public class FastReportService : IService {

        /// <summary>
        /// Expands to the full key name under HKEY_CURRENT_USER with a trailing backslash, so that
        /// Registry.GetValue and SetValue can append FRRegSvr as the subkey.
        /// </summary>
        private string _keyName = string.Format(@"{0}{1}Software{1}Fast Reports{1}", 
            Registry.CurrentUser, 
            '\\'
            );

        private static FastReportService _instance;
        /// <summary>
        /// Named FRRegSvrMutex and used only as a marker: while any process holds a handle to it,
        /// RegSvr treats the DLL copy as already registered and only raises the count.
        /// </summary>
        private Mutex _mutex;
        /// <summary>
        /// Held while RegSvr or UnRegSvr runs, so that another process does not read and write the
        /// shared count, or replace the DLL, at the same time.
        /// </summary>
        private Mutex _countMutex = new Mutex(false, "FRRegSvrCountMutex");
        /// <summary>
        /// Both InitializeService and UnloadService read this, so it must keep the same value
        /// between them for the unload to undo the counted registration.
        /// </summary>
        protected bool _customRegSvr = false;
        /// <summary>
        /// Path of the DLL copy that this process registered or found in the registry; UnRegSvr
        /// unregisters and deletes this file when the count reaches zero.
        /// </summary>
        protected string _customFileName = null;

        [DllImport("ole32.dll")]
        private static extern void CoFreeUnusedLibraries();

        /// <summary>
        /// Set only after registration succeeds, so an exception during InitializeService leaves it
        /// false and the Initialize event is not raised.
        /// </summary>
        protected bool _hasInit;

        public bool HasInit {
            get { return _hasInit; }
        }

        public bool CustomRegSvr {
            get { return _customRegSvr; }
            set { _customRegSvr = value; }
        }

        /// <summary>
        /// Created on first read, and the same object is returned on every later read.
        /// </summary>
        public static FastReportService Instance {
            get {
                if (null == _instance)
                    _instance = new FastReportService();
                return _instance;
            }
        }

        /// <summary>
        /// If no FRRegSvrMutex exists, this process is the first one. It deletes any leftover file
        /// whose path is stored in the registry, ignoring errors, and creates and owns the mutex.
        /// It then writes a fresh DLL copy to local application data, registers it per user, and
        /// stores Count 1 and the FilePath. If the mutex already exists, it only increments Count
        /// and reuses the stored path, so a second process raises Count to 2.
        /// </summary>
        private void RegSvr() {
            try {
                _mutex = Mutex.OpenExisting("FRRegSvrMutex");
            } catch (WaitHandleCannotBeOpenedException) {
                string file = Registry.GetValue(_keyName + "FRRegSvr", "FilePath", null) as string;
                try {
                    if (null != file)
                        File.Delete(file);
                } catch {
                }
                _mutex = new Mutex(true, "FRRegSvrMutex");
                _customFileName = FRCOMDLLTag.GenFile();
                RegSvrExWrapper.DllRegisterServerEx(_customFileName);
                Registry.SetValue(_keyName + "FRRegSvr", "Count", 1, RegistryValueKind.DWord);
                Registry.SetValue(_keyName + "FRRegSvr", "FilePath", _customFileName, RegistryValueKind.String);
                return;
            }

            // -1 is the default that GetValue returns when the Count value is absent, and it is
            // treated as a failed read.
            int count = (int)Registry.GetValue(_keyName + "FRRegSvr", "Count", -1);
            if (count == -1)
                throw new Exception("RegSvr Registry Read Failed");
            Registry.SetValue(_keyName + "FRRegSvr", "Count", ++count, RegistryValueKind.DWord);
            // Falls back to the current field value when FilePath is absent.
            _customFileName = Registry.GetValue(_keyName + "FRRegSvr", "FilePath", _customFileName) as string;
        }

        /// <summary>
        /// Creating and releasing a report object at once is only a probe for whether the class is
        /// registered. On any failure, it writes FastReport3.dll into the application base folder
        /// and registers it with currentUser false. If a file with that name already exists there,
        /// CreateNew makes GenFile throw.
        /// </summary>
        private void RegSvrOnce() {
            try {

                FastReport.TfrxReportClass report = new FastReport.TfrxReportClass();
                Marshal.ReleaseComObject(report);
                report = null;

            } catch {
                _customFileName = FRCOMDLLTag.GenFile(
                    AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                    "FastReport3.dll");
                RegSvrExWrapper.DllRegisterServerEx(_customFileName, false);
            }
        }

        private void UnRegSvr() {
            // This process's handle is closed first, so once every process has unloaded, no handle
            // remains and the next RegSvr takes the first-process path.
            _mutex.Close();

            int count = (int)Registry.GetValue(_keyName + "FRRegSvr", "Count", -1);
            if (count == -1)
                throw new Exception("UnRegSvr Registry Read Failed");
            Registry.SetValue(_keyName + "FRRegSvr", "Count", --count, RegistryValueKind.DWord);

            // For example, with two processes loaded the count is 2. The first unload leaves 1 and
            // keeps the file, and the second reaches 0 and removes it. Unregistering and
            // CoFreeUnusedLibraries come before the delete so that COM can let go of the DLL
            // first.
            if (count == 0) {
                RegSvrExWrapper.DllUnRegisterServerEx(_customFileName);
                CoFreeUnusedLibraries();
                File.Delete(_customFileName); 
            }
        }

        /// <summary>
        /// 构造函数,完成FastReport功能的初始化操作
        /// </summary>
        protected FastReportService() {
        }

        /// <summary>
        /// 初始化FastReport组件
        /// </summary>
        public virtual void InitializeService() {
            if (!_hasInit) {
                if (_customRegSvr) {
                    // Holds the cross-process mutex for the whole read-modify-write of the shared
                    // count, and the finally block releases it even when RegSvr throws.
                    _countMutex.WaitOne();
                    try {
                        RegSvr();
                    } finally {
                        _countMutex.ReleaseMutex();
                    }
                } else
                    RegSvrOnce();
                _hasInit = true;

                if (null != Initialize) Initialize(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 销毁FastReport相关服务
        /// </summary>
        public virtual void UnloadService() {
            if (_hasInit) {
                if (_customRegSvr) {
                    _countMutex.WaitOne();
                    try {
                        UnRegSvr();
                    } finally {
                        _countMutex.ReleaseMutex();
                    }
                }
                _hasInit = false;

                if (null != Unload) Unload(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 在预览窗口中显示报表
        /// </summary>
        /// <param name="handler">报表初始化处理器</param>
        /// <param name="bindHandler">ado.net数据与fr数据关系初始化处理器处理</param>
        /// <param name="ds">ADO.NET的DataSet数据绑定</param>
        /// <param name="isShowPrepared">是否调用ShowPreparedReport方法预览报表</param>
        /// <param name="isPrintingNow">如果属性为false则以预览方式显示，否则直接打印</param>
        /// <param name="fr3Streams">已经编译完成的fr3报表数据源</param>
        /// <param name="fr3Paths">编译完成的fr3文件的路径</param>
        public void ShowReport(
            OnInitReportHandler handler, 
            OnBindDataToReportHandler bindHandler,
            DataSet ds, 
            bool isShowPrepared,
            bool isPrintingNow,
            IList<Stream> fr3Streams,
            params string[] fr3Paths) {

            FastReport.TfrxReportClass report = new FastReport.TfrxReportClass();
            // Runs before any data is bound or any template is loaded, so it can set report
            // properties first.
            if (null != handler) 
                handler(report);

            LoadReportDataSource(
                report,
                ds, 
                bindHandler);

            try {
                if (null != fr3Streams) {
                    // A non-null stream list takes precedence and fr3Paths is then ignored. The
                    // first template is prepared with true and each later one with false. With
                    // three streams, the calls are PrepareReport(true), (false), (false), and
                    // their pages are combined in one prepared report.
                    report.LoadReportFromStream(fr3Streams[0]);
                    report.PrepareReport(true);
                    for (int i = 1; i < fr3Streams.Count; i++) {
                        report.LoadReportFromStream(fr3Streams[i]);
                        report.PrepareReport(false);
                    }
                } else {
                    report.LoadReportFromFile(fr3Paths[0]);
                    report.PrepareReport(true);
                    for (int i = 1; i < fr3Paths.Length; i++) {
                        report.LoadReportFromFile(fr3Paths[i]);
                        report.PrepareReport(false);
                    }                
                }

                // isPrintingNow takes priority: when it is true the report is printed and
                // isShowPrepared is not consulted.
                if (!isPrintingNow) {
                    if (!isShowPrepared)
                        report.ShowReport();
                    else
                        report.ShowPreparedReport();
                } else {
                    report.PrintReport();
                }
            } finally {
                // Runs even when loading or showing fails, so the DataSet is unbound and every
                // runtime-callable-wrapper reference to the COM report is released.
                UnLoadReportDataSource(report, ds, bindHandler);
                Marshal.FinalReleaseComObject(report);
                report = null;    
            }
        }

        public void ShowDesigner(int mainHandle, DataSet ds) {
            // Convenience overload that only sets the designer's parent window handle and binds
            // ds, with no template and no saved result.
            ShowDesigner(
                delegate(FastReport.TfrxReport report) { 
                    report.MainWindowHandle = mainHandle; 
                }, 
                null, 
                ds, 
                null, 
                null, 
                null);
        }

        /// <summary>
        /// 在设计器窗口设置报表
        /// </summary>
        /// <param name="handler">报表初始化处理器</param>
        /// <param name="bindHandler">ado.net数据与fr数据关系初始化处理器</param>
        /// <param name="fr3Stream">被编辑的fr3报表显示的指定数据源</param>
        /// <param name="fr3Path">被编辑的fr3报表显示的指定源文件路径</param>
        /// <param name="ds">报表相关联的数据源</param>
        /// <param name="fr3Result">报表设计完成后保存的指定流</param>
        public void ShowDesigner(
            OnInitReportHandler handler,
            OnBindDataToReportHandler bindHandler,
            DataSet ds,
            Stream fr3Stream, 
            string fr3Path,
            Stream fr3Result) {

            FastReport.TfrxReportClass report = new FastReport.TfrxReportClass();
            if (null != handler) 
                handler(report);

            if (null != ds)
                LoadReportDataSource(
                    report,
                    ds,
                    bindHandler);

            try {
                try {
                    // When both a stream and a path are given, both are loaded in that order, so
                    // the file is loaded last.
                    if (null != fr3Stream)
                        report.LoadReportFromStream(fr3Stream);
                    if (null != fr3Path)
                        report.LoadReportFromFile(fr3Path);
                    report.DesignReport();
                } finally {
                    // Unbinding happens once the designer closes and before saving, even when the
                    // designer throws.
                    if (null != ds)
                        UnLoadReportDataSource(report, ds, bindHandler);
                }

                // The report is saved only when the designer returned normally.
                if (null != fr3Result)
                    report.SaveReportToStream(fr3Result);
            } finally {
                Marshal.FinalReleaseComObject(report);
                report = null;            
            }
        }

        /// <summary>
        /// The bind handler is called with false before binding and may set canceled to skip it.
        /// When binding is not canceled, the wrapper is stored in the DataSet's ExtendedProperties
        /// so that UnLoadReportDataSource can find it.
        /// </summary>
        private static void LoadReportDataSource(
                    FastReport.TfrxReportClass report, 
                    DataSet ds, 
                    OnBindDataToReportHandler bindHandler) {
            FrxDataSet frxDs = new FrxDataSet(ds);

            bool canceled = false;
            if (null != bindHandler)
                bindHandler(frxDs, false, out canceled);

            if (!canceled) {
                frxDs.BindToReport(report);
                // Add throws if the key is already present, so a DataSet can be bound to only one
                // report at a time.
                ds.ExtendedProperties.Add("FrxDataSet", frxDs);
            }
        }

        private static void UnLoadReportDataSource(
                FastReport.TfrxReportClass report, 
                DataSet ds, 
                OnBindDataToReportHandler bindHandler) {
            // When binding was canceled nothing was stored, so this is null and the handler
            // receives null.
            FrxDataSet frxDs = ds.ExtendedProperties["FrxDataSet"] as FrxDataSet;

            bool canceled = false;
            if (null != bindHandler)
                bindHandler(frxDs, true, out canceled);

            if (!canceled) {
                frxDs.UnbindFromReport(report);
                ds.ExtendedProperties.Remove("FrxDataSet");
            }
        }

        /// <summary>
        /// 初始化处理事件，在InitializeService方法调用时触发
        /// </summary>
        public event EventHandler Initialize;

        /// <summary>
        /// 销毁处理事件，在UnloadService方法被调用时触发
        /// </summary>
        public event EventHandler Unload;
    }
}
