/*
 * Builds and runs a reflection-based table of API methods. ApiMethodRegistry scans a type's public
 * static methods marked with ApiMethodAttribute and checks that each takes a host and an
 * ApiCallContext first. It turns the remaining parameters into ApiArgument descriptions, stored in
 * an ApiMethodInfo keyed by method name. At call time, ApiMethodInfo.Invoke converts the context's
 * string arguments to typed values and invokes the method, and CreateMetadata describes the same
 * signature as JSON. TimeZoneHelper lists the time zones and resolves the two pseudo IDs accepted
 * for time zone arguments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A null message falls back to the template naming the method.
/// </summary>
internal sealed class UnknownApiMethodException : Exception
{
	private static readonly string MessageTemplate =
		"'{0}' is not recognized as a valid API method.";

	public UnknownApiMethodException(string message, string methodName)
		: base(message ?? String.Format(MessageTemplate, methodName))
	{
	}
}

internal sealed class ApiMethodRegistry
{
	/// <summary>
	/// The first parameter of each API method receives the host, and the second must be
	/// ApiCallContext. Every later parameter becomes an argument, so a method with only those two
	/// gets an empty argument array. A signature that breaks these rules throws during
	/// construction, so one bad method stops the whole registry from being built.
	/// </summary>
	public ApiMethodRegistry(Type implType)
	{
		if (implType == null)
		{
			throw new ArgumentNullException("implType");
		}

		_implType = implType;
		_dict = new Dictionary<string, ApiMethodInfo>();

		foreach (MethodInfo methodInfo in implType.GetMethods(
			BindingFlags.Static | BindingFlags.Public))
		{
			// Only methods with exactly one ApiMethodAttribute declared on them are registered;
			// all others are skipped without error.
			object[] apiMethodAttributes = methodInfo.GetCustomAttributes(typeof(ApiMethodAttribute), false);
			if (apiMethodAttributes.Length == 1)
			{
				ApiMethodAttribute apiMethodAttribute = (ApiMethodAttribute)apiMethodAttributes[0];
				string methodName = apiMethodAttribute.Name;

				ParameterInfo[] parameters = methodInfo.GetParameters();
				if (parameters.Length < 2)
				{
					throw InvalidApiMethodSignature(methodName);
				}
				if (parameters[1].ParameterType != typeof(ApiCallContext))
				{
					throw InvalidApiMethodSignature(methodName);
				}

				ApiArgument[] arguments = new ApiArgument[parameters.Length - 2];
				for (int i = 2; i < parameters.Length; i++)
				{
					ParameterInfo parameter = parameters[i];

					// For a parameter declared as int? this gives a core type of Int32 with
					// signatureIsNullable true; for string it stays false.
					bool signatureIsNullable = parameter.ParameterType.IsGenericType &&
						parameter.ParameterType.GetGenericTypeDefinition() == typeof(Nullable<>);
					Type signatureCoreType = signatureIsNullable ?
						parameter.ParameterType.GetGenericArguments()[0] :
						parameter.ParameterType;

					// Every argument parameter must carry an ApiArgumentAttribute, because without
					// one the [0] index throws.
					ApiArgumentAttribute apiArgumentAttribute =
						(ApiArgumentAttribute)parameter.GetCustomAttributes(
						typeof(ApiArgumentAttribute), false)[0];

					ApiArgumentType type;
					// An explicit attribute type wins; this is the only way to get Json or any
					// type outside the six CLR types mapped below.
					if (apiArgumentAttribute.Type != null)
					{
						type = apiArgumentAttribute.Type.Value;
					}
					else
					{
						switch (signatureCoreType.FullName)
						{
						case "System.String":
							type = ApiArgumentType.String;
							break;
						case "System.Int32":
							type = ApiArgumentType.Int32;
							break;
						case "System.Int64":
							type = ApiArgumentType.Int64;
							break;
						case "System.Boolean":
							type = ApiArgumentType.Bool;
							break;
						case "System.DateTime":
							type = ApiArgumentType.DateTime;
							break;
						case "System.TimeZoneInfo":
							type = ApiArgumentType.TimeZoneInfo;
							break;
						default:
							throw InvalidApiMethodSignature(methodName);
						}
					}

					bool? nullable = apiArgumentAttribute.Nullable;
					// When nullability is not specified, String and Json default to false and
					// every other type follows whether the parameter is Nullable<T>. For example,
					// int? limit becomes nullable and int count becomes required.
					if (nullable == null)
					{
						if (type == ApiArgumentType.String || type == ApiArgumentType.Json)
						{
							nullable = false;
						}
						else
						{
							nullable = signatureIsNullable;
						}
					}

					arguments[i - 2] = new ApiArgument(apiArgumentAttribute.Name, type,
						apiArgumentAttribute.TypeScriptInterface, nullable.Value);
				}

				object[] attrs = methodInfo.GetCustomAttributes(typeof(ApiMethodTagAttribute), false);
				string[] tags = new string[attrs.Length];
				for (int i = 0; i < attrs.Length; ++i)
				{
					tags[i] = ((ApiMethodTagAttribute)attrs[i]).Tag;
				}

				// Entries are keyed by the attribute name, so a second method with the same name
				// replaces the first instead of failing.
				_dict[apiMethodAttribute.Name] = new ApiMethodInfo(methodInfo, methodName,
					arguments, apiMethodAttribute.ResultTypeScriptInterface, tags);
			}
		}
	}

	private Exception InvalidApiMethodSignature(string methodName)
	{
		return new Exception("Invalid API method signature. Method: " + methodName);
	}

	/// <summary>
	/// Returns a new list sorted case-insensitively, while GetMethodInfo and ContainsMethod look
	/// names up with the dictionary's default case-sensitive comparison.
	/// </summary>
	public IEnumerable<string> GetMethodNames()
	{
		List<string> retVal = new List<string>(
			_dict.Keys);
		retVal.Sort(
			delegate(string a, string b)
			{
				return String.Compare(a, b, StringComparison.InvariantCultureIgnoreCase);
			});
		return retVal;
	}

	/// <summary>
	/// Throws UnknownApiMethodException for an unregistered name instead of returning null.
	/// </summary>
	public ApiMethodInfo GetMethodInfo(string name)
	{
		ApiMethodInfo methodInfo;
		if (_dict.TryGetValue(name, out methodInfo))
		{
			return methodInfo;
		}
		throw new UnknownApiMethodException(null, name);
	}

	public bool ContainsMethod(string name)
	{
		return _dict.ContainsKey(name);
	}

	private Type _implType;

	private Dictionary<string, ApiMethodInfo> _dict;
}

/// <summary>
/// Marks a public static method for ApiMethodRegistry with its API name, which may not be null, and
/// an optional result interface name.
/// </summary>
internal sealed class ApiMethodAttribute : Attribute
{
	private string _name;
	private string _resultTypeScriptInterface;

	public ApiMethodAttribute(string name)
	{
		if (name == null)
		{
			throw new ArgumentNullException("name");
		}
		_name = name;
	}

	public ApiMethodAttribute(string name, string resultTypeScriptInterface)
	{
		if (name == null)
		{
			throw new ArgumentNullException("name");
		}
		_name = name;
		_resultTypeScriptInterface = resultTypeScriptInterface;
	}

	public string Name
	{
		get { return _name; }
	}

	public string ResultTypeScriptInterface
	{
		get { return _resultTypeScriptInterface; }
	}
}

/// <summary>
/// Registered description of one API method: its reflection handle, wire name, arguments in
/// parameter order, result interface name and tags.
/// </summary>
internal sealed class ApiMethodInfo
{
	public ApiMethodInfo(MethodInfo methodInfo, string name,
		ApiArgument[] arguments, string resultTypeScriptInterface,
		string[] tags)
	{
		MethodInfo = methodInfo;
		Name = name;
		Arguments = arguments;
		ResultTypeScriptInterface = resultTypeScriptInterface;
		Tags = tags;
	}

	public MethodInfo MethodInfo
	{
		get { return _methodInfo; }
		private set { _methodInfo = value; }
	}

	public string Name
	{
		get { return _name; }
		private set { _name = value; }
	}

	public ApiArgument[] Arguments
	{
		get { return _arguments; }
		private set { _arguments = value; }
	}

	public string ResultTypeScriptInterface
	{
		get { return _resultTypeScriptInterface; }
		private set { _resultTypeScriptInterface = value; }
	}

	public string[] Tags
	{
		get { return _tags; }
		private set { _tags = value; }
	}

	/// <summary>
	/// Arguments arrive as strings in context.Args, and any key that matches no declared argument
	/// rejects the call before conversion starts. Each value is converted according to its declared
	/// type, and a missing value is allowed only for nullable arguments. Failures from Parse or
	/// from the time zone lookup propagate to the caller.
	/// </summary>
	public object Invoke(ApiCallContext context, object host)
	{
		foreach (string argKey in context.Args.AllKeys)
		{
			if (Array.FindIndex(Arguments, delegate(ApiArgument o) {
				return o.Name == argKey; } ) == -1)
			{
				throw new Exception("Unknown API argument " + argKey + ".");
			}
		}

		object[] parameters = new object[Arguments.Length + 2];
		parameters[0] = host;
		parameters[1] = context;

		for (int index = 0; index < Arguments.Length; index++)
		{
			ApiArgument argument = Arguments[index];

			// A null result here is treated as a missing argument.
			string serializedValue = StringNormalizer.Normalize(context.Args[argument.Name]);

			object value;
			if (serializedValue == null)
			{
				if (!argument.Nullable)
				{
					throw new Exception("Missing API argument " + argument.Name + ".");
				}
				value = null;
			}
			else
			{
				switch (argument.Type)
				{
				case ApiArgumentType.String:
					value = serializedValue;
					break;
				case ApiArgumentType.Int32:
					value = Int32.Parse(serializedValue, CultureInfo.InvariantCulture);
					break;
				case ApiArgumentType.Int64:
					value = Int64.Parse(serializedValue, CultureInfo.InvariantCulture);
					break;
				case ApiArgumentType.Bool:
					// Only the exact lowercase strings are accepted, so True or 1 throw.
					switch (serializedValue)
					{
					case "true":
						value = true;
						break;
					case "false":
						value = false;
						break;
					default:
						throw new Exception("Invalid boolean value.");
					}
					break;
				case ApiArgumentType.DateTime:
					// Requires exactly the pattern year-month-day, then a T, then hours, minutes
					// and seconds, with no fractional seconds or offset.
					value = DateTime.ParseExact(serializedValue, "yyyy-MM-ddTHH\\:mm\\:ss",
						CultureInfo.InvariantCulture);
					break;
				case ApiArgumentType.TimeZoneInfo:
					value = TimeZoneHelper.FindTimeZoneById(serializedValue);
					break;
				// Json arguments and any other declared type are passed on as the raw string.
				default:
					value = serializedValue;
					break;
				}
			}
			parameters[index + 2] = value;
		}

		try
		{
			// The target is null because registered methods are static; the host travels as the
			// first parameter instead.
			return MethodInfo.Invoke(null, parameters);
		}
		catch (TargetInvocationException ex)
		{
			// Unwrapping lets callers see the method's own exception instead of the reflection
			// wrapper. The helper runs first because throwing an existing exception object
			// restarts its stack trace.
			if (ex.InnerException == null)
			{
				throw;
			}
			ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex.InnerException);
			throw ex.InnerException;
		}
	}

	/// <summary>
	/// Describes the method's name and arguments as JSON. includeInstanceID prepends a required
	/// string argument named instanceID, and DateTime and TimeZoneInfo arguments are reported as
	/// strings because that is how they are sent.
	/// </summary>
	public JObject CreateMetadata(bool includeInstanceID)
	{
		JObject retVal = new JObject();
		retVal["name"] = Name;
		JArray args = new JArray();
		if (includeInstanceID)
		{
			JObject instanceIDArg = new JObject();
			instanceIDArg["name"] = "instanceID";
			instanceIDArg["type"] = "string";
			instanceIDArg["nullable"] = false;
			args.Add(instanceIDArg);
		}
		for (int index = 0; index < Arguments.Length; index++)
		{
			ApiArgument argument = Arguments[index];
			JObject argJson = new JObject();
			argJson["name"] = argument.Name;
			switch (argument.Type)
			{
			case ApiArgumentType.String:
			case ApiArgumentType.TimeZoneInfo:
			case ApiArgumentType.DateTime:
				argJson["type"] = "string";
				break;
			case ApiArgumentType.Int32:
			case ApiArgumentType.Int64:
				argJson["type"] = "number";
				break;
			case ApiArgumentType.Bool:
				argJson["type"] = "bool";
				break;
			case ApiArgumentType.Json:
				argJson["type"] = "json";
				break;
			}
			argJson["nullable"] = argument.Nullable;
			args.Add(argJson);
		}
		retVal["args"] = args;
		return retVal;
	}

	private MethodInfo _methodInfo;
	private string _name;
	private ApiArgument[] _arguments;
	private string _resultTypeScriptInterface;
	private string[] _tags;
}

/// <summary>
/// Adds one tag to an API method; the registry collects every such tag into ApiMethodInfo.Tags.
/// </summary>
internal sealed class ApiMethodTagAttribute : Attribute
{
	private string _tag;

	public ApiMethodTagAttribute(string tag)
	{
		Tag = tag;
	}

	public string Tag
	{
		get { return _tag; }
		set { _tag = value; }
	}
}

/// <summary>
/// Accepts two pseudo IDs, $Local and $UTC, alongside the system time zone IDs, and lists them
/// first.
/// </summary>
internal static class TimeZoneHelper
{
	public static IEnumerable<KeyValuePair<string, string>> GetTimeZones()
	{
		yield return new KeyValuePair<string, string>("$Local", "Server Local Time");
		yield return new KeyValuePair<string, string>("$UTC", "Coordinated Universal Time (UTC)");
		foreach (TimeZoneInfo tz in TimeZoneInfo.GetSystemTimeZones())
		{
			yield return new KeyValuePair<string, string>(tz.Id, tz.DisplayName);
		}
	}

	public static TimeZoneInfo FindTimeZoneById(string id)
	{
		switch (id)
		{
		case "$Local":
			return TimeZoneInfo.Local;
		case "$UTC":
			return TimeZoneInfo.Utc;
		default:
			// An unknown ID makes FindSystemTimeZoneById throw TimeZoneNotFoundException.
			return TimeZoneInfo.FindSystemTimeZoneById(id);
		}
	}

	/// <summary>
	/// Returns the resolved zone's own Id, so $Local and $UTC come back as the IDs of the local and
	/// UTC zones instead of as the pseudo IDs.
	/// </summary>
	public static string ValidatedTimeZoneID(string id)
	{
		// Just resolve the time zone by ID and return the resolved value
		// if it exists, or let the lookup fail otherwise.
		return FindTimeZoneById(id).Id;
	}
}
