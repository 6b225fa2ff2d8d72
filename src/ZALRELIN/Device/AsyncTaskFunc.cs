
/*
 * Delegates for work run on an AsyncTask. Each takes the running task first and up to nine typed
 * arguments after it, and returns bool. The arguments are contravariant (in), so a handler that
 * accepts a base type can be assigned where a derived argument type is declared.
 */
namespace ZALRELIN.Device
{
    /// <summary>
    /// The first parameter is always the AsyncTask that runs the delegate, so the work can read or
    /// report through it.
    /// </summary>
    public delegate bool AsyncTaskFunc(AsyncTask task);

    public delegate bool AsyncTaskFunc<in T1>(AsyncTask task, T1 arg1);

    public delegate bool AsyncTaskFunc<in T1, in T2>(AsyncTask task, T1 arg1, T2 arg2);
    
    public delegate bool AsyncTaskFunc<in T1, in T2, in T3>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3);

    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4);

    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4, in T5>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4, in T5, in T6>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6);

    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4, in T5, in T6, in T7>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7);
    
    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4, in T5, in T6, in T7, in T8>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7, T8 arg8);
    
    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4, in T5, in T6, in T7, in T8, in T9>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7, T8 arg8, T9 arg9);
}
