// Stand-in for the Firebase app (Firebase.FirebaseApp): the dependency check answers Available on a
// later frame. Continuations that callers chain on the stand-in's tasks run on the engine's main
// thread, inside the frame that completes the task, so Unity calls inside them are safe.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum LogLevel { Info }

    public enum DependencyStatus { Available, UnavailableOther }

    public sealed class FirebaseApp
    {
        public static LogLevel LogLevel { get; set; }

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            var source = new TaskCompletionSource<DependencyStatus>();
            EngineLoop.Later(() => MainThreadTasks.Complete(source.Task, () => source.SetResult(DependencyStatus.Available)));
            return source.Task;
        }
    }

    /// <summary>
    /// Completes a task so that its ContinueWith continuations run right away on this (the main)
    /// thread rather than on the thread pool: before completing, each waiting continuation is
    /// pointed at a scheduler that runs tasks inline. Continuations the callers chain from inside
    /// them inherit that scheduler. If the runtime's task internals are not found, the frame waits
    /// for the continuations instead.
    /// </summary>
    internal sealed class MainThreadTasks : TaskScheduler
    {
        static readonly MainThreadTasks inline = new MainThreadTasks();
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        static readonly FieldInfo continuationField = typeof(Task).GetField("m_continuationObject", Private);

        protected override void QueueTask(Task task) { TryExecuteTask(task); }
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => TryExecuteTask(task);
        protected override IEnumerable<Task> GetScheduledTasks() => Array.Empty<Task>();

        internal static void Complete(Task task, Action complete)
        {
            var followers = new List<Task>();
            object waiting = continuationField?.GetValue(task);
            foreach (object c in waiting is IList list ? list : new[] { waiting })
            {
                if (c == null) continue;
                c.GetType().GetField("m_taskScheduler", Private)?.SetValue(c, inline);
                if (c.GetType().GetField("m_task", Private)?.GetValue(c) is Task follower) followers.Add(follower);
            }
            complete();
            foreach (var follower in followers)
            {
                try { follower.Wait(TimeSpan.FromSeconds(10)); }
                catch (AggregateException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }
}
