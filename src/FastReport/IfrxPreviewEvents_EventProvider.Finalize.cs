/*
 * Gives the preview events provider the teardown that its Dispose runs: under the provider's own
 * lock, each sink's cookie is unadvised, and then the connection point is released and dropped
 * along with the sink list.
 */
namespace FastReport {
    using System.Runtime.InteropServices;
    using System.Threading;

    internal sealed partial class IfrxPreviewEvents_EventProvider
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
                // A null point means there is nothing to release, so a second call does nothing.
                if (this.m_ConnectionPoint != null)
                {
                    foreach (IfrxPreviewEvents_SinkHelper helper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
