using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.AspNetCore.Components;
using WpfElement = System.Windows.FrameworkElement;

namespace WpfLayout
{
    /// <summary>
    /// Queues delayed renders and calls so that they run through the
    /// dispatcher of the owning component.
    /// </summary>
    public class TaskDispatcher
    {
        /// <summary>
        /// Has no page, and its timer does nothing, so items dispatched to it are never run.
        /// </summary>
        static public TaskDispatcher Discard { get; } = new TaskDispatcher();

        static List<WpfElement> DirtyComponentList = new();

        private static Timer? RenderTimer;

        static readonly TimeSpan DispatchMinTime =
            TimeSpan.FromMilliseconds(50);

        static System.Runtime.CompilerServices.ConditionalWeakTable<ComponentBase, TaskDispatcher> TaskDispatcherCache = new();

        ComponentBase? Page;

        MethodInfo? InvokeAsyncActionMethod;
        MethodInfo? InvokeAsyncFuncMethod;

        /// <summary>
        /// Helps us avoid backing up the dispatcher with a series of
        /// calls outside of blaizor's dispatcher context
        /// </summary>
        Timer? DispatchTimer;

        /// <summary>
        /// Keeps one dispatcher per page in a static cache that holds it only as long as the page
        /// lives. Repeated calls for the same page return the same instance and the same queue.
        /// </summary>
        public static TaskDispatcher Create(ComponentBase page)
        {
            return TaskDispatcherCache.GetValue(page, key => new TaskDispatcher(key));
        }

        /// <annotation>
        /// Builds a dispatcher without a page, used for the Discard instance.
        /// </annotation>
        TaskDispatcher()
        {
            DispatchTimer = new (new TimerCallback((a) => { }));
        }

        /// <annotation>
        /// This version of the constructor uses reflection to find the
        /// InvokeAsync(...) overloads for replaying insufficiently
        /// scoped calls.
        /// </annotation>
        TaskDispatcher(ComponentBase page)
        {
            // The overloads are looked up once here, so a missing one fails at construction rather
            // than at the first dispatch.
            this.Page = page;
            this.InvokeAsyncActionMethod =
                this.FindInvokeMethod(typeof(Action));
            this.InvokeAsyncFuncMethod =
                this.FindInvokeMethod(typeof(Func<Task>));
            this.DispatchTimer =
                new Timer(new TimerCallback(this.DispatchTimerCallback));
        }

        /// <summary>
        /// Concurrent, because the timer callback takes items on a pool thread while calls add
        /// them on the UI thread.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<TaskDispatcherItem> DispatchItemsQueue = new();

