using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Privivio
{
	public sealed class AssemblyVersionInfo
	{
		private readonly string _companyName;
		private readonly string _productName;
		private readonly string _productDescription;
		private readonly string _productVersion;
		private readonly string _productCopyright;

		private AssemblyVersionInfo(string path, int fieldCount)
		{
			try
			{
				// Defaults are set before the load, so a field whose attribute the assembly lacks
				// stays empty rather than null.
				_companyName = String.Empty;
				_productName = String.Empty;
				_productDescription = String.Empty;
				_productCopyright = String.Empty;

				Assembly assembly = Assembly.ReflectionOnlyLoadFrom(path);

				// Attributes of a reflection-only assembly cannot be instantiated, so each one is
				// matched by its constructor's declaring type and its text is read from the first
				// constructor argument; if an attribute repeats, the last one wins.
				foreach (CustomAttributeData attribute in CustomAttributeData.GetCustomAttributes(assembly))
				{
					if (typeof(AssemblyCompanyAttribute) == attribute.Constructor.DeclaringType)
					{
						_companyName = attribute.ConstructorArguments[0].Value as string;
					}
					else if (typeof(AssemblyProductAttribute) == attribute.Constructor.DeclaringType)
					{
						_productName = attribute.ConstructorArguments[0].Value as string;
					}
					else if (typeof(AssemblyDescriptionAttribute) == attribute.Constructor.DeclaringType)
					{
						_productDescription = attribute.ConstructorArguments[0].Value as string;
					}
					else if (typeof(AssemblyCopyrightAttribute) == attribute.Constructor.DeclaringType)
					{
						_productCopyright = attribute.ConstructorArguments[0].Value as string;
					}
				}

				_productVersion = assembly.GetName().Version.ToString(fieldCount);
			}
			catch (FileNotFoundException)
			{
				_companyName = String.Empty;
				_productName = String.Empty;
				_productDescription = String.Empty;
				_productCopyright = String.Empty;
				_productVersion = String.Empty;
			}
			catch (FileLoadException)
			{
				_companyName = String.Empty;
				_productName = String.Empty;
				_productDescription = String.Empty;
				_productCopyright = String.Empty;
				_productVersion = String.Empty;
			}
			catch (BadImageFormatException)
			{
				_companyName = String.Empty;
				_productName = String.Empty;
				_productDescription = String.Empty;
				_productCopyright = String.Empty;
				_productVersion = String.Empty;
			}
		}

		[DebuggerStepThrough]
		public static AssemblyVersionInfo GetVersionInfo(string path, int fieldCount)
		{
			return new AssemblyVersionInfo(path, fieldCount);
		}

		[DebuggerStepThrough]
		public static AssemblyVersionInfo GetVersionInfo(string path)
		{
			return new AssemblyVersionInfo(path, 4);
		}

		public string CompanyName
		{
			[DebuggerStepThrough]
			get { return _companyName; }
		}

		public string ProductName
		{
			[DebuggerStepThrough]
			get { return _productName; }
		}

		public string ProductDescription
		{
			[DebuggerStepThrough]
			get { return _productDescription; }
		}

		public string ProductVersion
		{
			[DebuggerStepThrough]
			get { return _productVersion; }
		}

		public string ProductCopyright
		{
			[DebuggerStepThrough]
			get { return _productCopyright; }
		}
	}
}
