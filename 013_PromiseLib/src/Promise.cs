/*
 * Runs a chain of steps in which each step's result becomes the next step's input, and each step
 * computes on its own thread-pool task. Then links a new step to this one and at once starts a
 * task that blocks until this step's input is signalled. That task then computes and hands the
 * result, any exception and the abort state to the next step. Run on any step walks back through
 * the links to the head and signals its input, which releases the waiting tasks in order. An
 * exception raised in one step is copied forward, so later steps skip their work and the last
 * step's Catch handlers receive it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PromiseLib;

public class Promise<Tin, Tout>: PromiseBase
{
    private readonly Func<Tin, Tout> _resolve;
    private Tin _inputArg;
    /// <summary>
    /// Signalled by SetInputArg; Result blocks on it, so a step never computes before its input is
    /// set.
    /// </summary>
    private readonly ManualResetEvent _init = new (false);

    public Promise(Func<Tin, Tout> resolve)
    {
        _resolve = resolve;
    }

    internal Promise<Tin, Tout> SetInputArg(Tin arg)
    {
        _inputArg = arg;
        _init.Set();
        return this;
    }

    public override PromiseBase Run()
    {
        if(_prev == null)
        {
            // A head step has no input, so it gets the default value, which releases any task
            // waiting in Result.
            SetInputArg(default);
            if (!_haveThen)
            {
                // With no following step there is no linking task to finish this one, so a task is
                // started here to compute it and run its handlers.
                Task.Factory.StartNew(() => FinishPromise(this));
            }
        }
        else
        {
            _prev.Run();
        }
        return this;
    }

    private void ProcessPromise<T>(Promise<Tout, T> promise)
    {
        promise._prev = this;
        _haveThen = true;
        // The task starts now but waits inside Result until this step's input is signalled, either
        // by Run or by the previous step's task.
        Task.Factory.StartNew(() =>
        {
            var res = Result();
            // An aborted step aborts the next one too, so it does no work on a missing input.
            if (IsAborted)
            {
                promise.Abort();
            }
            // Passing the exception forward makes the next step's Result skip its resolve function
            // and return default.
            promise.SetException(Exception);
            promise.SetInputArg(res);

            // The last step in the chain finishes itself; middle steps only clear their own state,
            // which Abort has already done for an aborted step.
            if (!promise._haveThen)
            {
                FinishPromise(promise);
            }
            else if (!IsAborted)
            {
                CallExceptionAction();
                CallFinallyAction();
            }
        });
    }

    private void FinishPromise<To, Ti>(Promise<To, Ti> promise)
    {
        var res = promise.Result();
        if (promise.HaveException && !promise.IsAborted)
        {
            promise.CallExceptionAction();
        }

        if (!promise.IsAborted)
        {
            promise.CallFinallyAction();
        }
    }

    private Tout Result()
    {
        _init.WaitOne();
        if (!HaveException && !IsAborted)    
        {
            try
            {
                return _resolve(_inputArg);
            }
            catch(Exception ex)
            {
                SetException(ex);
            }
        }
        return default;
    }

    public Promise<Tout, T> Then<T>(Func<Tout, Promise<Tout, T>> func)
    {
        Promise<Tout, T> promise = null;
        promise = new Promise<Tout, T>(iniValue =>
        {
            var res = func(iniValue);
            // The inner promise has no previous step to supply its input, so it is released here
            // and computed on this step's task. Rethrowing its exception lets this step's Result
            // record the failure.
            res.SetInputArg(default);
            var dat = res.Result();
            if (res.HaveException)
            {
                throw res.Exception;
            }
            return dat;
        });
        ProcessPromise(promise);

        return promise;
    }
    
    public Promise<Tout, T> Then<T>(Func<Tout, T> func)
    {
        var promise = new Promise<Tout, T>(func);
        ProcessPromise(promise);
        return promise;
    }

    public Promise<Tout, Tout> Then(Action<Tout> action)
    {
        var promise = new Promise<Tout, Tout>(iTout =>
        {
            action(iTout);
            return iTout;
        });
        ProcessPromise(promise);
        return promise;
    }
}
