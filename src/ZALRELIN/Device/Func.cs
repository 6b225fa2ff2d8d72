/*
 * Func delegates with covariant results and up to three contravariant arguments.
 */
using System;

namespace ZALRELIN.Device
{
    public delegate TResult Func<out TResult>();
    
    public delegate TResult Func<in T1, out TResult>(T1 arg1);
    
    public delegate TResult Func<in T1, in T2, out TResult>(T1 arg1, T2 arg2);

    public delegate TResult Func<in T1, in T2, in T3, out TResult>(T1 arg1, T2 arg2, T3 arg3);
    
}
