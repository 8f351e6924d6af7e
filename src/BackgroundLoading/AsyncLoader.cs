/*
 * Runs groups of loaders on background threads and tracks them in static lists guarded by one
 * lock: loaders move from pending to completing to completed as each one finishes. LoadBatch
 * registers the loaders, starts a thread for each, and waits up to a timeout for the pending list
 * to empty. It then fires the completion event itself for any loader that did not finish in time.
 * Finally it waits until all completion handlers have returned. The static fields belong to each
 * closed generic type, so AsyncLoader<int> and AsyncLoader<string> keep separate lists and events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace BackgroundLoading
{
    /// <summary> 
    /// 异步加载任务 
    /// </summary> 
    /// <typeparam name="T">异步任务需要加载的数据类型，即异步任务的结果类型</typeparam> 
    internal abstract partial class AsyncLoader<T> : MarshalByRefObject
    {
        #region Begin 日志及保存路径

        /// <summary>
        /// 事件日志
        /// </summary>
        internal delegate void LogHandler(String message);

        /// <summary>
        /// Shared by every loader of the same T. It starts as null in the static constructor.
        /// </summary>
        static private LogHandler logHandler;

        /// <summary>
        /// 事件日志
        /// </summary>
        static public LogHandler Log
        {
            get { return AsyncLoader<T>.logHandler; }
            set { AsyncLoader<T>.logHandler = value; }
        }

        static public String GetAppDirectory()
        {
            String path = Application.StartupPath;
            // Uses the startup folder when it already ends with a separator plus the resource
            // name; otherwise it builds that name under Program Files.
            if (!path.EndsWith(Path.DirectorySeparatorChar + ResourceStrings.StringLookup.GetString2(170)))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ResourceStrings.StringLookup.GetString2(170) + Path.DirectorySeparatorChar);
            // Ensures a trailing separator on either branch, so callers can append file names
            // directly.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                path += Path.DirectorySeparatorChar;
            return path;
        }

        #endregion

        #region Members

        /// <summary>
        /// Signalled by FinishLoad when the last pending loader is removed, which wakes LoadBatch.
        /// </summary>
        private static readonly AutoResetEvent loadingFinishedEvent;

        /// <summary>
        /// Signalled when no loader is pending or still running its handlers; LoadBatch waits on it
        /// before returning.
        /// </summary>
        private static readonly AutoResetEvent handlersFinishedEvent;

        /// <summary>
        /// A single lock guards all three lists, so moving a loader between them is atomic.
        /// </summary>
        private static Object syncRoot;

        private static readonly List<AsyncLoader<T>> pendingLoaders;
        private static readonly List<AsyncLoader<T>> completingLoaders;
        private static readonly List<AsyncLoader<T>> completedLoaders;

        static AsyncLoader()
        {
            AppStartup.Bootstrap.Initialize();
            AsyncLoader<T>.logHandler = null;
            AsyncLoader<T>.loadingFinishedEvent = new AutoResetEvent(false);
            AsyncLoader<T>.handlersFinishedEvent = new AutoResetEvent(false);
            AsyncLoader<T>.syncRoot = new Object();
            AsyncLoader<T>.pendingLoaders = new List<AsyncLoader<T>>();
            AsyncLoader<T>.completingLoaders = new List<AsyncLoader<T>>();
            AsyncLoader<T>.completedLoaders = new List<AsyncLoader<T>>();
        }

        #endregion

        /// <summary> 
        /// 做异步任务的单个步骤  
        /// </summary> 
        public abstract void Load();

        [MethodImpl(MethodImplOptions.NoInlining)]
        static public Object GetSyncRoot()
        {
            return AsyncLoader<T>.syncRoot;
        }

        /// <summary>
        /// Clears the lists and unsignals both events, dropping any loader still in flight; a later
        /// FinishLoad on such a loader does nothing.
        /// </summary>
        static public void ResetState()
        {
            AsyncLoader<T>.pendingLoaders.Clear();
            AsyncLoader<T>.completingLoaders.Clear();
            AsyncLoader<T>.completedLoaders.Clear();
            AsyncLoader<T>.loadingFinishedEvent.Reset();
            AsyncLoader<T>.handlersFinishedEvent.Reset();
        }

        LoadState state;

        /// <summary>
        /// Registers the loader as pending, then runs Load synchronously on the caller's thread,
        /// not on a new one.
        /// </summary>
        static public void StartLoader(AsyncLoader<T> loader)
        {
            lock (AsyncLoader<T>.GetSyncRoot())
                AsyncLoader<T>.pendingLoaders.Add(loader);
            loader.Load();
        }

        /// <summary> 
        /// 批量进行异步任务。 
        /// </summary> 
        /// <param name="loaders">异步任务列表。其中主线程中赋初值，异步任务完成后，将包含异步任务结果。</param> 
        /// <param name="timeoutSeconds">等待的最长秒数</param> 
        /// <remarks>                    
        /// 实例的方法Load()将在另外的线程中自动运行                    
        /// 当线程完成的时候，自动运行实例的事件OnLoadComplete                
        /// 变量loaders是两个线程之间的共享 
        /// </remarks> 
        static public void LoadBatch(List<AsyncLoader<T>> loaders, int timeoutSeconds)
        {
            if (loaders.Count == 0)
            {
                AsyncLoader<T>.Log(ResourceStrings.StringLookup.GetString2(6616));
                return;
            }
            lock (AsyncLoader<T>.GetSyncRoot())
            {
                // Both events are auto-reset, but they may have been left signalled, so they are
                // cleared before the new batch starts.
                AsyncLoader<T>.loadingFinishedEvent.Reset();
                AsyncLoader<T>.handlersFinishedEvent.Reset();
                AsyncLoader<T>.pendingLoaders.AddRange(loaders);
            }
            // Each loader is registered before any thread starts, so a fast loader cannot finish
            // before it is pending.
            foreach (AsyncLoader<T> loader in loaders)
                loader.LoadInBackground();
            // Waits in milliseconds; for example, 30 seconds gives a 30000 ms wait. The result is
            // false if the wait timed out.
            var allLoaded = AsyncLoader<T>.loadingFinishedEvent.WaitOne(timeoutSeconds * 1000, false);
            lock (AsyncLoader<T>.GetSyncRoot())
            {
                AsyncLoader<T>.Log(ResourceStrings.StringLookup.GetString2(6654) + allLoaded + ResourceStrings.StringLookup.GetString2(6694) + AsyncLoader<T>.pendingLoaders.Count + ResourceStrings.StringLookup.GetString2(6702));
                // The caller's list is replaced by the loaders still pending, which are the ones
                // that missed the timeout. It is empty if all finished.
                loaders.Clear();
                loaders.AddRange(AsyncLoader<T>.pendingLoaders);
                // Clearing pending makes a late FinishLoad on these loaders find nothing to
                // remove, so their handlers run only here.
                AsyncLoader<T>.pendingLoaders.Clear();
            }
            foreach (AsyncLoader<T> loader in loaders)
            {
                // Timed-out loaders get the default state, and their handlers get a null
                // exception.
                loader.SetState(default(LoadState));
                if (loader.loadCompleted != null)
                    loader.loadCompleted.Invoke(loader, null);
            }
            // If no handler is still running, the method returns at once; otherwise it blocks
            // until the last handler sets the event.
            lock (AsyncLoader<T>.GetSyncRoot())
                if (AsyncLoader<T>.completingLoaders.Count == 0)
                    return;
            AsyncLoader<T>.handlersFinishedEvent.WaitOne();
        }

        /// <summary> 
        /// 完成异步任务的一切事情 
        /// </summary> 
        internal delegate void LoadCompletedHandler(AsyncLoader<T> al, Exception e);

        LoadCompletedHandler loadCompleted;

        /// <summary> 
        /// 在异步任务完成的时候发生 
        /// </summary> 
        public event LoadCompletedHandler OnLoadComplete
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free add: it retries when another thread changed the delegate between the
                // read and the compare-exchange.
                LoadCompletedHandler current = loadCompleted;
                LoadCompletedHandler previous;
                do
                {
                    previous = current;
                    LoadCompletedHandler combined = (LoadCompletedHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref loadCompleted, combined, previous);
                } while (current != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                LoadCompletedHandler current = loadCompleted;
                LoadCompletedHandler previous;
                do
                {
                    previous = current;
                    LoadCompletedHandler combined = (LoadCompletedHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref loadCompleted, combined, previous);
                } while (current != previous);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoadState GetState()
        {
            return state;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetState(LoadState value)
        {
            state = value;
        }

        /// <summary>
        /// Completes one loader. Removal from the pending list under the lock decides whether this
        /// call owns the completion, so handlers never run twice for a loader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void FinishLoad(LoadState loadState, Exception error)
        {
            var removed = false;
            var allLoaded = false;
            lock (AsyncLoader<T>.GetSyncRoot())
            {
                removed = AsyncLoader<T>.pendingLoaders.Remove(this);
                if (removed)
                {
                    AsyncLoader<T>.completingLoaders.Add(this);
                }
                // Only the call that empties the pending list wakes LoadBatch.
                if (removed && AsyncLoader<T>.pendingLoaders.Count == 0)
                {
                    allLoaded = true;
                }
            }
            if (allLoaded)
                AsyncLoader<T>.loadingFinishedEvent.Set();
            if (removed)
            {
                var allHandled = false;
                // The state is set and handlers are invoked outside the lock, so a handler may
                // call other loader methods without blocking them.
                SetState(loadState);
                if (loadCompleted != null)
                    loadCompleted(this, error);
                lock (AsyncLoader<T>.GetSyncRoot())
                {
                    AsyncLoader<T>.completingLoaders.Remove(this);
                    AsyncLoader<T>.completedLoaders.Add(this);

                    // The handler-finished event is set only once nothing is pending and no other
                    // loader is still inside its handlers.
                    if (AsyncLoader<T>.pendingLoaders.Count == 0 && AsyncLoader<T>.completingLoaders.Count == 0)
                        allHandled = true;
                }
                if (allHandled)
                    AsyncLoader<T>.handlersFinishedEvent.Set();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadInBackground()
        {
            var thread = new Thread(new ThreadStart(Load));
            // A background thread does not keep the process alive if a load is still running at
            // exit.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
