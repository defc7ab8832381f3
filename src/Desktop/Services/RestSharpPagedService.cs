/*
 * Downloads a result set page by page and hands each page both to the subclass and to the caller.
 * LoadAllPages creates a PaggedServiceState holding the builder, the callbacks and the accumulated
 * items. ContinueLoadPages then sends the GET through ExecuteAsynFor. ResponseHandler processes
 * the page and raises progress, then either advances CurrentPage and asks for the next page or
 * ends the chain. With OnDemandLoading set, the next page waits for LoadNextPage, which resumes
 * from _state. StopLoading ends the chain before the next request is sent or before a response is
 * processed.
 */
using RestSharp;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Evtetro.WMS.Desktop.Services
{
    public abstract class RestSharpPagedService<T> : RestSharpServiceBase where T : new()
    {
        public delegate void FinishedDownloadingPages();
        /// <summary>
        /// Raised from ResponseHandler when the chain ends and no further page will be requested.
        /// </summary>
        public event FinishedDownloadingPages eventFinishedDownloadingPages;

        public delegate void PagedLoadingEvent(object sender, PagedLoadingEventArgs e);
        public event PagedLoadingEvent eventPagedLoading;

        /// <summary>
        /// Taken from the response's TotalRecords only on page 0; later pages leave it unchanged.
        /// </summary>
        public int TotalCount { get; set; }
        /// <summary>
        /// Count of items gathered so far in the current state, updated after each page.
        /// </summary>
        public int CurrentCount { get; private set; }
        public bool OnDemandLoading { get; set; }
        public bool StopLoading { get; set; }

        private Stopwatch stopwatch;
        private double _elapsed;
        /// <summary>
        /// The chain that still has pages to fetch, kept so LoadNextPage can resume it; cleared
        /// when the chain ends.
        /// </summary>
        private PaggedServiceState<T> _state;

        /// <summary>
        /// Receives each page's items before they are added to the state and before the caller's
        /// OnSuccess.
        /// </summary>
        protected abstract void ProcItems(IEnumerable<T> items);

        private string _serviceName = "";
        public RestSharpPagedService()
        {
            _serviceName = "RestSharpPagedService";
        }

        public RestSharpPagedService(string serviceName)
        {
            _serviceName = serviceName;
        }


        protected void LoadAllPages(PagedUriBuilder builder, Action<List<T>> success, Action<Exception> error)
        {
            // This stopwatch times the whole chain; ContinueLoadPages and ResponseHandler read it
            // for per-page and total timings.
            stopwatch = Stopwatch.StartNew();
            LogWriterClass.WriteLog(_serviceName, "Start loading all pages", builder.GetUri().ToString());
            var state = new PaggedServiceState<T>(builder, success, error);
            // _state is only assigned once a full page arrives, so LoadNextPage does nothing until
            // then.
            if (!StopLoading)
                ContinueLoadPages(state);
        }

        public void LoadNextPage()
        {
            if (_state != null && !StopLoading)
                ContinueLoadPages(_state);
        }

        private void ContinueLoadPages(PaggedServiceState<T> state)
        {
            if (state.Builder.CurrentPage > 0)
                LogWriterClass.WriteLog(_serviceName, string.Format("Loading page {0}  Starting Timer: {1}ms ", state.Builder.CurrentPage, stopwatch.ElapsedMilliseconds), "None");
            // Marks when this page's request began, so ResponseHandler can log how long the page
            // took.
            _elapsed = stopwatch.ElapsedMilliseconds;
            if (StopLoading)
                return;

            // Errors go straight to the caller's OnError and leave _state as it was.
            ExecuteAsynFor<ResultsSet<T>>(state.Builder, r => ResponseHandler(r, state), state.OnError);
        }

        protected virtual void ResponseHandler(ResultsSet<T> response, PaggedServiceState<T> state)
        {
            Assert.NotNull(response);
            Assert.NotNull(state);
            if (StopLoading)
                return;
            var items = response.RecordList;
            ProcItems(items);
            state.Items.AddRange(items);
            CurrentCount = state.Items.Count;
            // Only page 0 supplies the total used for progress, e.g. TotalRecords 250 sets
            // TotalCount to 250 for the whole run.
            if (state.Builder.CurrentPage == 0)
                TotalCount = response.TotalRecords;

            var deltaSinceLastCall = stopwatch.ElapsedMilliseconds - _elapsed;
            LogWriterClass.WriteLog(_serviceName,
                string.Format("Loaded page {0}\n in {1}ms Current Records: {2}\n Total Records: {3}\n Server Time: {4}", state.Builder.CurrentPage.ToString(),
                    deltaSinceLastCall, CurrentCount, TotalCount, response.Status.ExecuteTime),
                "Timer: " + stopwatch.ElapsedMilliseconds.ToString());

            if (eventPagedLoading != null)
                eventPagedLoading(this, new PagedLoadingEventArgs(CurrentCount, TotalCount));

            // A page counts as full when it has at least PageSize items, e.g. with PageSize 100,
            // 100 items lead to the next page while 40 or 0 end the chain. In both branches
            // OnSuccess receives only this page's items, not the running list.
            if (items.Count > 0 && items.Count >= response.PageSize && !StopLoading)
            {
                state.OnSuccess(items);
                // The page number is advanced before the state is saved, so a later LoadNextPage
                // fetches the following page.
                state.Builder.CurrentPage++;
                _state = state;
                if (!OnDemandLoading)
                    ContinueLoadPages(state);
            }
            else
            {
                state.OnSuccess(items);
                // Clearing _state makes any further LoadNextPage call a no-op.
                _state = null;
                stopwatch.Stop();
                LogWriterClass.WriteLog(_serviceName, string.Format("Time to load all pages: {0}ms", stopwatch.ElapsedMilliseconds), "None");
                if (eventFinishedDownloadingPages != null)
                    eventFinishedDownloadingPages();
            }
        }
    }

    /// <summary>
    /// Bundle for one chain: the builder whose CurrentPage advances, the caller's callbacks, and
    /// the items gathered so far, starting empty.
    /// </summary>
    public class PaggedServiceState<T>
    {
        public readonly PagedUriBuilder Builder;
        public readonly List<T> Items;
        public readonly Action<List<T>> OnSuccess;
        public readonly Action<Exception> OnError;

        public PaggedServiceState(PagedUriBuilder builder, Action<List<T>> success, Action<Exception> error)
        {
            Assert.NotNull(builder);
            Assert.NotNull(success);
            Assert.NotNull(error);
            Builder = builder;
            OnSuccess = success;
            OnError = error;
            Items = new List<T>();
        }
    }
}
