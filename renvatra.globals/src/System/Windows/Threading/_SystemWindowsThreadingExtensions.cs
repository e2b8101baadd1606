/*
 * Adds extension methods on Dispatcher for running delegates on its thread. The BeginInvoke
 * overloads accept typed Action delegates, so lambdas can be passed without casting. The
 * BeginInvokeSafe variants queue a wrapper that catches and reports exceptions. InvokeSafe runs
 * the action directly when already on the dispatcher thread. Otherwise it runs the action
 * synchronously there, hands any caught exception back to the calling thread and throws a
 * HandoffException built from it. The params-based BeginInvoke and Invoke split the argument array
 * for the priority overloads and use Normal priority.
 */
using RENVATRA;

namespace System.Windows.Threading
{
    public static class _SystemWindowsThreadingExtensions
    {
        /// <summary>
        /// Handy Version of BeginInvoke. The default signature usually requires a delegate parameter
        /// so it can't be passed a lambda expression.
        /// </summary>        
        public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action action)
        {
            // Forwards the action as a Delegate with an empty argument array, so it is invoked
            // with no arguments.
            return dispatcher.BeginInvoke(action, new object[0]);
        }

        public static DispatcherOperation BeginInvoke<T>(this Dispatcher dispatcher, Action<T> action, T arg)
        {
            // The argument is placed in an object array and passed to the delegate's parameter
            // when it runs.
            return dispatcher.BeginInvoke(action, new object[] { arg });
        }

        public static DispatcherOperation BeginInvoke<T1, T2>(this Dispatcher dispatcher, Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            return dispatcher.BeginInvoke(action, new object[] { arg1, arg2 });
        }

        /// <summary>
        /// Same as BeginInvoke(), but generates an alert if the action throws an exception
        /// to avoid the exception going unnoticed.
        /// </summary>        
        public static DispatcherOperation BeginInvokeSafe(this Dispatcher dispatcher, Action action)
        {
            // The try/catch sits inside the queued lambda, so it covers the action when the lambda
            // later runs on the dispatcher thread, not just the queuing call.
            return dispatcher.BeginInvoke(new Action(
                () => { try { action(); } catch (Exception ex) { AppUtilities.ReportException(ex); } }));
        }
        public static DispatcherOperation BeginInvokeSafe<T>(this Dispatcher dispatcher, Action<T> action, T arg)
        {
            return dispatcher.BeginInvoke(new Action<T>(
                _arg => { try { action(_arg); } catch (Exception ex) { AppUtilities.ReportException(ex); } }), arg);
        }
        public static DispatcherOperation BeginInvokeSafe<T1, T2>(this Dispatcher dispatcher, Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            return dispatcher.BeginInvoke(new Action<T1, T2>(
                (_arg1, _arg2) => { try { action(_arg1, _arg2); } catch (Exception ex) { AppUtilities.ReportException(ex); } }), arg1, arg2);
        }

