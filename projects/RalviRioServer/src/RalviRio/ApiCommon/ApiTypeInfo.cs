/*
 * Scans an implementation type by reflection and builds a table of its API operations, keyed by
 * name, from the public static methods that carry ApiOperationAttribute. For each operation it
 * checks the method signature and works out a typed description of every request parameter. The
 * constructor does all of this once. GetOperations, GetOperation and ContainsOperation only read
 * the resulting dictionary. A method whose signature does not fit throws from the constructor, so
 * the mismatch shows up when this object is created, not when the operation is called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
#nullable disable

namespace RalviRio.ApiCommon
{
   /// <summary>
   /// Information in a ApiImpl class
   /// </summary>
   public sealed class ApiTypeInfo
   {
      /// <summary>
      /// Creates a new info object
      /// </summary>
      /// <param name="implType">Impl class</param>
      /// <exception cref="ArgumentNullException"><paramref name="implType"/> is null</exception>
      [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
      public ApiTypeInfo(Type implType)
      {
         if (implType == null)
         {
            throw new ArgumentNullException("implType");
         }

         _implType = implType;

         _operations = new Dictionary<string, ApiOperationInfo>();
         // Only public static methods are considered; instance or non-public methods are ignored
         // even if they carry the attribute.
         foreach (var methodInfo in implType.GetMethods(BindingFlags.Static | BindingFlags.Public))
         {
            var opArr = methodInfo.GetCustomAttributes(typeof(ApiOperationAttribute), false);
            // A method becomes an operation only when exactly one ApiOperationAttribute is
            // declared directly on it (inherited ones are not looked up).
            if (opArr.Length == 1)
            {
               var opAttr = (ApiOperationAttribute) opArr[0];
               var name = opAttr.Name;

               var methodParamInfoArr = methodInfo.GetParameters();
               // The first two parameters are not request parameters, and only the second is
               // checked (it must be IApiContext). Every further parameter becomes a request
               // parameter, so a method with 5 parameters yields 3.
               if (methodParamInfoArr.Length < 2)
               {
                  throw CreateMethodError(name);
               }
               if (methodParamInfoArr[1].ParameterType != typeof(IApiContext))
               {
                  throw CreateMethodError(name);
               }
               var requestParameters = new ApiRequestParameterInfo[methodParamInfoArr.Length - 2];
               for (int parIndex = 2; parIndex < methodParamInfoArr.Length; parIndex++)
               {
                  var paramInfo = methodParamInfoArr[parIndex];
                  // Nullable<T> is unwrapped, so int? maps to the same API type as int, and its
                  // nullability becomes the default for optionality.
                  var nullable =
                     paramInfo.ParameterType.IsGenericType &&
                     paramInfo.ParameterType.GetGenericTypeDefinition() == typeof(Nullable<>);
                  Type paramType;
                  if (nullable)
                  {
                     paramType = Nullable.GetUnderlyingType(paramInfo.ParameterType);
                  }
                  else
                  {
                     paramType = paramInfo.ParameterType;
                  }

                  var reqParAttr = (ApiRequestParameterAttribute)paramInfo.GetCustomAttributes(typeof(ApiRequestParameterAttribute), false)[0];
                  ApiParameterType type;
                  // A type given explicitly on the attribute overrides inference. Otherwise only
                  // these six CLR types are accepted, and any other (for example DateTime) throws.
                  if (reqParAttr.Type != null)
                  {
                     type = reqParAttr.Type.Value;
                  }
                  else
                  {
                     switch (paramType.FullName)
                     {
                        case "System.Boolean":
                           type = ApiParameterType.Boolean;
                           break;
                        case "System.String":
                           type = ApiParameterType.String;
                           break;
                        case "System.Single":
                           type = ApiParameterType.Float;
                           break;
                        case "System.Double":
                           type = ApiParameterType.Real;
                           break;
                        case "System.Int32":
                           type = ApiParameterType.Integer;
                           break;
                        case "System.Int64":
                           type = ApiParameterType.Long;
                           break;
                        default:
                           throw CreateMethodError(name);
                     }
                  }

                  // An explicit Nullable on the attribute wins. Otherwise Boolean and SimpleList
                  // are never optional, and other types are optional exactly when declared as
                  // Nullable<T>; so bool? is required unless the attribute says otherwise.
                  var isOptional = reqParAttr.Nullable ?? ((type == ApiParameterType.Boolean) || (type == ApiParameterType.SimpleList) ? false : nullable);

                  requestParameters[parIndex - 2] = new ApiRequestParameterInfo(
                     reqParAttr.Name,
                     type,
                     reqParAttr.TypeScriptInterface,
                     isOptional);
               }

               var tagAttribs = methodInfo.GetCustomAttributes(typeof(ApiTagAttribute), false);
               var tags = new string[tagAttribs.Length];
               for (int tagIndex = 0; tagIndex < tagAttribs.Length; tagIndex++)
               {
                  tags[tagIndex] = ((ApiTagAttribute)tagAttribs[tagIndex]).Tag;
               }

               // If two methods use the same operation name, the later one enumerated replaces the
               // earlier entry.
               _operations[opAttr.Name] = new ApiOperationInfo(
                  methodInfo,
                  opAttr.Name,
                  requestParameters,
                  opAttr.ResultTypeScriptInterface,
                  tags);
            }
         }
      }

      private Exception CreateMethodError(string methodName)
      {
         return new Exception("API implementation mimatches interface at operation '" + methodName);
      }

      /// <summary>
      /// All available operations
      /// </summary>
      public IEnumerable<string> GetOperations()
      {
         // Returns a copy of the keys sorted case-insensitively, so "b" and "A" come back as "A",
         // "b".
         var ret = new List<string>(_operations.Keys);
         ret.Sort((s1, s2) => string.Compare(s1, s2, StringComparison.InvariantCultureIgnoreCase));
         return ret;
      }

      /// <summary>
      /// Returns the <see cref="ApiOperationInfo"/> representing the API operation
      /// with the specified name.
      /// </summary>
      /// <param name="name">name of the operation</param>
      /// <returns><see cref="ApiOperationInfo"/></returns>
      /// <exception cref="ApiException">if an operation with the specified does not exist</exception>
      public ApiOperationInfo GetOperation(string name)
      {
         ApiOperationInfo opInfo;
         // Lookup uses the dictionary's default comparer, so names are matched case-sensitively,
         // unlike the sort order in GetOperations.
         if (_operations.TryGetValue(name, out opInfo))
         {
            return opInfo;
         }
         throw new ApiException(null, name);
      }

      /// <summary>
      /// Returns <c>true</c> if the specified operation is known.
      /// </summary>
      /// <param name="name">operation name</param>
      /// <returns><c>true</c> if <paramref name="name"/> is a known operation, otherwise <c>false</c></returns>
      public bool ContainsOperation(string name)
      {
         return _operations.ContainsKey(name);
      }

      private Type _implType;
      /// <summary>
      /// Filled only in the constructor and keyed by ApiOperationAttribute.Name.
      /// </summary>
      private Dictionary<string, ApiOperationInfo> _operations;
   }
}
