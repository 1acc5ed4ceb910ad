/*
 * Holds the state and handlers that every promise step shares: the link to the previous step,
 * whether a following step exists, the pending exception, and the aborted and finished flags.
 * Catch and Finally only queue handlers, which run when CallExceptionAction and CallFinallyAction
 * are reached. WaitFinishWhile and AbortIf block the caller by polling IsFinished every 100 ms.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PromiseLib;

public abstract class PromiseBase
{
    protected List<Action<Exception>> _exceptionActions = new List<Action<Exception>>();
    protected List<Action> _finallyActions = new List<Action>();
    protected bool _haveThen = false;
    protected PromiseBase _prev  = null;
    protected Exception Exception { get; private set; } = null;
    
    internal void SetException(Exception ex)
    {
        Exception = ex;
    }
    
    protected bool HaveException => Exception != null;
    public bool IsAborted { get; protected set; } = false;
    public bool IsFinished { get; protected set; } = false;
    public void Abort()
    {
        // Repeated aborts, and aborts after finishing, do nothing; this also stops the walk up the
        // chain at a step already handled.
        if (IsAborted || IsFinished)
        {
            return;
        }
            
        IsAborted = true;
        if (_haveThen)
        {
            SetException(new AbortException());
            CallExceptionAction();
        }
        CallFinallyAction();
        // Aborting travels toward the head, so earlier unfinished steps stop too and run their
        // Finally handlers.
        _prev?.Abort();
    }
    
    public PromiseBase Catch(Action<Exception> action)
    {
        _exceptionActions.Add(action);
        return this;
    }
    
    public PromiseBase Finally(Action action)
    {
        _finallyActions.Add(action);
        return this;
    }
    
    protected void CallExceptionAction()
    {
        if(HaveException)
        {
            var ex = Exception;
            // Cleared before the handlers run, so a second call for the same failure does nothing.
            SetException(null);
            foreach(var action in _exceptionActions)
            {
                action(ex);
            }
        }
    }
    
    protected void CallFinallyAction()
    {
        IsFinished = true;
        foreach (var action in _finallyActions)
        {
            action();
        }
    }

    public PromiseBase WaitFinishWhile(Func<bool> condintion = null)
    {
        // With no condition the caller waits until the step finishes.
        condintion ??= () => true;
        while (!IsFinished && condintion())
        {
            Thread.Sleep(100);
        }

        return this;
    }

    public PromiseBase AbortIf(Func<bool> condition)
    {
        while (!IsFinished)
        {
            if (condition())
            {
                // Abort sets IsFinished through CallFinallyAction, so the loop ends once the
                // condition has fired.
                Abort();
            }
            else
            {
                Thread.Sleep(100);
            }
        }
        
        return this;
    }
    public abstract PromiseBase Run();
}
