/*
 * Bridges an ADO.NET DataSet to a FastReport report. Binding creates one FrxDataTable per
 * DataTable, attaches each one to the report, and keeps it in _tables until UnbindFromReport
 * detaches and disposes them. The DataSet is held through a weak reference. BindTableToBand
 * searches only _tables, so it finds tables only after BindToReport.
 */
namespace FRInterop {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using FastReport;
    using System.Runtime.InteropServices;

    /// <summary>
    /// 数据绑定处理器
    /// </summary>
    /// <remarks>
    /// 当使用FastReport报表组件时预览或设计的时候都需要为其提供数据源
    /// 使用Delphi编写Fastreport组件时，需要使用TfrxDataset组件来为其
    /// 添加数据源
    /// </remarks>
    public class FrxDataSet {
        private IList<FrxDataTable> _tables;
        /// <summary>
        /// Weak so that this wrapper does not keep the DataSet alive; once the DataSet is
        /// collected, DataSource and Tables return null.
        /// </summary>
        private WeakReference _reference;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public FrxDataSet() {
            _tables = new List<FrxDataTable>();
        }

        /// <summary>
        /// 创建fastreport与ado.net数据绑定对象
        /// </summary>
        /// <param name="dataSource"></param>
        public FrxDataSet(DataSet dataSource) : this() {
            _reference = new WeakReference(dataSource);
        }

        /// <summary>
        /// 绑定的数据源对象
        /// </summary>
        public DataSet DataSource {
            get { 
                if ((null != _reference ) && _reference.IsAlive) {
                    return _reference.Target as DataSet;
                }
                return null;
            }
            set {
                _reference = new WeakReference(value);
            }
        }

        /// <summary>
        /// ado.net数据表集合
        /// </summary>
        public DataTableCollection Tables {
            get { return DataSource == null ? null : DataSource.Tables; }
        }

        /// <summary>
        /// fastreport与ado.net数据表映射
        /// </summary>
        public IList<FrxDataTable> FrxTables {
            get { return _tables; }
        }

        /// <summary>
        /// 绑定ADO.NET DataSet到Fastreport组件
        /// </summary>
        /// <param name="report">Fastreport中对应Delphi的ReportComponent</param>
        public void BindToReport(FastReport.TfrxReportClass report) {
            // Each call appends new wrappers, so calling it twice without UnbindFromReport leaves
            // two wrappers per table in _tables.
            foreach(DataTable tb in Tables) {
                FrxDataTable frxTb = new FrxDataTable(tb);
                _tables.Add(frxTb);

                frxTb.AssignToReport(true, report);                
            }
        }

        /// <summary>
        /// 从Fastreport组件中分离ADO.NET DataSet
        /// </summary>
        /// <param name="report">Fastreport中对应Delphi的ReportComponent</param>
        public void UnbindFromReport(FastReport.TfrxReportClass report) {
            // Each table is detached from the report before disposal.
            foreach (FrxDataTable tb in _tables) {
                tb.AssignToReport(false, report);
                tb.Dispose();
            }
            // Cleared after the loop because the list cannot change while foreach walks it.
            _tables.Clear();            
        }

        public void BindTableToBand(string table_name, FastReport.TfrxReportClass report, string band_name) { 
            FastReport.IfrxComponent obj;
            (report as FastReport.IfrxComponent).FindObject(band_name, out obj);
            if (obj is FastReport.IfrxDataBand) {
                // A null or empty table name detaches the band. With duplicate table names the
                // last matching wrapper wins, and no match leaves the band unchanged.
                if (table_name == null || table_name == "") {
                    (obj as FastReport.IfrxDataBand).DataSet = null;
                } else {
                    foreach (FrxDataTable fDataTable in _tables) { 
                        if(fDataTable.TableName==table_name){
                            (obj as FastReport.IfrxDataBand).DataSet = fDataTable.FrxTable;
                        }
                    }                    
                }    
            }
            // The found object is released whether or not it was a data band.
            if (null != obj)
                Marshal.ReleaseComObject(obj);
            obj = null; 
        }
    }
}
