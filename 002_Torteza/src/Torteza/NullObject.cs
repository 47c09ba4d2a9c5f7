/*
 * Provides extension methods named _ that call the given action or function only when the value
 * isn't null. If the value is null, the function form returns default(TResult).
 */
using System;
using UnityEngine;


namespace Torteza
{
    public static class NullObject
    {
        public static void _<T>(this T obj, Action<T> action)
        {
            if(null != obj)
            {
                action(obj);
            }
        }

        public static TResult _<TSource, TResult>(this TSource obj, Func<TSource, TResult> func)
        {
            return (null != obj)? func(obj) : default(TResult);
        }
    }
}
