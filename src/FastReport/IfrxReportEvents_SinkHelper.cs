/*
 * Receives report event callbacks through the IfrxReportEvents interface and forwards each one to
 * the matching public delegate field, doing nothing when that field is null. The fields are
 * public, so the code that registers an instance can assign the handler it wants and store the
 * registration cookie. Any callback whose delegate is unset is a no-op.
 */
using System.Runtime.InteropServices;

namespace FastReport
{
	/// <summary>
	/// ClassInterfaceType.None generates no class interface, so COM clients reach this object only
	/// through IfrxReportEvents, and FHidden hides the type in the type library.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class IfrxReportEvents_SinkHelper : IfrxReportEvents
	{
		public IfrxReportEvents_OnClickObjectEventHandler
			m_OnClickObjectDelegate;
		public IfrxReportEvents_OnBeforePrintEventHandler
			m_OnBeforePrintDelegate;
		public IfrxReportEvents_OnAfterPrintEventHandler
			m_OnAfterPrintDelegate;
		public IfrxReportEvents_OnUserFunctionEventHandler
			m_OnUserFunctionDelegate;
		public IfrxReportEvents_OnBeginDocEventHandler
			m_OnBeginDocDelegate;
		public IfrxReportEvents_OnEndDocEventHandler m_OnEndDocDelegate;
		public IfrxReportEvents_OnPrintReportEventHandler
			m_OnPrintReportDelegate;
		public IfrxReportEvents_OnProgressEventHandler
			m_OnProgressDelegate;
		public IfrxReportEvents_OnProgressStartEventHandler
			m_OnProgressStartDelegate;
		public IfrxReportEvents_OnProgressStopEventHandler
			m_OnProgressStopDelegate;
		/// <summary>
		/// Cookie returned when this sink is registered with a connection point; it stays 0 until
		/// the registering code stores it and is needed later to unregister.
		/// </summary>
		public int m_dwCookie;

		/// <summary>
		/// Only code in this assembly can create a sink, and it starts with every handler null, so
		/// all callbacks are silent until a delegate is assigned.
		/// </summary>
		internal IfrxReportEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnClickObjectDelegate = null;
			m_OnBeforePrintDelegate = null;
			m_OnAfterPrintDelegate = null;
			m_OnUserFunctionDelegate = null;
			m_OnBeginDocDelegate = null;
			m_OnEndDocDelegate = null;
			m_OnPrintReportDelegate = null;
			m_OnProgressDelegate = null;
			m_OnProgressStartDelegate = null;
			m_OnProgressStopDelegate = null;
		}

		public void OnClickObject(IfrxView pObject, int X)
		{
			if (m_OnClickObjectDelegate != null)
			{
				m_OnClickObjectDelegate(pObject, X);
			}
		}

		public void OnBeforePrint(IfrxComponent pComponent)
		{
			if (m_OnBeforePrintDelegate != null)
			{
				m_OnBeforePrintDelegate(pComponent);
			}
		}

		public void OnAfterPrint(IfrxComponent pComponent)
		{
			if (m_OnAfterPrintDelegate != null)
			{
				m_OnAfterPrintDelegate(pComponent);
			}
		}

		/// <summary>
		/// With no handler, the caller receives null as the function result rather than an
		/// exception.
		/// </summary>
		public object OnUserFunction(string FunctionName, object Params)
		{
			if (m_OnUserFunctionDelegate != null)
			{
				return m_OnUserFunctionDelegate(FunctionName, Params);
			}
			else
			{
				return null;
			}
		}

		public void OnBeginDoc(IfrxComponent pReport)
		{
			if (m_OnBeginDocDelegate != null)
			{
				m_OnBeginDocDelegate(pReport);
			}
		}

		public void OnEndDoc(IfrxComponent pReport)
		{
			if (m_OnEndDocDelegate != null)
			{
				m_OnEndDocDelegate(pReport);
			}
		}

		public void OnPrintReport(IfrxComponent pReport)
		{
			if (m_OnPrintReportDelegate != null)
			{
				m_OnPrintReportDelegate(pReport);
			}
		}

		/// <summary>
		/// Stage and Count are passed to the handler unchanged.
		/// </summary>
		public void OnProgress(TfrxReport pSender, int Stage, int Count)
		{
			if (m_OnProgressDelegate != null)
			{
				m_OnProgressDelegate(pSender, Stage, Count);
			}
		}

		public void OnProgressStart()
		{
			if (m_OnProgressStartDelegate != null)
			{
				m_OnProgressStartDelegate();
			}
		}

		public void OnProgressStop()
		{
			if (m_OnProgressStopDelegate != null)
			{
				m_OnProgressStopDelegate();
			}
		}
	}
}
