/*
 * Bridges the report's COM connection point to .NET events. Nothing is looked up until the first
 * handler is added: Add then calls Init, which finds the point for the IfrxReportEvents interface
 * and starts the sink list. Every add wraps the handler in a fresh sink helper, advises it and
 * keeps its cookie. Remove finds the helper by delegate, unadvises it, and drops the point when
 * the last one goes, so the next add looks it up again. Add, Remove and Finalize all lock on the
 * provider itself.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace FastReport
{
	/// <summary>
	/// Turns the report's connection point into the events of IfrxReportEvents_Event. As in the
	/// other providers, each handler gets its own sink helper and cookie, kept in one list.
	/// </summary>
	internal sealed class IfrxReportEvents_EventProvider :
		IfrxReportEvents_Event, IDisposable
	{
		private IConnectionPointContainer m_ConnectionPointContainer;
		private ArrayList m_aEventSinkHelpers;
		private IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Only casts the container; an object that is not an IConnectionPointContainer fails here
		/// with InvalidCastException.
		/// </summary>
		public IfrxReportEvents_EventProvider(Object pContainer)
		{
			m_ConnectionPointContainer =
				(IConnectionPointContainer)pContainer;
		}

		private void Init()
		{
			IConnectionPoint pCP;
			// The IID of IfrxReportEvents selects which of the container's points receives the
			// sinks.
			Guid tmpGuid = typeof(IfrxReportEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(
				ref tmpGuid, out pCP);
			m_ConnectionPoint = pCP;
			m_aEventSinkHelpers = new ArrayList();
		}

		private void Add(IfrxReportEvents_SinkHelper pNewSink)
		{
			int dwCookie = 0;

			Monitor.Enter(this);
			try
			{
				// This is true on the first add and on the first add after Remove or Finalize
				// released the point.
				if(m_ConnectionPoint == null)
				{
					Init();
				}
				// The cookie is stored on the sink so that Remove and Finalize can unadvise
				// exactly that connection.
				m_ConnectionPoint.Advise(pNewSink, out dwCookie);
				pNewSink.m_dwCookie = dwCookie;
				m_aEventSinkHelpers.Add(pNewSink);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// A sink holds one delegate, and a delegate equals only one of its own type, so the
		/// first sink that holds eventSink in any field is the one to remove.
		/// </summary>
		private void Remove(Delegate eventSink)
		{
			IfrxReportEvents_SinkHelper pSink;
			int nCount;
			int n;

			Monitor.Enter(this);
			try
			{
				// With a null delegate, or with no sinks since creation or the last release,
				// nothing is removed.
				if(eventSink != null && m_aEventSinkHelpers != null)
				{
					nCount = m_aEventSinkHelpers.Count;
					for(n=0;n<nCount;n++)
					{
						pSink = (IfrxReportEvents_SinkHelper)m_aEventSinkHelpers[n];
						Delegate[] held = new Delegate[] {
							pSink.m_OnClickObjectDelegate, pSink.m_OnBeforePrintDelegate,
							pSink.m_OnAfterPrintDelegate, pSink.m_OnUserFunctionDelegate,
							pSink.m_OnBeginDocDelegate, pSink.m_OnEndDocDelegate,
							pSink.m_OnPrintReportDelegate, pSink.m_OnProgressDelegate,
							pSink.m_OnProgressStartDelegate, pSink.m_OnProgressStopDelegate };
						// If the same handler was added twice, each add made its own sink, and one
						// Remove takes out only the first of them.
						if(Array.IndexOf(held, eventSink) >= 0)
						{
							m_aEventSinkHelpers.RemoveAt(n);
							m_ConnectionPoint.Unadvise(pSink.m_dwCookie);
							// nCount is the count before RemoveAt, so 1 means the removed sink was
							// the last. With two handlers, the first removal keeps the point and
							// the second releases it.
							if(nCount <= 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Every event below follows one pattern: an add always creates a separate sink and
		/// connection, even for a handler already added, and a remove hands the delegate to Remove.
		/// </summary>
		public event IfrxReportEvents_OnClickObjectEventHandler OnClickObject
		{
			add
			{
				IfrxReportEvents_SinkHelper pNewSink = new IfrxReportEvents_SinkHelper();
				pNewSink.m_OnClickObjectDelegate = value;
				Add(pNewSink);
			}
			remove { Remove(value); }
		}

		public event IfrxReportEvents_OnBeforePrintEventHandler OnBeforePrint
		{
			add
			{
				IfrxReportEvents_SinkHelper pNewSink = new IfrxReportEvents_SinkHelper();
				pNewSink.m_OnBeforePrintDelegate = value;
				Add(pNewSink);
			}
			remove { Remove(value); }
		}

		public event IfrxReportEvents_OnAfterPrintEventHandler OnAfterPrint
		{
			add
			{
				IfrxReportEvents_SinkHelper pNewSink = new IfrxReportEvents_SinkHelper();
				pNewSink.m_OnAfterPrintDelegate = value;
				Add(pNewSink);
			}
			remove { Remove(value); }
		}

		public event IfrxReportEvents_OnUserFunctionEventHandler OnUserFunction
		{
			add
			{
				IfrxReportEvents_SinkHelper pNewSink = new IfrxReportEvents_SinkHelper();
				pNewSink.m_OnUserFunctionDelegate = value;
				Add(pNewSink);
			}
			remove { Remove(value); }
		}

		public event IfrxReportEvents_OnBeginDocEventHandler OnBeginDoc
		{
			add
			{
				IfrxReportEvents_SinkHelper pNewSink = new IfrxReportEvents_SinkHelper();
				pNewSink.m_OnBeginDocDelegate = value;
				Add(pNewSink);
			}
			remove { Remove(value); }
		}

		public event IfrxReportEvents_OnEndDocEventHandler OnEndDoc
		{
			add
			{
				IfrxReportEvents_SinkHelper pNewSink = new IfrxReportEvents_SinkHelper();
				pNewSink.m_OnEndDocDelegate = value;
				Add(pNewSink);
			}
			remove { Remove(value); }
		}

		public event IfrxReportEvents_OnPrintReportEventHandler OnPrintReport
		{
			add
			{
				IfrxReportEvents_SinkHelper pNewSink = new IfrxReportEvents_SinkHelper();
				pNewSink.m_OnPrintReportDelegate = value;
				Add(pNewSink);
			}
			remove { Remove(value); }
		}

		public event IfrxReportEvents_OnProgressEventHandler OnProgress
		{
			add
			{
				IfrxReportEvents_SinkHelper pNewSink = new IfrxReportEvents_SinkHelper();
				pNewSink.m_OnProgressDelegate = value;
				Add(pNewSink);
			}
			remove { Remove(value); }
		}

		public event IfrxReportEvents_OnProgressStartEventHandler OnProgressStart
		{
			add
			{
				IfrxReportEvents_SinkHelper pNewSink = new IfrxReportEvents_SinkHelper();
				pNewSink.m_OnProgressStartDelegate = value;
				Add(pNewSink);
			}
			remove { Remove(value); }
		}

		public event IfrxReportEvents_OnProgressStopEventHandler OnProgressStop
		{
			add
			{
				IfrxReportEvents_SinkHelper pNewSink = new IfrxReportEvents_SinkHelper();
				pNewSink.m_OnProgressStopDelegate = value;
				Add(pNewSink);
			}
			remove { Remove(value); }
		}

		public void Dispose()
		{
			// Afterwards the point is null, so a later add would run Init and connect again.
			Finalize();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Unadvises every sink and releases the connection point. Not the finalizer: Dispose
		/// calls it.
		/// </summary>
		public void Finalize()
		{
			Monitor.Enter(this);
			try
			{
				// A null point means no sink is advised, so a repeated call does nothing.
				if(m_ConnectionPoint != null)
				{
					foreach(IfrxReportEvents_SinkHelper pSink in m_aEventSinkHelpers)
					{
						m_ConnectionPoint.Unadvise(pSink.m_dwCookie);
					}
					Marshal.ReleaseComObject(m_ConnectionPoint);
					m_ConnectionPoint = null;
					// Clearing both fields lets a later Add start over through Init.
					m_aEventSinkHelpers = null;
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}
	}
}
