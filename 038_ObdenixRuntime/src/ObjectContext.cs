/*
 * Keeps a process-wide, scoped store of named objects in static fields. Values are stored under a
 * given name or, when none is given, under their runtime type's full name, and read back by name
 * or by typeof(T) name with a type check. BeginScope pushes the current context onto a stack and
 * starts a fresh one, optionally copying the parent's entries, and EndScope pops it back. Plain
 * lookups see only the current scope, while the Combined variants search a merged copy in which
 * the newest scope wins. Get and Set calls create a root context on first use.
 */
namespace Obdenix.Runtime
{
    using System;
    using System.Collections.Generic;

    internal class ObjectContext
    {
        /// <summary>
        /// Parents of the current context, newest on top; stays null until the first nested
        /// BeginScope.
        /// </summary>
        private static Stack<ObjectContext> _stack;

        /// <summary>
        /// The active scope; null before first use and after the outermost EndScope.
        /// </summary>
        private static ObjectContext _current;

        /// <summary>
        /// Entries of this scope only; the Combined methods reach the parents' entries through the
        /// stack.
        /// </summary>
        private readonly Dictionary<string, object> _data;

        private ObjectContext()
        {
            _data = new Dictionary<string, object>();
        }

        private T GetInternal<T>()
        {
            return GetInternal<T>(false);
        }

        private T GetInternal<T>(bool throwIfNameNotFound)
        {
            // Type-keyed lookups use Type.ToString, the full type name such as System.String,
            // which matches the key that SetInternal(object) stores.
            return GetInternal<T>(typeof(T).ToString(), throwIfNameNotFound);
        }

        private T GetInternal<T>(string name)
        {
            return GetInternal<T>(name, false);
        }

        private T GetInternal<T>(string name, bool throwIfNameNotFound)
        {
            name.ThrowIfNullOrWhiteSpace("name");

            object data;
            // A stored value of another type counts as absent, so Get<int>("x") on a string entry
            // returns 0 instead of throwing; a stored null also fails the "is T" test.
            if (_data.TryGetValue(name, out data) && data is T)
            {
                return (T)data;
            }

            if (throwIfNameNotFound)
            {
                throw new ArgumentException("Object name " + name + " is not defined in data context.");
            }

            // A default(T) result cannot be told apart from a stored default value; TryGet reports
            // which case happened.
            return default(T);
        }

        /// <summary>
        /// Same lookup as above, but a missing or mistyped entry returns the caller's fallback
        /// instead of default(T) and never throws.
        /// </summary>
        private T GetInternal<T>(string name, T defaultValue)
        {
            name.ThrowIfNullOrWhiteSpace("name");

            object data;
            if (_data.TryGetValue(name, out data) && data is T)
            {
                return (T)data;
            }

            return defaultValue;
        }

        private T GetCombinedInternal<T>()
        {
            return GetCombinedInternal<T>(false);
        }

        private T GetCombinedInternal<T>(bool throwIfNameNotFound)
        {
            return GetCombinedInternal<T>(typeof(T).ToString(), throwIfNameNotFound);
        }

        private T GetCombinedInternal<T>(string name)
        {
            return GetCombinedInternal<T>(name, false);
        }

        private T GetCombinedInternal<T>(string name, bool throwIfNameNotFound)
        {
            name.ThrowIfNullOrWhiteSpace("name");

            object data;
            // GetCombinedData builds a fresh merged dictionary on every call, so each combined
            // lookup copies the entries of every scope.
            if (GetCombinedData().TryGetValue(name, out data) && data is T)
            {
                return (T)data;
            }

            if (throwIfNameNotFound)
            {
                throw new ArgumentException("Object name " + name + " is not defined in data context.");
            }

            return default(T);
        }

        private T GetCombinedInternal<T>(string name, T defaultValue)
        {
            name.ThrowIfNullOrWhiteSpace("name");

            object data;
            if (GetCombinedData().TryGetValue(name, out data) && data is T)
            {
                return (T)data;
            }

            return defaultValue;
        }

        private bool TryGetInternal<T>(out T value)
        {
            return TryGetInternal(typeof(T).ToString(), out value);
        }

        private bool TryGetInternal<T>(string name, out T value)
        {
            name.ThrowIfNullOrWhiteSpace("name");

            object data;
            if (_data.TryGetValue(name, out data) && data is T)
            {
                value = (T)data;
                return true;
            }

            value = default(T);
            return false;
        }

        private bool TryGetCombinedInternal<T>(out T value)
        {
            return TryGetCombinedInternal(typeof(T).ToString(), out value);
        }

        private bool TryGetCombinedInternal<T>(string name, out T value)
        {
            name.ThrowIfNullOrWhiteSpace("name");

            object data;
            if (GetCombinedData().TryGetValue(name, out data) && data is T)
            {
                value = (T)data;
                return true;
            }

            value = default(T);
            return false;
        }

        private void SetInternal(object o)
        {
            o.ThrowIfNull("o");

            // Keys by runtime type: Set(new List<int>()) is found by Get<List<int>>() but not by
            // Get<IList<int>>(), because the two type names differ.
            SetInternal(o.GetType().ToString(), o);
        }

        private void SetInternal(string name, object o)
        {
            name.ThrowIfNullOrWhiteSpace("name");

            // Replaces an existing key in this scope only; parent scopes on the stack keep their
            // own value for that name.
            if (_data.ContainsKey(name))
            {
                _data[name] = o;
            }
            else
            {
                _data.Add(name, o);
            }
        }

