/*
 * Turns a MethodInfo into a delegate that takes the target object as its first argument, either
 * returning the result as object or taking one object argument. Each public method uses reflection
 * to close a private generic helper over T and the method's return or parameter type, then invokes
 * it once. The helper builds a strongly typed delegate with Delegate.CreateDelegate and wraps it
 * to box the result or cast the argument, so later calls skip reflection.
 */
using System;
using System.Reflection;

namespace WelbeRia.PowerSyncPro
{
    public static class ReflectionHelper
    {
        public static Func<T, object> CreateGenericDelegateNoParams<T>(MethodInfo
            method)
            where T : class
        {
            var tParamPair_MethodInfo =
                typeof(ReflectionHelper).
                    GetMethod(nameof(CreateDelegateNoParamsHelper), BindingFlags.NonPublic | BindingFlags.Static);

            var tParamPair_MethodInfo_Generic =
                tParamPair_MethodInfo.MakeGenericMethod(new Type[] { typeof(T), method.ReturnType });

            // Errors from CreateDelegate, such as a signature that does not fit T, arrive wrapped
            // in TargetInvocationException because the helper runs through Invoke.
            var genericMethodDelegate =
                (Func<T, object>)
                tParamPair_MethodInfo_Generic.Invoke(null, new object[] { method });

            return genericMethodDelegate;
        }

        private static Func<TTarget, object> CreateDelegateNoParamsHelper<TTarget, TReturn>(MethodInfo
            method)
            where TTarget : class
        {
            var func = (Func<TTarget, TReturn>)
                       Delegate.CreateDelegate(typeof(Func<TTarget, TReturn>), method);

            // Boxes a value-type result so that one delegate shape serves every return type.
            object genericMethodDelegate(TTarget target) => func(target);

            return genericMethodDelegate;
        }

        public static Action<T, object> CreateGenericDelegateOneParam<T>(MethodInfo
            method)
            where T : class
        {
            var tParamPair_MethodInfo =
                typeof(ReflectionHelper).
                    GetMethod(nameof(CreateDelegateOneParamHelper), BindingFlags.NonPublic | BindingFlags.Static);

            var tParamPair_MethodInfo_Generic =
                tParamPair_MethodInfo.MakeGenericMethod(new Type[] { typeof(T), method.GetParameters()[0].ParameterType });

            var genericMethodDelegate =
                (Action<T, object>)
                tParamPair_MethodInfo_Generic.Invoke(null, new object[] { method });

            return genericMethodDelegate;
        }

        private static Action<TTarget, object> CreateDelegateOneParamHelper<TTarget, TParam>(MethodInfo
            method)
            where TTarget : class
        {
            var func = (Action<TTarget, TParam>)
                       Delegate.CreateDelegate(typeof(Action<TTarget, TParam>), method);

            // The cast throws InvalidCastException when param is not a TParam, and a null param
            // for a value-type TParam throws NullReferenceException.
            void genericMethodDelegate(TTarget target, object param) => func(target, (TParam) param);

            return genericMethodDelegate;
        }
    }
}