        public static void InvokeSafe(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                // On the dispatcher's own thread the action runs inline, and any exception
                // propagates unwrapped, unlike on the cross-thread path.
                action();
            }
            else
            {
                // Invoke blocks until the lambda finishes. The lambda returns the caught exception
                // as its result instead of throwing, and the calling thread then throws a
                // HandoffException built from it.
                var ex = dispatcher.Invoke(new Func<Exception>(
                    () => { try { action(); return null; } catch (Exception _ex) { return _ex; } })) as Exception;
                if (ex != null) throw new HandoffException(ex);
            }
        }
        public static void InvokeSafe<T>(this Dispatcher dispatcher, Action<T> action, T arg)
        {
            if (dispatcher.CheckAccess())
            {
                action(arg);
            }
            else
            {
                var ex = dispatcher.Invoke(new Func<T, Exception>(
                    _arg => { try { action(_arg); return null; } catch (Exception _ex) { return _ex; } }), arg) as Exception;
                if (ex != null) throw new HandoffException(ex);
            }
        }
        public static void InvokeSafe<T1, T2>(this Dispatcher dispatcher, Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (dispatcher.CheckAccess())
            {
                action(arg1, arg2);
            }
            else
            {
                var ex = dispatcher.Invoke(new Func<T1, T2, Exception>(
                    (_arg1, _arg2) => { try { action(_arg1, _arg2); return null; } catch (Exception _ex) { return _ex; } }), arg1, arg2) as Exception;
                if (ex != null) throw new HandoffException(ex);
            }
        }

        public static TResult InvokeSafe<TResult>(this Dispatcher dispatcher, Func<TResult> action)
        {
            if (dispatcher.CheckAccess())
            {
                return action();
            }
            else
            {
                // result is captured by the closure and assigned on the dispatcher thread. It is
                // read only after Invoke returns and only when no exception came back.
                TResult result = default(TResult);
                var ex = dispatcher.Invoke(new Func<Exception>(
                    () => { try { result = action(); return null; } catch (Exception _ex) { return _ex; } })) as Exception;
                if (ex != null) throw new HandoffException(ex);
                else return result;
            }
        }
        public static void InvokeSafe<T, TResult>(this Dispatcher dispatcher, Func<T, TResult> action, T arg)
        {
            if (dispatcher.CheckAccess())
            {
                // The function's result is discarded on both paths, and only exceptions reach the
                // caller; the two-argument overload below behaves the same way.
                action(arg);
            }
            else
            {
                var ex = dispatcher.Invoke(new Func<T, Exception>(
                    _arg => { try { action(_arg); return null; } catch (Exception _ex) { return _ex; } }), arg) as Exception;
                if (ex != null) throw new HandoffException(ex);
            }
        }
        public static void InvokeSafe<T1, T2, TResult>(this Dispatcher dispatcher, Func<T1, T2, TResult> action, T1 arg1, T2 arg2)
        {
            if (dispatcher.CheckAccess())
            {
                action(arg1, arg2);
            }
            else
            {
                var ex = dispatcher.Invoke(new Func<T1, T2, Exception>(
                    (_arg1, _arg2) => { try { action(_arg1, _arg2); return null; } catch (Exception _ex) { return _ex; } }), arg1, arg2) as Exception;
                if (ex != null) throw new HandoffException(ex);
            }
        }

        public static void Try(this Dispatcher dispatcher, Action action)
        {
            // The action's Try extension is bound as a Func<bool> and run through
            // InvokeSafe<TResult>. It runs synchronously on the dispatcher thread, and its bool
            // result is dropped.
            dispatcher.InvokeSafe<bool>(new Func<bool>(action.Try));
        }

        #region From WPF 4.0 - useful when Microsoft backports this to .NET 3.x

        public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Delegate method, params object[] args)
        {
            // An empty array maps to the overload that takes only the method.
            if (args.Length == 0)
            {
                return dispatcher.BeginInvoke(DispatcherPriority.Normal, method);
            }
            if (args.Length == 1)
            {
                return dispatcher.BeginInvoke(DispatcherPriority.Normal, method, args[0]);
            }
            // With two or more arguments, the first goes as the single argument and the rest are
            // copied into objArray. For example, args {a, b, c} becomes args[0] = a and objArray
            // {b, c}.
            var objArray = new object[args.Length - 1];
            for (int i = 1; i < args.Length; i++)
            {
                objArray[i - 1] = args[i];
            }
            return dispatcher.BeginInvoke(DispatcherPriority.Normal, method, args[0], objArray);
        }

        /// <summary>
        /// Mirrors the BeginInvoke above, but blocks and returns the delegate's result, splitting
        /// args the same way.
        /// </summary>
        public static object Invoke(this Dispatcher dispatcher, Delegate method, params object[] args)
        {
            if (args.Length == 0)
            {
                return dispatcher.Invoke(DispatcherPriority.Normal, method);
            }
            if (args.Length == 1)
            {
                return dispatcher.Invoke(DispatcherPriority.Normal, method, args[0]);
            }
            var objArray = new object[args.Length - 1];
            for (int i = 1; i < args.Length; i++)
            {
                objArray[i - 1] = args[i];
            }
            return dispatcher.Invoke(DispatcherPriority.Normal, method, args[0], objArray);
        }

        #endregion
    }
}