        private static ObjectContext EnsureContext()
        {
            // Creates a root context lazily, so Get and Set work without a prior BeginScope.
            if (_current == null)
            {
                _current = new ObjectContext();
            }
            return _current;
        }

        public static T Get<T>()
        {
            return EnsureContext().GetInternal<T>();
        }

        public static T Get<T>(string name)
        {
            return EnsureContext().GetInternal<T>(name);
        }

        public static T Get<T>(string name, T defaultValue)
        {
            return EnsureContext().GetInternal(name, defaultValue);
        }

        public static T GetCombined<T>()
        {
            return EnsureContext().GetCombinedInternal<T>();
        }

        public static T GetCombined<T>(string name)
        {
            return EnsureContext().GetCombinedInternal<T>(name);
        }

        public static T GetCombined<T>(string name, T defaultValue)
        {
            return EnsureContext().GetCombinedInternal(name, defaultValue);
        }

        public static bool TryGet<T>(out T value)
        {
            return EnsureContext().TryGetInternal(out value);
        }

        public static bool TryGet<T>(string name, out T value)
        {
            return EnsureContext().TryGetInternal(name, out value);
        }

        public static bool TryGetCombined<T>(out T value)
        {
            return EnsureContext().TryGetCombinedInternal(out value);
        }

        public static bool TryGetCombined<T>(string name, out T value)
        {
            return EnsureContext().TryGetCombinedInternal(name, out value);
        }

        public static void Set(object o)
        {
            EnsureContext().SetInternal(o);
        }

        public static void Set(string name, object o)
        {
            EnsureContext().SetInternal(name, o);
        }

        /// <summary>
        /// Starts a new data object scope.
        /// </summary>
        /// <param name="keepData">Indicates if one wants to keep the data from the previous scope.</param>
        /// <returns>An action to execute on disposal to return to the previous data scope.</returns>
        public static IDisposable BeginScope(bool keepData = false)
        {
            // With no active context, the new scope becomes the root and nothing is pushed, so
            // keepData has nothing to copy.
            if (_current == null)
            {
                _current = new ObjectContext();
            }
            else
            {
                if (_stack == null)
                {
                    _stack = new Stack<ObjectContext>();
                }

                _stack.Push(_current);

                _current = new ObjectContext();

                if (keepData)
                {
                    // Copies the parent's entries into the new scope, so later Sets here shadow
                    // the parent's values rather than change them; the stored objects themselves
                    // are shared, not cloned.
                    foreach (var item in _stack.Peek()._data)
                    {
                        _current._data.Add(item.Key, item.Value);
                    }
                }
            }

            // Disposing the returned object calls EndScope, which always restores the top of the
            // stack, so scopes must be closed in the reverse order of opening.
            return new Obdenix.Common.Core.DisposableAction(() => EndScope());
        }

        public static void EndScope()
        {
            // Popping restores the parent. With an empty stack the root is dropped, and the next
            // Get or Set creates a fresh, empty one.
            if (_stack != null && _stack.Count > 0)
            {
                _current = _stack.Pop();
            }
            else
            {
                _current = null;
            }
        }

        /// <summary>
        /// Provides a list of keys the data scope has. Can not be used for requests.
        /// </summary>
        /// <returns>List of available keys in the current data scope.</returns>
        public static IReadOnlyCollection<string> GetCurrentKeys()
        {
            // Returns the current scope's live key collection, not a copy.
            return _current != null ? _current._data.Keys : new List<string>();
        }

        /// <summary>
        /// Provides a list of keys the data scope has including the keys from the older scopes. Can not be used for requests.
        /// </summary>
        /// <returns>List of available keys over all scopes.</returns>
        public static IReadOnlyCollection<string> GetCombinedKeys()
        {
            var keys = new List<string>();
            keys.AddRange(GetCurrentKeys());

            if (_stack != null)
            {
                var s = _stack.ToArray();
                // Stack.ToArray puts the newest parent first, so this loop runs from the root
                // toward the newest parent; duplicates are skipped, so the order only affects how
                // the keys are listed.
                for (int i = s.Length - 1; i >= 0; i--)
                {
                    foreach (var key in s[i]._data.Keys)
                    {
                        if (!keys.Contains(key))
                        {
                            keys.Add(key);
                        }
                    }
                }
            }

            return keys;
        }

        /// <summary>
        /// Provides a copy of the data the scope holds. Can not be used for requests.
        /// </summary>
        /// <returns>The internal data. Not a reference.</returns>
        public static IDictionary<string, object> GetCurrentData()
        {
            if (_current != null && _current._data != null)
            {
                // The caller gets a copy and can change it without touching the scope.
                return new Dictionary<string, object>(_current._data);
            }

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Provides a copy of the data the scope and all the older scopes hold. Can not be used for requests.
        /// </summary>
        /// <returns>The internal data. Not a reference.</returns>
        public static IDictionary<string, object> GetCombinedData()
        {
            // Starts from the current scope so its values win, then adds parents newest first; for
            // a key set in both the root and a middle scope, the middle scope's value is kept.
            var dict = new Dictionary<string, object>(GetCurrentData());
            if (_stack != null)
            {
                var s = _stack.ToArray();
                for (int i = 0; i < s.Length; i++)
                {
                    foreach (var item in s[i]._data)
                    {
                        if (!dict.ContainsKey(item.Key))
                        {
                            dict.Add(item.Key, item.Value);
                        }
                    }
                }
            }

            return dict;
        }
    }
}
