// Stand-in for Caliburn v1 (Caliburn.PresentationFramework.RoutedMessaging): results of actions
// and coroutines.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Caliburn.PresentationFramework.RoutedMessaging
{
    public interface IResult
    {
        void Execute(ResultExecutionContext context);
        event EventHandler<ResultCompletionEventArgs> Completed;
    }

    public class ResultExecutionContext
    {
        public ResultExecutionContext(object target, MethodInfo method, object source)
        {
            Target = target;
            Method = method;
            Source = source;
        }

        /// <summary>The model whose action yielded the result.</summary>
        public object Target { get; private set; }
        public MethodInfo Method { get; private set; }
        /// <summary>The element that triggered the action.</summary>
        public object Source { get; private set; }
    }

    public class ResultCompletionEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool WasCancelled { get; set; }
    }

    /// <summary>Runs results one after another, each starting when the previous one completed.</summary>
    public class SequentialResult : IResult
    {
        private readonly IEnumerator<IResult> _enumerator;
        private ResultExecutionContext _context;

        public SequentialResult(IEnumerable<IResult> results)
        {
            _enumerator = results.GetEnumerator();
        }

        public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };

        public void Execute(ResultExecutionContext context)
        {
            _context = context;
            ChildCompleted(null, new ResultCompletionEventArgs());
        }

        private void ChildCompleted(object sender, ResultCompletionEventArgs args)
        {
            var previous = sender as IResult;
            if (previous != null) previous.Completed -= ChildCompleted;

            if (args.Error != null || args.WasCancelled)
            {
                Finish(args);
                return;
            }

            bool moved;
            try
            {
                moved = _enumerator.MoveNext();
            }
            catch (Exception ex)
            {
                Finish(new ResultCompletionEventArgs { Error = ex });
                return;
            }
            if (!moved)
            {
                Finish(new ResultCompletionEventArgs());
                return;
            }

            var next = _enumerator.Current;
            next.Completed += ChildCompleted;
            try
            {
                next.Execute(_context);
            }
            catch (Exception ex)
            {
                ChildCompleted(next, new ResultCompletionEventArgs { Error = ex });
            }
        }

        private void Finish(ResultCompletionEventArgs args)
        {
            _enumerator.Dispose();
            Completed(this, args);
        }
    }
}
