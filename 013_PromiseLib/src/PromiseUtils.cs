/*
 * Builds promises from values, functions and actions, and groups several promises into one whose
 * result is the array of their results. The Resolve forms signal the input at once, so steps
 * attached with Then start computing without Run. The ResolveWait forms leave the input unset
 * until Run is called somewhere on the chain. Each All form is the matching AllWait followed by
 * Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PromiseLib;

public class PromiseUtils
{
    public static Promise<int, T> Resolve<T>(T value)
    {
        return Resolve<int, T>(value);
    }
    
    public static Promise<Tin, Tout> Resolve<Tin, Tout>(Tout value)
    {
        return Resolve<Tin, Tout>(_ => value).SetInputArg(default);
    }
    
    public static Promise<Tin, Tout> ResolveWait<Tin, Tout>(Tout value)
    {
        return Resolve<Tin, Tout>(_ => value);
    }

    public static Promise<int, T> Resolve<T>(Func<T> func)
    {
        return new Promise<int, T>(_ => func()).SetInputArg(0);
    }

    public static Promise<int, T> ResolveWait<T>(Func<T> func)
    {
        return new Promise<int, T>(_ => func());
    }

    public static Promise<int, int> ResolveWait(Action action)
    {
        return ResolveWait<int>(() =>
        {
            action();
            return 0;
        });
    }

    public static Promise<Tin, Tout> Resolve<Tin, Tout>(Func<Tin, Tout> func)
    {
        return new Promise<Tin, Tout>(func);
    }

    public static Promise<Tin, Tout> Resolve<Tin, Tout>(Func<object, Promise<Tin, Tout>> func)
    {
        return func(null);
    }

    public static Promise<int, Tout[]> AllWait<Tin, Tout>(Promise<Tin, Tout>[] args)
    {
        // Waiting for the group happens inside this step's function, so it blocks a thread-pool
        // task rather than the caller.
        return ResolveWait(() =>
        {
            // Counts the members still pending. Each Finally handler decrements it, and Finally
            // runs on success, on failure and on abort.
            var cnt = args.Length;
            Dictionary<int, Exception> exDic = new();
            Tout[] res = new Tout[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                // Copies the loop index so each callback writes its own slot, keeping input order:
                // the second promise's result lands in res[1] whichever member finishes first.
                var idx = i;
                args[idx]
                    .Then(iRes => res[idx] = iRes)
                    .Catch(ex => RecordException(exDic, idx, ex))
                    .Finally(() => Interlocked.Decrement(ref cnt))
                    .Run();
            }

            while (cnt > 0)
            {
                Thread.Sleep(100);
            }

            // An empty input leaves the count at zero and returns an empty array. Any failure
            // throws instead, which this step's Result records, so Catch on the group receives an
            // AllException.
            if (exDic.Any())
            {
                throw new AllException(exDic);
            }

            return res;
        });
    }
    
    private static Exception RecordException(Dictionary<int, Exception> exDic, int idx, Exception ex)
    {
        // Catch handlers of different members run on separate tasks, so writes to the shared
        // dictionary are serialised.
        lock (exDic)
        {
            exDic[idx] = ex;
        }

        return ex;
    }

    public static Promise<int, Tout[]> AllWait<Tout>(Func<Tout>[] funcs)
    {
        // The members are built unstarted; AllWait starts each one when it calls Run on that
        // member's chain.
        return AllWait(funcs.Select(func => ResolveWait(func)).ToArray());
    }

    public static Promise<int, int[]> AllWait(Action[] args)
    {
        // Each action becomes a function returning 0, so the result array holds only zeros.
        return AllWait(args.Select(a => new Func<int>(() =>
        {
            a();
            return 0;
        })).ToArray());
    }

    public static Promise<int, Tout[]> All<Tout>(Func<Tout>[] funcs)
    {
        var pr = AllWait(funcs);
        pr.Run();
        return pr;
    }

    public static Promise<int, Tout[]> All<Tin, Tout>(Promise<Tin, Tout>[] args)
    {
        var pr = AllWait(args);
        pr.Run();
        return pr;
    }

    public static Promise<int, int[]> All(Action[] args)
    {
        var pr = AllWait(args);
        pr.Run();
        return pr;
    }
}
