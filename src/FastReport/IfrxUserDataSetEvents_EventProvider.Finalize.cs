/*
 * Adds to the user dataset events provider a Finalize that, under the provider's own lock,
 * unadvises each stored sink's cookie and then releases and drops the connection point. It also
 * adds explicit implementations of the five IfrxUserDataSetEvents_Event events, which forward each
 * add and remove to the provider's add_ and remove_ method for the same event.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace FastReport
{
	internal sealed partial class IfrxUserDataSetEvents_EventProvider
	{
		/// <summary>
		/// Unadvises every sink and releases the connection point. Not the finalizer: Dispose
		/// calls it.
		/// </summary>
		public void Finalize()
		{
			Monitor.Enter(this);
			try
			{
				// A null point means there is nothing to release, so a repeated call does nothing.
				if(m_ConnectionPoint != null)
				{
					foreach(IfrxUserDataSetEvents_SinkHelper pSink in m_aEventSinkHelpers)
					{
						m_ConnectionPoint.Unadvise(pSink.m_dwCookie);
					}
					Marshal.ReleaseComObject(m_ConnectionPoint);
					m_ConnectionPoint = null;
					m_aEventSinkHelpers = null;
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Because these are explicit, they are reached only through an IfrxUserDataSetEvents_Event
		/// reference.
		/// </summary>
		event IfrxUserDataSetEvents_OnGetValueEventHandler IfrxUserDataSetEvents_Event.OnGetValue
		{
			add { add_OnGetValue(value); }
			remove { remove_OnGetValue(value); }
		}

		event IfrxUserDataSetEvents_OnCheckEOFEventHandler IfrxUserDataSetEvents_Event.OnCheckEOF
		{
			add { add_OnCheckEOF(value); }
			remove { remove_OnCheckEOF(value); }
		}

		event IfrxUserDataSetEvents_OnFirstEventHandler IfrxUserDataSetEvents_Event.OnFirst
		{
			add { add_OnFirst(value); }
			remove { remove_OnFirst(value); }
		}

		event IfrxUserDataSetEvents_OnNextEventHandler IfrxUserDataSetEvents_Event.OnNext
		{
			add { add_OnNext(value); }
			remove { remove_OnNext(value); }
		}

		event IfrxUserDataSetEvents_OnPriorEventHandler IfrxUserDataSetEvents_Event.OnPrior
		{
			add { add_OnPrior(value); }
			remove { remove_OnPrior(value); }
		}
	}
}
