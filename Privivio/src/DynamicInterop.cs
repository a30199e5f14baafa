/*
 * Base for classes that bind native functions at run time: a subclass passes a module handle and
 * turns exported names into delegates of type T.
 */
using System;
using System.Runtime.InteropServices;

namespace Privivio
{
	public abstract class DynamicInterop
	{
		private IntPtr _hModule;

		protected DynamicInterop(IntPtr hModule)
		{
			_hModule = hModule;
		}

		protected T GetProcAddress<T>(string name)
				where T : class
		{
			return Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_hModule, name), typeof(T)) as T;
		}
	}
}
