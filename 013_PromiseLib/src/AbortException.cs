/*
 * Exception handed to the Catch handlers of a chained step that is aborted.
 */
using System;

namespace PromiseLib;

public class AbortException : Exception
{
    
}
