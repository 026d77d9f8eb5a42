using System;
using System.Reflection;
using System.Reflection.Emit;
namespace DirectorySync
{
    using System;
    using System.Reflection;
    using System.Reflection.Emit;

    internal class DelegateBinder
    {
        private static readonly ModuleHandle module;

        static DelegateBinder() 
        {
            if(Type.GetTypeFromHandle(DelegateTypeHandleProvider.GetTypeHandle()) != null) {
                module = Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
            }
        }
        public DelegateBinder() { }


        public static void BindStaticDelegates(
            int typeToken,
            int methodToken,
            int declaringTypeToken)
        {
            Type targetType;
            MethodInfo method;

            try
            {
                targetType = 
                    Type.GetTypeFromHandle(module.ResolveTypeHandle(typeToken));
                if (declaringTypeToken == 16777215)
                {
                    method =
                        MethodCaster
                            .ToMethodInfo(
                            MethodBase.GetMethodFromHandle(module.ResolveMethodHandle(methodToken)));
                }
                else
                {
                    method
                        = MethodCaster.ToMethodInfo(
                        MethodBase.GetMethodFromHandle(module.ResolveMethodHandle(methodToken),
                            module.ResolveTypeHandle(declaringTypeToken)));
                }
            }
            catch (Exception)
            {
                throw;
            }

            FieldInfo[] fields = targetType.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField);
            for (var fieldIndex = 0; fieldIndex < FieldArrayLengths.GetFieldCount(fields); fieldIndex++)
            {
                FieldInfo field = fields[fieldIndex];
                try
                {
                    Delegate proxy;
                    if (method.IsStatic)
                    {
                        proxy = Delegate.CreateDelegate(field.FieldType, method);
                    }
                    else
                    {
                        var parameters = method.GetParameters();
                        int argumentCount = ParameterArrayLengths.GetParameterCount(parameters) + 1;
                        var argumentTypes = 
                            TypeArrays.Create(argumentCount);

                        if (method.DeclaringType.IsValueType)
                        {
                            argumentTypes[0] = method.DeclaringType.MakeByRefType();
                        }
                        else
                        {
                            argumentTypes[0] = Type.GetTypeFromHandle(SystemObjectTypeHandleProvider.GetTypeHandle());
                        }

                        for (int argumentIndex = 1; argumentIndex < argumentCount; argumentIndex++)
                        {
                            argumentTypes[argumentIndex] = parameters[argumentIndex - 1].ParameterType;
                        }

                        DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, method.ReturnType, argumentTypes, targetType, true);
                        ILGenerator il = dynamicMethod.GetILGenerator();
                        il.Emit(OpCodes.Ldarg_0);
                        if (argumentCount > 1)
                        {
                            il.Emit(OpCodes.Ldarg_1);
                        }

                        if (argumentCount > 2)
                        {
                            il.Emit(OpCodes.Ldarg_2);
                        }

                        if (argumentCount > 3)
                        {
                            il.Emit(OpCodes.Ldarg_3);
                        }

                        if (argumentCount > 4)
                        {
                            for (int loadIndex = 4; loadIndex < argumentCount; loadIndex++)
                            {
                                il.Emit(OpCodes.Ldarg_S, (byte)loadIndex);
                            }
                        }

                        il.Emit(field.IsFamilyOrAssembly ? OpCodes.Callvirt : OpCodes.Call, method);
                        il.Emit(OpCodes.Ret);

                        proxy = dynamicMethod.CreateDelegate(targetType);
                    }

                    field.SetValue(null, proxy);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
