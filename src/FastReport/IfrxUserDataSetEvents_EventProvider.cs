/*
 * Implements the add and remove accessors of the user-dataset events on top of a COM connection
 * point. The first add runs Init, which looks up the connection point. Every add creates a new
 * IfrxUserDataSetEvents_SinkHelper, calls Advise, and stores the cookie and the single delegate
 * that sink serves. Every remove finds the first sink holding an equal delegate, calls Unadvise
 * and drops it. Removing the last sink releases the connection point and clears the state, so a
 * later add starts over. All accessors lock on the instance, which serializes adds and removes on
 * one provider.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
using System.Threading;

namespace FastReport
{
	internal sealed partial class IfrxUserDataSetEvents_EventProvider :
		IfrxUserDataSetEvents_Event, IDisposable
	{
		/// <summary>
		/// Set once by the constructor and only queried in Init.
		/// </summary>
		private IConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// One sink per successful add, in add order; null before the first add and again after the
		/// last removal.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Null means not yet looked up or already released, and each add tests it to decide
		/// whether to run Init.
		/// </summary>
		private IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// The cast throws InvalidCastException when pContainer lacks IConnectionPointContainer; no
		/// connection is made here.
		/// </summary>
		public IfrxUserDataSetEvents_EventProvider(Object pContainer)
		{
			m_ConnectionPointContainer =
				(IConnectionPointContainer)pContainer;
		}

		private void Init()
		{
			IConnectionPoint pCP;
			// Builds the identifier of the outgoing event interface to look up from a fixed
			// 16-byte array.
			Guid tmpGuid = new Guid(
				new byte[] {178, 174, 179, 206, 237, 120, 207, 68, 189, 
				           105, 117, 156, 164, 148, 132, 82});
		  
			// If this throws, the exception leaves through the add accessor with m_ConnectionPoint
			// still null and no list created, so the next add retries Init.
			m_ConnectionPointContainer.FindConnectionPoint(
				ref tmpGuid, out pCP);
			m_ConnectionPoint = pCP;
			// A new, empty list on every Init, so sinks from before a full release are not carried
			// over.
			m_aEventSinkHelpers = new ArrayList();
		}

		/// <summary>
		/// Each call advises a separate sink, even for a delegate already added; adding one handler
		/// twice makes it run twice per event and takes two removes to undo.
		/// </summary>
		public void add_OnGetValue(IfrxUserDataSetEvents_OnGetValueEventHandler
			 newSink)
		{
			IfrxUserDataSetEvents_SinkHelper pNewSink;
			int dwCookie = 0;
		  
			// Locking on this serializes with every other accessor of the same provider, so lazy
			// Init and the list cannot race.
			Monitor.Enter(this);
			try
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
				pNewSink = new IfrxUserDataSetEvents_SinkHelper();
				// If Advise throws, the sink is never put in the list, so no entry exists that
				// remove could Unadvise with a bad cookie.
				m_ConnectionPoint.Advise(pNewSink, out dwCookie);
				pNewSink.m_dwCookie = dwCookie;
				pNewSink.m_OnGetValueDelegate = newSink;
				m_aEventSinkHelpers.Add(pNewSink);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Sinks created for other events have a null OnGetValue delegate and are skipped. An
		/// unknown handler, or a call before any add, changes nothing.
		/// </summary>
		public void remove_OnGetValue(IfrxUserDataSetEvents_OnGetValueEventHandler
			 eventSink)
		{
			IfrxUserDataSetEvents_SinkHelper pSink;
			int nCount;
			int n;
		  
			Monitor.Enter(this);
			try
			{
				if(m_aEventSinkHelpers != null)
				{
					nCount = m_aEventSinkHelpers.Count;
					for(n=0;n<nCount;n++)
					{
					  
						pSink = (IfrxUserDataSetEvents_SinkHelper)
							m_aEventSinkHelpers[n];
						if(pSink.m_OnGetValueDelegate != null)
						{
							// Delegate equality compares target and method, so an equivalent
							// handler built again still matches.
							if(pSink.m_OnGetValueDelegate.Equals(eventSink))
							{
								// Removing inside the loop is fine because break follows at once,
								// so no later index is read.
								m_aEventSinkHelpers.RemoveAt(n);
								m_ConnectionPoint.Unadvise(pSink.m_dwCookie);
								// nCount was read before RemoveAt, so this means the list is now
								// empty: with one sink nCount is 1 and the connection is released,
								// while with two it is 2 and stays open.
								if(nCount <= 1)
								{
									// Releases the runtime's reference to the connection point;
									// clearing both fields makes the next add run Init again.
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
							}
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
		/// Same flow as add_OnGetValue, but the new sink carries only m_OnCheckEOFDelegate.
		/// </summary>
		public void add_OnCheckEOF(IfrxUserDataSetEvents_OnCheckEOFEventHandler
			 newSink)
		{
			IfrxUserDataSetEvents_SinkHelper pNewSink;
			int dwCookie = 0;
		  
			Monitor.Enter(this);
			try
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
				pNewSink = new IfrxUserDataSetEvents_SinkHelper();
				m_ConnectionPoint.Advise(pNewSink, out dwCookie);
				pNewSink.m_dwCookie = dwCookie;
				pNewSink.m_OnCheckEOFDelegate = newSink;
				m_aEventSinkHelpers.Add(pNewSink);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Matches only on m_OnCheckEOFDelegate; the last removal of any event type releases the
		/// shared connection point.
		/// </summary>
		public void remove_OnCheckEOF(IfrxUserDataSetEvents_OnCheckEOFEventHandler
			 eventSink)
		{
			IfrxUserDataSetEvents_SinkHelper pSink;
			int nCount;
			int n;
		  
			Monitor.Enter(this);
			try
			{
				if(m_aEventSinkHelpers != null)
				{
					nCount = m_aEventSinkHelpers.Count;
					for(n=0;n<nCount;n++)
					{
					  
						pSink = (IfrxUserDataSetEvents_SinkHelper)
							m_aEventSinkHelpers[n];
						if(pSink.m_OnCheckEOFDelegate != null)
						{
							if(pSink.m_OnCheckEOFDelegate.Equals(eventSink))
							{
								m_aEventSinkHelpers.RemoveAt(n);
								m_ConnectionPoint.Unadvise(pSink.m_dwCookie);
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
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Advises a new sink whose only handler is m_OnFirstDelegate.
		/// </summary>
		public void add_OnFirst(IfrxUserDataSetEvents_OnFirstEventHandler
			 newSink)
		{
			IfrxUserDataSetEvents_SinkHelper pNewSink;
			int dwCookie = 0;
		  
			Monitor.Enter(this);
			try
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
				pNewSink = new IfrxUserDataSetEvents_SinkHelper();
				m_ConnectionPoint.Advise(pNewSink, out dwCookie);
				pNewSink.m_dwCookie = dwCookie;
				pNewSink.m_OnFirstDelegate = newSink;
				m_aEventSinkHelpers.Add(pNewSink);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Removes the first sink in add order whose m_OnFirstDelegate equals eventSink.
		/// </summary>
		public void remove_OnFirst(IfrxUserDataSetEvents_OnFirstEventHandler
			 eventSink)
		{
			IfrxUserDataSetEvents_SinkHelper pSink;
			int nCount;
			int n;
		  
			Monitor.Enter(this);
			try
			{
				if(m_aEventSinkHelpers != null)
				{
					nCount = m_aEventSinkHelpers.Count;
					for(n=0;n<nCount;n++)
					{
					  
						pSink = (IfrxUserDataSetEvents_SinkHelper)
							m_aEventSinkHelpers[n];
						if(pSink.m_OnFirstDelegate != null)
						{
							if(pSink.m_OnFirstDelegate.Equals(eventSink))
							{
								m_aEventSinkHelpers.RemoveAt(n);
								m_ConnectionPoint.Unadvise(pSink.m_dwCookie);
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
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Advises a new sink whose only handler is m_OnNextDelegate.
		/// </summary>
		public void add_OnNext(IfrxUserDataSetEvents_OnNextEventHandler newSink)
		{
			IfrxUserDataSetEvents_SinkHelper pNewSink;
			int dwCookie = 0;
		  
			Monitor.Enter(this);
			try
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
				pNewSink = new IfrxUserDataSetEvents_SinkHelper();
				m_ConnectionPoint.Advise(pNewSink, out dwCookie);
				pNewSink.m_dwCookie = dwCookie;
				pNewSink.m_OnNextDelegate = newSink;
				m_aEventSinkHelpers.Add(pNewSink);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Removes at most one matching sink per call, even if the handler was added several times.
		/// </summary>
		public void remove_OnNext(IfrxUserDataSetEvents_OnNextEventHandler eventSink)
		{
			IfrxUserDataSetEvents_SinkHelper pSink;
			int nCount;
			int n;
		  
			Monitor.Enter(this);
			try
			{
				if(m_aEventSinkHelpers != null)
				{
					nCount = m_aEventSinkHelpers.Count;
					for(n=0;n<nCount;n++)
					{
					  
						pSink = (IfrxUserDataSetEvents_SinkHelper)
							m_aEventSinkHelpers[n];
						if(pSink.m_OnNextDelegate != null)
						{
							if(pSink.m_OnNextDelegate.Equals(eventSink))
							{
								m_aEventSinkHelpers.RemoveAt(n);
								m_ConnectionPoint.Unadvise(pSink.m_dwCookie);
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
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Advises a new sink whose only handler is m_OnPriorDelegate.
		/// </summary>
		public void add_OnPrior(IfrxUserDataSetEvents_OnPriorEventHandler
			 newSink)
		{
			IfrxUserDataSetEvents_SinkHelper pNewSink;
			int dwCookie = 0;
		  
			Monitor.Enter(this);
			try
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
				pNewSink = new IfrxUserDataSetEvents_SinkHelper();
				m_ConnectionPoint.Advise(pNewSink, out dwCookie);
				pNewSink.m_dwCookie = dwCookie;
				pNewSink.m_OnPriorDelegate = newSink;
				m_aEventSinkHelpers.Add(pNewSink);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// The release test counts sinks of every event type, so the connection stays open while
		/// handlers for any other event remain.
		/// </summary>
		public void remove_OnPrior(IfrxUserDataSetEvents_OnPriorEventHandler
			 eventSink)
		{
			IfrxUserDataSetEvents_SinkHelper pSink;
			int nCount;
			int n;
		  
			Monitor.Enter(this);
			try
			{
				if(m_aEventSinkHelpers != null)
				{
					nCount = m_aEventSinkHelpers.Count;
					for(n=0;n<nCount;n++)
					{
					  
						pSink = (IfrxUserDataSetEvents_SinkHelper)
							m_aEventSinkHelpers[n];
						if(pSink.m_OnPriorDelegate != null)
						{
							if(pSink.m_OnPriorDelegate.Equals(eventSink))
							{
								m_aEventSinkHelpers.RemoveAt(n);
								m_ConnectionPoint.Unadvise(pSink.m_dwCookie);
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
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Runs the class's Finalize cleanup directly, then GC.SuppressFinalize stops the garbage
		/// collector from running it a second time.
		/// </summary>
		public void Dispose()
		{
			Finalize();
			GC.SuppressFinalize(this);
		}
	}
}
