using System;
using System.Threading.Tasks;
using Cirrious.CrossCore.Core;

namespace Nortaren.Mobile.Core.DAL
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs the action off the dispatcher's main thread; the returned task completes when it is done.
        /// </summary>
        public static Task RunOnBackgroundThread(this IMvxMainThreadDispatcher dispatcher, Action action)
        {
            return Task.Run(action);
        }

        /// <summary>
        /// Runs the asynchronous work off the dispatcher's main thread; the returned task completes when it is done.
        /// </summary>
        public static Task RunOnBackgroundThread(this IMvxMainThreadDispatcher dispatcher, Func<Task> action)
        {
            return Task.Run(action);
        }
    }
}
