/*
 * Walks WPF element trees, upward to the nearest ancestor of a given type and downward to push
 * bound values back to their sources. GetParentObject is the single upward step that TryFindParent
 * repeats. TryFindFromPoint starts the same climb from the element a hit test finds at a point.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

public static class UIHelpers
{
    /// <summary>
    /// Recurses one parent at a time; the child itself is never returned, and null comes back once
    /// the top of the tree is reached.
    /// </summary>
    public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
    {
        DependencyObject parentObject = GetParentObject(child);

        if (parentObject == null)
        {
            return null;
        }

        if (parentObject is T asTParent)
        {
            return asTParent;
        }

        return TryFindParent<T>(parentObject);
    }

    public static DependencyObject GetParentObject(DependencyObject child)
    {
        if (child == null)
        {
            return null;
        }

        // Content elements are not Visuals, so their parent is taken from the content tree first,
        // then from the logical Parent.
        if (child is ContentElement contentElement)
        {
            DependencyObject parent = ContentOperations.GetParent(contentElement);
            if (parent != null)
            {
                return parent;
            }

            return (contentElement as FrameworkContentElement)?.Parent ?? null;
        }

        return VisualTreeHelper.GetParent(child);
    }

    public static void UpdateBindingSources(DependencyObject obj, params DependencyProperty[] properties)
    {
        foreach (DependencyProperty property in properties)
        {
            BindingExpression bindingExpression = BindingOperations.GetBindingExpression(obj, property);
            bindingExpression?.UpdateSource();
        }

        // After the element's own bindings, every visual descendant is visited depth-first with
        // the same properties.
        int childrenCount = VisualTreeHelper.GetChildrenCount(obj);
        for (int i = 0; i < childrenCount; i++)
        {
            UpdateBindingSources(VisualTreeHelper.GetChild(obj, i), properties);
        }
    }

    public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
    {
        DependencyObject dependencyObject = reference.InputHitTest(point) as DependencyObject;
        if (dependencyObject == null)
        {
            return null;
        }

        // Unlike TryFindParent, the hit element itself can be the result.
        if (dependencyObject is T asTParent)
        {
            return asTParent;
        }

        return TryFindParent<T>(dependencyObject);
    }
}
