// Stands in for the java.lang classes the app calls: Class and reflection (PopupMenu's helper), Boolean, StringBuilder, Runtime.Exec and Process (logcat).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Java.Lang
{
	public partial class Object
	{
		/// <summary>The object's class, on which fields and methods are looked up by name.</summary>
		public Class Class {
			get { return new Class(GetType()); }
		}

		public static implicit operator Object(bool value)
		{
			return new Boolean(value);
		}
	}

	public sealed class Class : Object
	{
		internal Class(System.Type type)
		{
			Type = type;
		}

		internal System.Type Type { get; private set; }

		public Java.Lang.Reflect.Field GetDeclaredField(string name)
		{
			// Unlike Java's getDeclaredField, which finds only fields the class itself declares,
			// this also searches each base class in turn.
			for (var t = Type; t != null; t = t.BaseType) {
				var field = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (field != null)
					return new Java.Lang.Reflect.Field(field);
			}
			throw new NoSuchFieldException(name);
		}

		public Java.Lang.Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes)
		{
			var types = parameterTypes.Select(x => x.Type).ToArray();
			for (var t = Type; t != null; t = t.BaseType) {
				// Base classes are searched here too, unlike Java's getDeclaredMethod, which
				// throws NoSuchMethodException for an inherited method.
				var method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
				if (method != null)
					return new Java.Lang.Reflect.Method(method);
			}
			throw new NoSuchMethodException(name);
		}

		public override string ToString()
		{
			return "class " + Type.FullName;
		}
	}

	public sealed class Boolean : Object
	{
		public Boolean(bool value)
		{
			Value = value;
		}

		internal bool Value { get; private set; }

		/// <summary>The class of the primitive boolean.</summary>
		public static Class Type {
			get { return new Class(typeof(bool)); }
		}

		public override string ToString()
		{
			return Value ? "true" : "false";
		}
	}

	public class ReflectiveOperationException : System.Exception
	{
		public ReflectiveOperationException(string message) : base(message) { }
	}

	public class NoSuchFieldException : ReflectiveOperationException
	{
		public NoSuchFieldException(string name) : base(name) { }
	}

	public class NoSuchMethodException : ReflectiveOperationException
	{
		public NoSuchMethodException(string name) : base(name) { }
	}

	public sealed class StringBuilder : Object
	{
		readonly System.Text.StringBuilder _builder = new System.Text.StringBuilder();

		public StringBuilder Append(string value)
		{
			_builder.Append(value);
			return this;
		}

		public override string ToString()
		{
			return _builder.ToString();
		}
	}

	public class Runtime : Object
	{
		static readonly Runtime _runtime = new Runtime();

		public static Runtime GetRuntime()
		{
			return _runtime;
		}

		/// <summary>
		/// Runs a device command. The device knows `logcat -d`, which dumps its log and ends.
		/// </summary>
		public Process Exec(string command)
		{
			var words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 2 && words[0] == "logcat" && words[1] == "-d")
				return new Process(AndroidStub.Device.ReadLog());
			throw new Java.IO.IOException("Cannot run program \"" + (words.Length > 0 ? words[0] : "") + "\": error=2, No such file or directory");
		}
	}

	public class Process : Object
	{
		readonly byte[] _output;

		internal Process(string output)
		{
			_output = Encoding.UTF8.GetBytes(output);
		}

		/// <summary>The process's standard output.</summary>
		public Stream InputStream {
			get { return new MemoryStream(_output, false); }
		}

		/// <summary>The log is read whole when the process starts, so nothing is left running.</summary>
		public void Destroy()
		{
		}
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Field : Java.Lang.Object
	{
		readonly FieldInfo _field;

		internal Field(FieldInfo field)
		{
			_field = field;
		}

		/// <summary>Android refuses a private field unless this is set; .NET reflection reads it either way.</summary>
		public bool Accessible { get; set; }

		public Java.Lang.Object Get(Java.Lang.Object obj)
		{
			// Java throws IllegalAccessException here; this stub throws a .NET
			// MemberAccessException that only carries that name in its message.
			if (!Accessible && !_field.IsPublic)
				throw new System.MemberAccessException("IllegalAccessException: " + _field.Name);
			return (Java.Lang.Object)_field.GetValue(obj);
		}
	}

	public sealed class Method : Java.Lang.Object
	{
		readonly MethodInfo _method;

		internal Method(MethodInfo method)
		{
			_method = method;
		}

		public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
		{
			var parameters = _method.GetParameters();
			var values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
				values[i] = args[i] is Java.Lang.Boolean b ? (object)b.Value : args[i];
			// A result that is not a Java.Lang.Object, such as a bool, comes back as null, whereas
			// Java's invoke boxes a primitive result.
			return _method.Invoke(obj, values) as Java.Lang.Object;
		}
	}
}