        MethodInfo FindInvokeMethod(Type firstParameterType)
        {
            string methodName = "InvokeAsync";

            // InvokeAsync is protected on ComponentBase, hence NonPublic. Matching the exact
            // single parameter type separates the Action overload from the Func<Task> overload.
            MethodInfo[] methodInfos =
                typeof(ComponentBase).GetMethods(
                    BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (MethodInfo methodInfo in methodInfos)
            {
                if (methodInfo.Name == methodName)
                {
                    ParameterInfo[] parameterInfos =
                        methodInfo.GetParameters();

                    if (parameterInfos.Length == 1)
                    {
                        if (parameterInfos[0].ParameterType ==
                            firstParameterType)
                        {
                            return methodInfo;
                        }
                    }
                }
            }

            throw new InvalidOperationException(
                $"Unexpected missing method {methodName} with one parameter " +
                $"of type {firstParameterType}.");
        }

        /// <summary>
        /// Debounces renders: each call restarts the 50 ms timer. Calls at 0, 30 and 60 ms give one
        /// render at about 110 ms. A component marked twice is rendered once.
        /// </summary>
        static public void StateHasChangedAsync(WpfElement component)
        {
            lock (DirtyComponentList)
            {
                if (!DirtyComponentList.Contains(component))
                {
                    DirtyComponentList.Add(component);
                }
            }

            if (null == RenderTimer)
            {
                RenderTimer = new(new TimerCallback(RenderTimerCallback));
            }

            RenderTimer.Change(DispatchMinTime, Timeout.InfiniteTimeSpan);
        }

        static async void RenderTimerCallback(object? a) =>
            await RenderDirtyComponentsNow();

        static async Task RenderDirtyComponentsNow()
        {
            // Takes a snapshot and then clears the list. Components marked during the awaits below
            // join the next batch instead of changing the list being enumerated, which would
            // throw.
            List<WpfElement> workList;

            // Copy and clear happen together, so a component marked from another thread in
            // between is not lost.
            lock (DirtyComponentList)
            {
                workList = new(DirtyComponentList);
                DirtyComponentList.Clear();
            }

            foreach (WpfElement component in workList)
            {
                await component.NotifyWaitingForRender();
            }

            // Callers that await this, such as Refresh, finish only 50 ms after the last render.
            await Task.Delay(DispatchMinTime);
        }

        static public async Task Refresh()
        {
            // Renders at once, and only when something is pending. The render timer is not stopped
            // and may still fire later on whatever has been marked by then.
            if (0 < DirtyComponentList.Count)
            {
                await Task.Run(RenderDirtyComponentsNow);
            }
        }

        public void StartProcess(string fileName)
        {
            Process.Start(fileName);
        }

        public void Dispatch(Delegate @delegate)
        {
            Dispatch(@delegate, DispatchMinTime);
        }

        public void Dispatch(Delegate @delegate, TimeSpan delay)
        {
            // Only Action or Func<Task> exactly is accepted. Any other delegate type throws, even
            // one with the same signature.
            if (@delegate is Action action)
            {
                Dispatch(action, delay);
            }
            else if (@delegate is Func<Task> function)
            {
                Dispatch(function, delay);
            }
            else
            {
                throw new ArgumentException(nameof(@delegate));
            }
        }

        void Dispatch(
            Action action,
            TimeSpan delay)
        {
            DispatchItemsQueue.Enqueue(
                new TaskDispatcherItem(action, false));

            // One timer serves the whole queue, so each call reschedules every waiting item. Items
            // queued 30 ms apart with a 50 ms delay all run 50 ms after the last call.
            DispatchTimer?.Change(delay, Timeout.InfiniteTimeSpan);
        }

        void Dispatch(
            Func<Task> function,
            TimeSpan delay)
        {
            DispatchItemsQueue.Enqueue(
                new TaskDispatcherItem(function, true));

            DispatchTimer?.Change(delay, Timeout.InfiniteTimeSpan);
        }

        public void DispatchIgnoreRetry(Action function)
        {
            object parameter = function;

            // Skips the call if the same Action instance is already waiting. The comparison is by
            // reference, so two separate lambdas with the same body are both queued.
            foreach (var item in DispatchItemsQueue)
            {
                if (!item.IsFunc && item.Parameter == parameter)
                {
                    return;
                }
            }

            DispatchItemsQueue.Enqueue(new(function, false));

            DispatchTimer?.Change(DispatchMinTime, Timeout.InfiniteTimeSpan);
        }

        void DispatchTimerCallback(object? delayObject)
        {
            // Only items queued before this tick run. Items added while invoking wait for the
            // timer that their own Dispatch call rearmed.
            int count = DispatchItemsQueue.Count;

            for (int i = 0; i < count; i++)
            {
                if (!DispatchItemsQueue.TryDequeue(out TaskDispatcherItem? item)) break;

                object[] parameters = new object[] { item.Parameter };

                if (item.IsFunc)
                {
                    // The call goes through the page's InvokeAsync so it runs on the page's
                    // dispatcher. The returned Task is not awaited, so the next item starts
                    // without waiting for it.
                    if (!(InvokeAsyncFuncMethod?.Invoke(
                        Page,
                        parameters) is Task))
                    {
                        throw new NullReferenceException(
                            "Invalid function to dispatch.");
                    }
                }
                else
                {
                    InvokeAsyncActionMethod?.Invoke(Page, parameters);
                }
            }
        }
    }

    /// <summary>
    /// Parameter holds an Action when IsFunc is false and a Func&lt;Task&gt; when it is true.
    /// </summary>
    public record TaskDispatcherItem(object Parameter, bool IsFunc);
}
