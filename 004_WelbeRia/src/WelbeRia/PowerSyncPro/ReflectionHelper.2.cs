using System.Reflection;

namespace WelbeRia.PowerSyncPro;

/// <summary>
/// Helper class for working with .NET reflection and delegate creation.
/// </summary>
[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
public static class ReflectionHelper
{
    /// <summary>
    /// Create a generic delegate for a method with no parameters.
    /// </summary>
    /// <remarks>
    /// Both the target object and return object are generic and can be of any type.
    /// </remarks>
    /// <typeparam name="T">Type for the target object.</typeparam>
    /// <param name="method">Method information for the method in the target object.</param>
    /// <returns>Function that calls the method and returns its result.</returns>
    public static Func<T, object> CreateGenericDelegateNoParams<T>(MethodInfo method)
        where T : class
    {
        // The helper is found by its name string, so renaming it makes this lookup return null and
        // the call fail.
        MethodInfo helper = typeof(ReflectionHelper).GetMethod("CreateDelegateNoParamsHelper", BindingFlags.Static | BindingFlags.NonPublic)!;
        // Closing the helper over the method's real return type lets the delegate bind without
        // reflection; a void method cannot be used here.
        MethodInfo generic = helper.MakeGenericMethod(typeof(T), method.ReturnType)!;

        // Reflection runs once here; the returned function then calls the method directly.
        return (Func<T, object>)generic.Invoke(null, new object[] { method })!;
    }

    private static Func<TTarget, object> CreateDelegateNoParamsHelper<TTarget, TReturn>(MethodInfo method)
        where TTarget : class
    {
        // This binds an open instance delegate, so the target object becomes the first argument.
        Func<TTarget, TReturn> methodDelegate = (Func<TTarget, TReturn>)Delegate.CreateDelegate(typeof(Func<TTarget, TReturn>), method);
        return target => methodDelegate(target)!;
    }


    /// <summary>
    /// Create a generic delegate for a method with one parameter.
    /// </summary>
    /// <remarks>
    /// Both the target object and parameter object are generic and can be of any type.
    /// </remarks>
    /// <typeparam name="T">Type for the target object.</typeparam>
    /// <param name="method">Method information for the method in the target object.</param>
    /// <returns>Action that is used to call the method.</returns>
    public static Action<T, object> CreateGenericDelegateOneParam<T>(MethodInfo method)
        where T : class
    {
        MethodInfo helper = typeof(ReflectionHelper).GetMethod("CreateDelegateOneParamHelper", BindingFlags.Static | BindingFlags.NonPublic)!;
        // The method must take exactly one parameter.
        MethodInfo generic = helper.MakeGenericMethod(typeof(T), method.GetParameters()[0].ParameterType)!;

        return (Action<T, object?>)generic.Invoke(null, new object[] { method })!;
    }

    private static Action<TTarget, object?> CreateDelegateOneParamHelper<TTarget, TParam>(MethodInfo method)
        where TTarget : class
    {
        Action<TTarget, TParam> methodDelegate = (Action<TTarget, TParam>)Delegate.CreateDelegate(typeof(Action<TTarget, TParam>), method);
        // A null for a value-type parameter, or an argument of another type, throws here.
        return (target, param) => methodDelegate(target, (TParam)param!);
    }
}
