/*
 * Runs work on a thread-pool thread through delegate BeginInvoke and reports back through
 * callbacks. DoOperationASync calls one event handler with a fixed argument. DoIterationASync lets
 * a handler fill a feed and then passes each entry to a notify callback. In both, EndAction
 * collects the result, and the finish callback runs only if the work did not throw; every callback
 * runs on the worker thread, not on the thread that called StartAction.
 */
using System;
using Google.GData.Client;
using DataType;

namespace Utilities
{
    public delegate void NotifyDelegate<T>(T t);
    public delegate void OperationDelegate();

    public class DoOperationASync<T> where T : EventArgs, new()
    {
        private T m_Param;
        private EventHandler<T> m_ActionDelegate;
        private OperationDelegate m_Finish;

        private void EndAction(IAsyncResult Ar)
        {
            try
            {
                // StartAction passes the delegate as AsyncState because EndInvoke must be called
                // on it. EndInvoke rethrows any exception from the handler, so the exception ends
                // up here and m_Finish is skipped.
                OperationDelegate OperationAc = (OperationDelegate)(Ar.AsyncState);
                OperationAc.EndInvoke(Ar);
            }
            catch (Exception e)
            {
                TraceWrapper.LogException("EndAction error: " + e.Message, e);
                return;
            }
            m_Finish();
        }

        private void DoAction()
        {
            m_ActionDelegate(this, m_Param);
        }

        public void StartAction()
        {
            OperationDelegate m = new OperationDelegate(this.DoAction);
            m.BeginInvoke(new AsyncCallback(EndAction), m);
        }

        public DoOperationASync(EventHandler<T> ActionDelegate, T param, OperationDelegate finish)
        {
            m_ActionDelegate = ActionDelegate;
            m_Param = param;
            m_Finish = finish;
        }
    }

    public class DoIterationASync<T> where T : Entry, new()
    {
        private NotifyDelegate<T> m_Notify;
        private OperationDelegate m_Finish;
        private EventHandler<FeedWrapper<T>> m_ActionDelegate;

        private void EndAction(IAsyncResult Ar)
        {
            try
            {
                OperationDelegate OperationAc = (OperationDelegate)(Ar.AsyncState);
                OperationAc.EndInvoke(Ar);
            }
            catch (Exception e)
            {
                TraceWrapper.LogException("EndAction error: " + e.Message, e);
                return;
            }
            m_Finish();
        }

        private void DoAction()
        {
            // The handler is expected to set data.m_Feed. If it is left null the loop throws, and
            // EndAction catches that without calling m_Finish.
            FeedWrapper<T> data = new FeedWrapper<T>();
            m_ActionDelegate(this, data);
            foreach(T t in data.m_Feed.Entries)
            {
                m_Notify(t);
            }
        }

        public void StartAction()
        {
            OperationDelegate m = new OperationDelegate(this.DoAction);
            m.BeginInvoke(new AsyncCallback(EndAction), m);
        }

        public DoIterationASync(EventHandler<FeedWrapper<T>> ActionDelegate, NotifyDelegate<T> Notify, OperationDelegate Finish)
        {
            m_ActionDelegate = ActionDelegate;
            m_Notify = Notify;
            m_Finish = Finish;
        }
    }
}
