/*
 * Forwards dataset callbacks (get a value, check for end, move to first, next or prior row) to the
 * delegates stored in its public fields. A callback whose delegate is null does nothing, so a
 * subscriber can attach only the events it needs.
 */
using FastReport;

namespace FastReport
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public sealed class IfrxUserDataSetEvents_SinkHelper : IfrxUserDataSetEvents
	{
		public IfrxUserDataSetEvents_OnGetValueEventHandler m_OnGetValueDelegate;

		public IfrxUserDataSetEvents_OnCheckEOFEventHandler m_OnCheckEOFDelegate;

		public IfrxUserDataSetEvents_OnFirstEventHandler m_OnFirstDelegate;

		public IfrxUserDataSetEvents_OnNextEventHandler m_OnNextDelegate;

		public IfrxUserDataSetEvents_OnPriorEventHandler m_OnPriorDelegate;

		public int m_dwCookie;

		/// <summary>
		/// The ref value is passed on as out, so an attached handler must assign it; with no
		/// handler the caller's value comes back unchanged.
		/// </summary>
		public void OnGetValue(object param0, ref object param1)
		{
			if (m_OnGetValueDelegate != null)
			{
				m_OnGetValueDelegate(param0, out param1);
			}
		}

		/// <summary>
		/// Likewise, when no handler is attached, the end flag keeps whatever value the caller
		/// passed in.
		/// </summary>
		public void OnCheckEOF(ref bool param0)
		{
			if (m_OnCheckEOFDelegate != null)
			{
				m_OnCheckEOFDelegate(out param0);
			}
		}

		public void OnFirst()
		{
			if (m_OnFirstDelegate != null)
			{
				m_OnFirstDelegate();
			}
		}

		public void OnNext()
		{
			if (m_OnNextDelegate != null)
			{
				m_OnNextDelegate();
			}
		}

		public void OnPrior()
		{
			if (m_OnPriorDelegate != null)
			{
				m_OnPriorDelegate();
			}
		}

		internal IfrxUserDataSetEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnGetValueDelegate = null;
			m_OnCheckEOFDelegate = null;
			m_OnFirstDelegate = null;
			m_OnNextDelegate = null;
			m_OnPriorDelegate = null;
		}
	}
}
