/*
 * Collects the failures of a group of promises, keyed by each failed promise's index in the input
 * array.
 */
using System;
using System.Collections.Generic;

namespace PromiseLib;

public class AllException : Exception
{
    public Dictionary<int, Exception> ExceptionDic { get; private set; }

    public AllException(Dictionary<int, Exception> exceptionDic)
    {
        ExceptionDic = exceptionDic;
    }
}
