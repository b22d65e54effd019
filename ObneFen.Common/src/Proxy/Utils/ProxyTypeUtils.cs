namespace ObneFen.Common.Proxy.Utils
{
    using ObneFen.Common.Proxy.Interfaces;
    using System;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Converts types to the strings a proxy invocation carries and back.
    /// A type string is the CLR type name with simple assembly names, e.g.
    /// <c>System.Threading.Tasks.Task`1[[System.Int32, System.Private.CoreLib]], System.Private.CoreLib</c>,
    /// so it does not depend on assembly versions; a generic parameter is written by its name alone.
    /// </summary>
    public static class ProxyTypeUtils
    {
        #region METHODS

        /// <summary>
        /// Returns the type string of a type.
        /// </summary>
        /// <param name="me">
        /// The type to describe.
        /// </param>
        /// <returns>
        /// The type name followed by the simple name of the assembly declaring it.
        /// </returns>
        public static string TypeString(this Type me)
        {
            Type element = me;

            while (element.HasElementType)
            {
                element = element.GetElementType()!;
            }

            // A generic parameter has no assembly of its own to name.
            if (element.IsGenericParameter)
            {
                return TypeName(me);
            }

            return TypeName(me) + ", " + element.Assembly.GetName().Name;
        }

        /// <summary>
        /// Resolves a type string produced by <see cref="TypeString"/>, looking first among the
        /// assemblies already loaded (those of plug-in load contexts included).
        /// </summary>
        /// <param name="typeString">
        /// The type string to resolve.
        /// </param>
        /// <returns>
        /// The type, or null when it cannot be found.
        /// </returns>
        public static Type? ToType(this string typeString)
        {
            return Type.GetType(typeString, FindAssembly, FindType, false);
        }

        /// <summary>
        /// Resolves the declared return type of an invocation (<c>Task&lt;T&gt;</c> for task methods).
        /// </summary>
        /// <param name="me">
        /// The invocation.
        /// </param>
        /// <returns>
        /// The return type; object when it cannot be resolved.
        /// </returns>
        public static Type GetReturnType(this IProxyInvocation me)
        {
            Type? returnType = me.ReturnType?.ToType();

            if (returnType == null && me.ReturnsTaskWithResult)
            {
                returnType = typeof(System.Threading.Tasks.Task<>).MakeGenericType(me.TaskResultType?.ToType() ?? typeof(object));
            }

            return returnType ?? typeof(object);
        }

        /// <summary>
        /// Writes the type name without the assembly of the outermost type.
        /// </summary>
        private static string TypeName(Type type)
        {
            if (type.IsArray)
            {
                return TypeName(type.GetElementType()!) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }

            if (type.IsGenericParameter)
            {
                return type.Name;
            }

            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                string arguments = string.Join(",", type.GetGenericArguments().Select(a => "[" + a.TypeString() + "]"));
                return type.GetGenericTypeDefinition().FullName + "[" + arguments + "]";
            }

            return type.FullName ?? type.Name;
        }

        /// <summary>
        /// Picks an already loaded assembly by simple name before asking the runtime to load it.
        /// </summary>
        private static Assembly? FindAssembly(AssemblyName name)
        {
            Assembly? loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, name.Name, StringComparison.Ordinal));

            if (loaded != null)
            {
                return loaded;
            }

            try
            {
                return Assembly.Load(name);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Finds a type in the given assembly, or through the runtime when no assembly is named.
        /// </summary>
        private static Type? FindType(Assembly? assembly, string name, bool ignoreCase)
        {
            return assembly != null ? assembly.GetType(name, false, ignoreCase) : Type.GetType(name, false, ignoreCase);
        }

        #endregion
    }
}
