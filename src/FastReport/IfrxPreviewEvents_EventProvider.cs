/*
 * Connects .NET event handlers to a COM connection point for preview events. Each handler that is
 * added gets its own SinkHelper, which is advised to the connection point and stored with its
 * cookie. The connection point is looked up lazily on the first add. Removing a handler finds the
 * first helper holding an equal delegate and unadvises it. When that helper was the last entry,
 * the connection point is released so the next add looks it up again. Every add and remove locks
 * on the provider instance.
 */
namespace FastReport {
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;

    /// <summary>
    /// Callback object handed to the connection point; each instance carries one delegate of one
    /// event kind, plus the cookie from its Advise call.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IfrxPreviewEvents_SinkHelper : IfrxPreviewEvents
    {
        public IfrxPreviewEvents_OnClickEventHandler m_OnClickDelegate;
        public IfrxPreviewEvents_OnPageChangedEventHandler m_OnPageChangedDelegate;
        public int m_dwCookie;

        public void OnClick()
        {
            // A helper made for OnPageChanged has no click delegate, so click callbacks that reach
            // it are ignored.
            if (this.m_OnClickDelegate != null)
            {
                this.m_OnClickDelegate();
            }
        }

        public void OnPageChanged(int param0)
        {
            if (this.m_OnPageChangedDelegate != null)
            {
                this.m_OnPageChangedDelegate(param0);
            }
        }

        internal IfrxPreviewEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnClickDelegate = null;
            this.m_OnPageChangedDelegate = null;
        }
    }

    internal sealed partial class IfrxPreviewEvents_EventProvider : IfrxPreviewEvents_Event, IDisposable
    {
        /// <summary>
        /// Holds one helper per added handler of either event; it is null before the first add and
        /// after the last remove.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;
        private IConnectionPointContainer m_ConnectionPointContainer;

        private void Init()
        {
            IConnectionPoint ppCP = null;
            Guid riid = new Guid(new byte[] { 
                0xce, 0x8f, 0xd1, 0x59, 0x87, 0x83, 0x98, 0x4b, 0xb7, 0x2e, 0xe5, 0xc5, 0x3a, 0xb6, 0x57,
                0x5a
             });
            // Asks the container for the connection point of the outgoing interface identified by
            // riid. A COM failure here surfaces as an exception and leaves m_ConnectionPoint null,
            // so the next add retries Init.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out ppCP);
            this.m_ConnectionPoint = ppCP;
            // A fresh list each time, because Init runs only when no connection point is held.
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public event IfrxPreviewEvents_OnClickEventHandler OnClick
        {
            add
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    IfrxPreviewEvents_SinkHelper sinkHelper = new IfrxPreviewEvents_SinkHelper();
                    int pdwCookie = 0;
                    // The helper joins the list only after Advise succeeds, so a failed Advise
                    // leaves nothing behind to remove.
                    this.m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
                    sinkHelper.m_dwCookie = pdwCookie;
                    sinkHelper.m_OnClickDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            remove
            {
                Monitor.Enter(this);
                try
                {
                    // A null list means no handler was ever added or all were removed, so remove
                    // does nothing.
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            while (true)
                            {
                                IfrxPreviewEvents_SinkHelper helper = (IfrxPreviewEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                                // Delegate equality compares target and method. Only the first
                                // matching helper is removed, so a handler added twice needs two
                                // removes.
                                if ((helper.m_OnClickDelegate != null) && helper.m_OnClickDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    // count was read before RemoveAt, so a value of 1 means the
                                    // list is now empty. The list holds helpers of both events.
                                    // With one click handler and one page handler, removing the
                                    // click handler keeps the connection point, and removing the
                                    // second releases it.
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                                // Reaching the end without a match leaves everything unchanged.
                                if (index >= count)
                                {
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
        }

        /// <summary>
        /// Same add and remove scheme as OnClick, sharing its list and its connection point.
        /// </summary>
        public event IfrxPreviewEvents_OnPageChangedEventHandler OnPageChanged
        {
            add
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    IfrxPreviewEvents_SinkHelper sinkHelper = new IfrxPreviewEvents_SinkHelper();
                    int pdwCookie = 0;
                    this.m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
                    sinkHelper.m_dwCookie = pdwCookie;
                    sinkHelper.m_OnPageChangedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            remove
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            while (true)
                            {
                                IfrxPreviewEvents_SinkHelper helper = (IfrxPreviewEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                                if ((helper.m_OnPageChangedDelegate != null) && helper.m_OnPageChangedDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                                if (index >= count)
                                {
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
        }

        /// <summary>
        /// Calls Finalize directly and then suppresses finalization, so the cleanup runs once
        /// rather than again on the finalizer thread.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// pContainer must implement IConnectionPointContainer, or the cast throws.
        /// </summary>
        public IfrxPreviewEvents_EventProvider(object pContainer)
        {
            // No connection point is looked up here; that waits until the first handler is added.
            this.m_ConnectionPointContainer = (IConnectionPointContainer) pContainer;
        }
    }
}
