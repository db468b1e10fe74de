using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix
{
    internal static class DependencyObjectExtensions
    {
        /// <summary>
        /// The object as <typeparamref name="T"/>, for property-changed callbacks that get their
        /// owner as a DependencyObject; throws when it is another type.
        /// </summary>
        public static T CastTo<T>(this DependencyObject value) where T : DependencyObject => (T)value;

        #region Methods

        /// <summary>
        /// Searches the visual tree for a frameworkelement of the specified type
        /// </summary>
        public static T GetParent<T>(this DependencyObject value) where T : DependencyObject
        {
            return (T)GetParent(value, typeof(T));
        }

        /// <summary>
        /// Searches the parent of a visual element for a specific type
        /// </summary>
        public static object GetParent(this DependencyObject value, Type parentType)
        {
            if (parentType == null)
                return null;

            var parent = VisualTreeHelper.GetParent(value);
            if (parent == null)
                return null;

            if (parent.GetType() == parentType)
                return parent;

            // Walks up the visual tree until the root; a null result means no ancestor of that
            // exact type.
            return GetParent(parent, parentType);
        }

        /// <summary>
        /// Returns the first Parent object of the specified type T, else default(T).
        /// </summary>
        /// <typeparam name="T">The type to look for</typeparam>
        /// <param name="value">The DependencyObject from which we start the check</param>
        /// <returns>first Parent object of the specified type</returns>
        public static T GetParentBasedOn<T>(this DependencyObject value) 
            where T : DependencyObject
        {
            var container = VisualTreeHelper.GetParent(value);

            if (container != null)
            {
                var casted = container as T;
                if (casted != null)
                    return casted;

                return container.GetParentBasedOn<T>();
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns the first child object of the specified type T, else default(T).
        /// </summary>
        /// <typeparam name="T">The type to look for</typeparam>
        /// <param name="value">The DependencyObject from which we start the check</param>
        /// <returns>first child object of the specified type</returns>
		public static T GetChild<T>(this DependencyObject value) where T : DependencyObject
		{
			// Depth-first search: each child's whole subtree is searched before its next sibling,
			// and only exact type matches count.
			if (value != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(value); i++)
				{
					var child = VisualTreeHelper.GetChild(value, i);

					if (child.GetType() == typeof(T))
						return (T)child;

					child = GetChild<T>(child);

					if (child != null)
						return (T)child;
				}
			}

			return default(T);
		}

        /// <summary>
        /// Same depth-first search as GetChild, but also accepts types deriving from T.
        /// </summary>
        public static T GetChildBasedOn<T>(this DependencyObject value) where T : DependencyObject
        {
			if (value != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(value); i++)
				{
					var child = VisualTreeHelper.GetChild(value, i);

					if (child is T)
						return (T)child;

					child = GetChildBasedOn<T>(child);

					if (child != null)
						return (T)child;
				}
			}

			return default(T);
		}

		/// <summary>
		/// Returns all direct child objects of the specified type T.
		/// </summary>
		/// <typeparam name="T">The type to look for</typeparam>
		/// <param name="value">The DependencyObject from which we start the check</param>
		/// <returns>direct child objects of the specified type</returns>
		public static IEnumerable<T> GetChildren<T>(this DependencyObject value) 
            where T : DependencyObject
		{
			// Looks at direct children only, matching the exact type; the sequence is lazy, so the
			// tree is read while enumerating.
			if (value != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(value); i++)
				{
					var child = VisualTreeHelper.GetChild(value, i);

					if (child.GetType() == typeof(T))
						yield return (T)child;
				}
			}
		}

		/// <summary>
		/// Returns all direct child objects that are of or derive from type T.
		/// </summary>
		/// <typeparam name="T">The type to look for</typeparam>
		/// <param name="value">The DependencyObject from which we start the check</param>
		/// <returns>direct child objects based on the specified type</returns>
		public static IEnumerable<T> GetChildrenBasedOn<T>(this DependencyObject value) 
            where T : DependencyObject
		{
			if (value != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(value); i++)
				{
					var child = VisualTreeHelper.GetChild(value, i) as T;

					if (child != null)
						yield return child;
				}
			}
		}

		/// <summary>
		/// Returns all child objects of the parent
		/// </summary>
		/// <param name="value">The DependencyObject from which we start the check</param>
		/// <returns>List of children</returns>
		public static IEnumerable<DependencyObject> GetDescendents(this DependencyObject value, Type[] ignoreChildrenForTypes = null)
		{
            // Break early for default(T), e.g. null
            if (value == null)
                yield break;

            var remaining = new Queue<DependencyObject>();
            remaining.Enqueue(value);
            while (remaining.Count > 0)
            {
                var current = remaining.Dequeue();
                if (current != value)
                    yield return current;

                if (ignoreChildrenForTypes != null && ignoreChildrenForTypes.Length > 0)
                {
                    // An element of an ignored type is still returned, but its children are not
                    // searched.
                    if (ignoreChildrenForTypes.Contains(current.GetType()))
                        continue;
                }

                // from http://forums.silverlight.net/t/78458.aspx
                var count = VisualTreeHelper.GetChildrenCount(current);
                // Content set on a ContentControl with no visual children yet, e.g. before its
                // template is applied, is still searched through its Content.
                if (count == 0)
                {
                    // Content Presenter Contents aren't visible Children, so if no children, we now check if control is ContentControl and we step down
                    var control = current as ContentControl;
                    if (control != null)
                    {
                        var presenter = control.Content as DependencyObject;
                        if (presenter != null)
                        {
                            remaining.Enqueue(presenter);
                            // Visual children are skipped here since count is zero anyway.
                            continue;
                        }
                    }
                }

                for (int i = 0; i < count; ++i)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child != null)
                        remaining.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Returns all child objects of a dependency object from its logical tree
        /// </summary>
        /// <param name="value">The DependencyObject from which we start the check</param>
        /// <returns>List of children</returns>
        public static IEnumerable<DependencyObject> GetDescendentsInLogicalTree(this DependencyObject value)
        {
            // Break early for default(T), e.g. null
            if (value == null)
                yield break;

            var remaining = new Queue<DependencyObject>();
            remaining.Enqueue(value);

            while (remaining.Count > 0)
            {
                var current = remaining.Dequeue();
                if (current != value)
                    yield return current;

                // from http://forums.silverlight.net/t/78458.aspx          

                var logicalChildren = new List<DependencyObject>();
                foreach(var logicalChild in LogicalTreeHelper.GetChildren(current))
                {
                    // Non-DependencyObject logical children, such as strings, become null here and
                    // are skipped below.
                    logicalChildren.Add(logicalChild as DependencyObject);
                }

                if (logicalChildren.Count == 0)
                {
                    //Content presenters don't have a logical child so look for them through a visual tree child
                    DependencyObject presenter = null;
                    var contentControl = current as ContentControl;
                    if(contentControl != null)
                    {
                        presenter = contentControl.Content as DependencyObject;
                        if (presenter == null && VisualTreeHelper.GetChildrenCount(contentControl) > 0)
                        {
                            //Sometimes the content property of the content control isn't set but there's still a visual tree child that
                            //is the content presenter so we look there to be sure.
                            presenter = VisualTreeHelper.GetChild(contentControl, 0);
                        }
                    }
                    else
                    {
                        var contentPresenter = current as ContentPresenter;
                        if (contentPresenter != null && VisualTreeHelper.GetChildrenCount(contentPresenter) > 0)
                        {
                            presenter = VisualTreeHelper.GetChild(contentPresenter, 0);
                        }
                    }
                    if (presenter != null)
                    {
                        remaining.Enqueue(presenter);
                        continue;
                    }
                }

                foreach (var child in logicalChildren)
                {
                    if (child == null)
                        continue;

                    remaining.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Returns all child objects of a specified Type of the parent
        /// </summary>
        /// <typeparam name="T">The type to filter the result</typeparam>
        /// <param name="value">The DependencyObject from which we start the check</param>
        /// <returns>List of children</returns>
        public static IEnumerable<T> GetDescendents<T>(this DependencyObject value, Type[] ignoreChildrenForTypes = null) 
            where T : DependencyObject
        {
            foreach(var result in value.GetDescendents(ignoreChildrenForTypes))
            {
                if (result.GetType() == typeof(T))
                    yield return (T)result;
            }
        }

        /// <summary>
        /// Returns all child objects of a specified Type of the parent
        /// </summary>
        /// <typeparam name="T">The type to filter the result</typeparam>
        /// <param name="value">The DependencyObject from which we start the check</param>
        /// <returns>List of children</returns>
        public static IEnumerable<T> GetDescendentsBasedOn<T>(this DependencyObject value, Type[] ignoreChildrenForTypes = null)
            where T : DependencyObject
        {
            foreach (var result in value.GetDescendents(ignoreChildrenForTypes))
            {
                var check = result as T;
                if (check != null)
                    yield return check;
            }
        }

        /// <summary>
        /// Returns all child objects of a specified Type of the parent
        /// </summary>
        /// <typeparam name="T">The type to filter the result</typeparam>
        /// <param name="value">The DependencyObject from which we start the check</param>
        /// <returns>List of children</returns>
        public static IEnumerable<T> GetDescendentsInLogicalTreeBasedOn<T>(this DependencyObject value)
            where T : DependencyObject
        {
            foreach (var result in value.GetDescendentsInLogicalTree())
            {
                var check = result as T;
                if (check != null)
                    yield return check;
            }
        }

        /// <summary>
        /// Returns all child objects that belong to the specified Interface.
        /// </summary>
        /// <param name="value">The DependencyObject from which we start the check</param>
        /// <param name="interfaceType">The interface type to filter the result</param>
        /// <param name="ignoreChildrenForTypes">If an element of this array has the value of a child type, it's children are ignored.</param>
        /// <returns>List of children</returns>
        public static IEnumerable<DependencyObject> GetDescendentsThatImplements(this DependencyObject value, Type interfaceType, Type[] ignoreChildrenForTypes = null)
        {
            foreach (var result in value.GetDescendents(ignoreChildrenForTypes))
            {
                // Looks only at interfaces, so passing a class type never matches.
                if(result.GetType().GetTypeInfo().ImplementedInterfaces.Any(i => i == interfaceType))
                    yield return result;
            }
        }

        /// <summary>
        /// Allows you to get notified when the value of the passed in DependencyProperty on the passed in DependencyObject
        /// changes
        /// </summary>
        /// <param name="value">DependencyObject on which the property change is listened to</param>
        /// <param name="property">Dependency object for which we want to observe changes for.</param>
        /// <param name="callback">Callback which will be called when the value of the DependencyObject changes.</param>
        public static void RegisterPropertyChangedCallback(this DependencyObject value, DependencyProperty property, EventHandler callback)
        {
            // A null value is ignored; the callback stays attached until
            // UnregisterPropertyChangedCallback is called with the same callback.
            if (value != null)
                DependencyPropertyDescriptor.FromProperty(property, value.GetType()).AddValueChanged(value, callback);
        }

        /// <summary>
        /// Removes the callback from the DependencyProperty
        /// </summary>
        /// <param name="value">DependencyObject from which the value should be removed.</param>
        /// <param name="property">Dependency object for which we want to remove changes observing.</param>
        /// <param name="callback">Callback which will be removed from the DependencyObject</param>
        public static void UnregisterPropertyChangedCallback(this DependencyObject value, DependencyProperty property, EventHandler callback)
        {
            if (value != null)
                DependencyPropertyDescriptor.FromProperty(property, value.GetType()).RemoveValueChanged(value, callback);
        }

        /// <summary>
        /// Allows you to get notified when the value of the passed in DependencyProperty on the passed in DependencyObject
        /// changes
        /// </summary>
        /// <param name="value">DependencyObject on which the change is intended</param>
        /// <param name="propertySource">DependencyObject on which the property change is listened to</param>
        /// <param name="property">Dependency object for which we want to observe changes for.</param>
        /// <param name="callback">Callback which will be called when the value of the DependencyObject changes.</param>
        public static PropertyChangedNotifier RegisterPropertyChangedCallback(this DependencyObject value, DependencyObject propertySource, DependencyProperty property, EventHandler callback)
        {
            var notifier = new PropertyChangedNotifier(propertySource, property);
            notifier.ValueChanged += callback;
            return notifier;
        }

        /// <summary>
        /// Removes the callback from the DependencyProperty
        /// </summary>
        /// <param name="value">DependencyObject on which the change is intended</param>
        /// <param name="notifier">The PropertyChangedNotifier returned by the respective RegisterPropertyChangedCallback() call.</param>
        public static void UnregisterPropertyChangedCallback(this DependencyObject value, PropertyChangedNotifier notifier)
        {
            if (notifier != null)
                notifier.Dispose();
        }

        /// <summary>
        /// Generates a string that uniquely identifies a UI control. That string would consist either of the Name of the control or of the Type name
        /// of the control plus the index of the control in the list of children its parent control has. All of that concatenated for the control itself
        /// and all its parents.
        /// This is used to generate unique keys for CachedContent for the documenttrigger actions. If there's a Name in the control then that would be used 
        /// otherwise the index in the parent's children is generated. If one parent control lacks a name and has children then a unique index is also generated
        /// for that parent and used as uniquifier for that control and all controls in its subnodes.
        /// </summary>
        /// <param name="control">Control to generate identifying string for</param>
        /// <returns>The identifying string for that control</returns>
        public static string GenerateControlIdentifier(this DependencyObject control)
        {
            if (control == null)
                return null;

            var identifier = new StringBuilder();

            var current = control;
            while (current != null)
            {
                var parent = VisualTreeHelper.GetParent(current);
                if (parent != null)
                {
                    // Stays 0 if current is not among its parent's visual children.
                    var currentIndex = 0;

                    var numChildren = VisualTreeHelper.GetChildrenCount(parent);
                    for (int i = 0; i < numChildren; ++i)
                    {
                        if (VisualTreeHelper.GetChild(parent, i) == current)
                        {
                            currentIndex = i;
                            break;
                        }
                    }

                    identifier.Insert(0,  $"{current.GetType().Name}[{currentIndex}]");
                    identifier.Insert(0, "/");
                }
                else
                {
                    // The root element has no parent, so it always gets index 0.
                    identifier.Insert(0, current.GetType().Name + "[0]");
                }

                current = parent;
            }

            // Trims any separator left at either end of the path.
            return identifier.ToString().Trim('/');
        }
        #endregion
    }
}
