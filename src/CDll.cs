/*
 * Loads one native library at a time through Kernel32 and calls its exported functions in two
 * ways. The first builds a dynamic method that pushes the given arguments and the function address
 * and issues an unmanaged stdcall calli; the second wraps the address in a delegate of a type the
 * caller supplies. LoadDll first releases any held module and then sets both fields, and FreeDll
 * resets them. GetMethodAddress needs a loaded module, and both call paths go through it, so
 * LoadDll must succeed before any call. Failures are logged and reported as false, null or
 * IntPtr.Zero rather than thrown.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Reflection.Emit;

namespace SystemCore
{
    public class CDll : IDisposable
    {
        /// <summary>
        /// Full path of the current library, used in log messages; FreeDll resets it to empty when
        /// it releases a module.
        /// </summary>
        private string fullFileName = string.Empty;
        /// <summary>
        /// Handle returned by LoadLibrary; IntPtr.Zero means no library is held, which FreeDll and
        /// GetMethodAddress test before doing anything else.
        /// </summary>
        private IntPtr module = IntPtr.Zero;

        /// <summary>
        /// Windows dll method (fileName need win path)
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern IntPtr LoadLibrary(string fileName);
        [DllImport("Kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr module, string methodName);
        [DllImport("Kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr module);

        /// Load dll file
        /// fileName: dll file name
        public bool LoadDll(string fileName)
        {
            // Releasing first means a load that fails below leaves no earlier library held, rather
            // than keeping the previous one.
            FreeDll();

            if (string.IsNullOrEmpty(fileName))
            {
                CLog.Error("Invalid fileName for LoadDll().");
                return false;
            }

            // The name is resolved to a full path through CFile before loading; an empty result
            // ends the load without a log entry here.
            fullFileName = CFile.GetFullPath(fileName);
            if (string.IsNullOrEmpty(fullFileName)) return false;

            try
            {
                // LoadLibrary reports failure by returning IntPtr.Zero rather than throwing, so a
                // zero handle is logged and falls through to the cleanup below.
                module = LoadLibrary(fullFileName);
                if (module != IntPtr.Zero)
                {
                    CLog.Info("Load {0} library and get {1} module.", fullFileName, module);
                    return true;
                }
                else
                    CLog.Error("Load {0} library failed.", fullFileName);
            }
            catch (Exception ex)
            {
                CLog.Error("Load {0} library failed.", ex, fullFileName);
            }

            FreeDll();
            return false;
        }

        /// Implement virtual base class
        public virtual void Dispose()
        {
            // Disposing only releases the native module; the method is virtual so a derived class
            // can add its own cleanup.
            FreeDll();
        }

        /// Free dll file
        public void FreeDll()
        {
            // With no handle held there is nothing to release, so a second FreeDll call, or
            // Dispose after a failed load, returns here.
            if (module == IntPtr.Zero)
                return;

            try
            {
                FreeLibrary(module);
                CLog.Info("Free {0} library by {1} module.", fullFileName, module);
            }
            catch (Exception ex)
            {
                CLog.Error("Free {0} library failed by {1} module.", ex, fullFileName, module);
            }

            // These resets run even when FreeLibrary throws, so the object never keeps a handle it
            // has already tried to release.
            fullFileName = string.Empty;
            module = IntPtr.Zero;
        }

        /// Get method IntPtr by method name from dll file
        /// methodName: dll method name
        public IntPtr GetMethodAddress(string methodName)
        {
            // Both checks return IntPtr.Zero at once, the same value callers test for when an
            // export is not found.
            if (module == IntPtr.Zero || string.IsNullOrEmpty(methodName))
            {
                CLog.Error("Invalid module={0}, methodName={1} for GetMethodAddress().", module, methodName);
                return IntPtr.Zero;
            }

            try
            {
                IntPtr methodPtr = GetProcAddress(module, methodName);
                if (methodPtr != IntPtr.Zero)
                    return methodPtr;
                else
                    CLog.Error("Get {0} method address failed from {1} library.", methodName, fullFileName);
            }
            catch (Exception ex)
            {
                CLog.Error("Get {0} method address failed from {1} library.", ex, methodName, fullFileName);
            }

            return IntPtr.Zero;
        }

        /// Invoke method from dll file
        /// methodName: dll method name
        public object InvokeMedhod(string methodName, CDllParameter[] parameters, Type returnType)
        {
            // A missing export gives null, which is also what a successful call to a function with
            // a void returnType gives.
            IntPtr methodPtr = GetMethodAddress(methodName);
            if (methodPtr == IntPtr.Zero)
                return null;

            // Both arrays stay null when no entry has a Type, and DynamicMethod and Invoke both
            // treat null as no parameters.
            Type[] parameterTypes = null;
            object[] parameterValues = null;
            if (parameters != null)
            {
                // Entries with a null Type are dropped from both the types and the values, so the
                // two arrays stay aligned position by position.
                var types = parameters.Where(parameter => parameter.Type != null).Select(parameter => parameter.Type);
                if (types != null && types.Count() > 0)
                    parameterTypes = types.ToArray();
                var values = parameters.Where(parameter => parameter.Type != null).Select(parameter => parameter.Value);
                if (values != null && values.Count() > 0)
                    parameterValues = values.ToArray();
            }

            try
            {
                // Each call defines a dynamic method, which is freed once it is no longer
                // referenced, so repeated invocations add nothing that stays in the AppDomain.
                DynamicMethod method = new DynamicMethod("MyFunc", returnType, parameterTypes, typeof(CDll).Module);
                ILGenerator ilGenerator = method.GetILGenerator();
                if (parameters != null)
                {
                    // argument counts only the kept entries, as the method's arguments do, while
                    // index also counts skipped ones with a null Type; for example, with
                    // parameters {null-Type, int, int}, the loads are Ldarg 0 and Ldarg 1.
                    for (int index = 0, argument = 0; index < parameters.Length; index++)
                    {
                        if (parameters[index].Type == null)
                            continue;
                        if (parameters[index].ByRef)
                            ilGenerator.Emit(OpCodes.Ldarga, argument++);
                        else
                            ilGenerator.Emit(OpCodes.Ldarg, argument++);
                    }
                }
                // The native address becomes a constant of pointer width: on a 4-byte process it
                // is loaded with Ldc_I4, and on an 8-byte process with Ldc_I8.
                if (IntPtr.Size == 4)
                    ilGenerator.Emit(OpCodes.Ldc_I4, (int)methodPtr);
                else if (IntPtr.Size == 8)
                    ilGenerator.Emit(OpCodes.Ldc_I8, (long)methodPtr);
                else
                {
                    CLog.Error("Get invalid platform size({0}) when methodName={1} from {2} library.", IntPtr.Size, methodName, fullFileName);
                    return null;
                }
                // calli pops the address and then the loaded arguments, and calls with stdcall
                // using the dynamic method's own return and parameter types, so those types must
                // match the native export's signature.
                ilGenerator.EmitCalli(OpCodes.Calli, CallingConvention.StdCall, returnType, parameterTypes);
                ilGenerator.Emit(OpCodes.Ret);

                // The dynamic method is static, so the target is null; values are passed in the
                // order of the kept entries, and a value-type result comes back boxed.
                object result = method.Invoke(null, parameterValues);
                CLog.Verbose("Invoke {0} method and get {1} from {2} library.", methodName, result, fullFileName);
                return result;
            }
            catch (Exception ex)
            {
                CLog.Error("Invoke {0} method failed from {1} library.", ex, methodName, fullFileName);
            }

            return null;
        }

        /// Get delegate from dll file
        /// methodName: dll method name
        public Delegate GetDelegate(string methodName, Type delegateType)
        {
            // The address is looked up before delegateType is checked, so a missing export is
            // logged and returned first.
            IntPtr methodPtr = GetMethodAddress(methodName);
            if (methodPtr == IntPtr.Zero)
                return null;

            if (delegateType == null)
            {
                CLog.Error("Invalid delegateType when methodName={0} for GetDelegate().", methodName);
                return null;
            }

            try
            {
                // The delegate type supplies both the signature and the calling convention; if the
                // call throws, for example because the type is generic, the exception is logged
                // and null is returned.
                Delegate result = Marshal.GetDelegateForFunctionPointer(methodPtr, delegateType);
                if (result != null)
                    return result;
                else
                    CLog.Error("Get {0} delegate failed use delegateType={1} from {2} library.", methodName, delegateType, fullFileName);
            }
            catch (Exception ex)
            {
                CLog.Error("Get {0} delegate failed use delegateType={1} from {2} library.", ex, methodName, delegateType, fullFileName);
            }

            return null;
        }
    }
}
