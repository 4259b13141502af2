using com.sap.nw.nwbc.model.api.configuration.events;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace com.sap.nw.nwbc.httpruntime.windowexternal.chrome
{
    /// <summary>
    /// The one object a page's window.external script reaches. It calls the public methods of the
    /// external added last.
    /// </summary>
    public class ExternalJsProxy
    {
        private readonly List<WindowExternalAbstract> _externals = new List<WindowExternalAbstract>();

        public void AddWindowExternal(WindowExternalAbstract external)
        {
            lock (_externals) _externals.Add(external);
        }

        public void RemoveWindowExternal(WindowExternalAbstract external)
        {
            lock (_externals) _externals.Remove(external);
        }

        private WindowExternalAbstract Current
        {
            get { lock (_externals) return _externals.LastOrDefault(); }
        }

        /// <summary>
        /// Called by the window.external script of a page: tells the external that the page has it
        /// and returns the names of its public methods, separated by commas.
        /// </summary>
        public string GetMethodNames(string url, bool isMainFrame)
        {
            var external = Current;
            if (external == null)
            {
                return "";
            }
            external.OnScriptObjectAvailable(new WebResourceEventArgs(url, isMainFrame));
            var methods = external.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && m.DeclaringType != typeof(object) && m.DeclaringType != typeof(WindowExternalAbstract));
            return string.Join(",", methods.Select(m => m.Name).Distinct());
        }

        /// <summary>
        /// Calls the external's public method of that name with the values of the JSON array and
        /// returns its result.
        /// </summary>
        public object Invoke(string methodName, string jsonArguments)
        {
            var external = Current ?? throw new InvalidOperationException("No window.external object is set.");
            var arguments = JArray.Parse(jsonArguments);
            var method = external.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == arguments.Count)
                ?? throw new MissingMethodException(external.GetType().Name, methodName);
            var values = method.GetParameters().Select((parameter, i) => arguments[i].ToObject(parameter.ParameterType)).ToArray();
            return method.Invoke(external, values);
        }
    }
}
