/*
 * Builds the scripting snippet tree. Each family of overloads fills in defaults and funnels into
 * one full overload per node kind, which creates the node, sets its ParentNode and appends it to
 * the end of the parent's Children. A null parent creates nothing and yields null. Because the
 * builders accept a nullable receiver, one result can be passed straight into the next call
 * without null checks. Main groups, properties and methods default to SnippetScope.Both, while
 * groups, examples and statements default to ScriptBox. Two further helpers insert into a group's
 * Children at a name-sorted position, treating folder groups separately from other items.
 */
using System;

using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;

namespace Obdenix.Designer
{
    internal static class SnippetNodeItemExtensions
    {
        /// <summary>
        /// Uses the name as its own description and gives the main group scope Both.
        /// </summary>
        public static LuaMainGroupSnippetNodeItem? AddMainGroup(this SnippetNodeItem? parentNode, string name)
        {
            return parentNode.AddMainGroup(name, name, SnippetScope.Both);
        }

        public static LuaMainGroupSnippetNodeItem? AddMainGroup(this SnippetNodeItem? parentNode, string name, string description)
        {
            return parentNode.AddMainGroup(name, description, SnippetScope.Both);
        }

        public static LuaMainGroupSnippetNodeItem? AddMainGroup(this SnippetNodeItem? parentNode, string name, SnippetScope scope)
        {
            return parentNode.AddMainGroup(name, name, scope);
        }

        /// <summary>
        /// Main groups created through the shorter overloads carry an empty snippet string.
        /// </summary>
        public static LuaMainGroupSnippetNodeItem? AddMainGroup(this SnippetNodeItem? parentNode, string name, string description, SnippetScope scope)
        {
            return parentNode.AddMainGroup(name, description, string.Empty, scope);
        }

        /// <summary>
        /// This is the core builder for main groups. A null description falls back to the name, so
        /// a call with name "io" and a null description shows "io" as the description.
        /// </summary>
        public static LuaMainGroupSnippetNodeItem? AddMainGroup(this SnippetNodeItem? parentNode, string name, string description, string snippet,
                                                              SnippetScope scope)
        {
            LuaMainGroupSnippetNodeItem? result = null;
            
            // With no parent the node is never created, so a null result signals that nothing was
            // inserted.
            if (parentNode != null)
            {
                result = new LuaMainGroupSnippetNodeItem(name, description ?? name, snippet, scope) { ParentNode = parentNode };
                parentNode.Children.Add(result);
            }
            
            return result;
        }

        /// <summary>
        /// Passes null for both caret snippets and an empty example, with ScriptBox scope.
        /// </summary>
        public static LuaGroupSnippetNodeItem? AddGroup(this SnippetNodeItem? parentNode, string name)
        {
            return parentNode.AddGroup(name, name, null, null, string.Empty, SnippetScope.ScriptBox);
        }

        public static LuaGroupSnippetNodeItem? AddGroup(this SnippetNodeItem? parentNode, string name, string description)
        {
            return parentNode.AddGroup(name, description, null, null, string.Empty, SnippetScope.ScriptBox);
        }

        /// <summary>
        /// The single snippet becomes the before-caret part, and nothing is placed after the caret.
        /// </summary>
        public static LuaGroupSnippetNodeItem? AddGroup(this SnippetNodeItem? parentNode, string name, string description, string snippet)
        {
            return parentNode.AddGroup(name, description, snippet, null, string.Empty, SnippetScope.ScriptBox);
        }
        
        /// <summary>
        /// Passes an empty before-caret snippet, no after-caret snippet and the given scope.
        /// </summary>
        public static LuaGroupSnippetNodeItem? AddGroup(this SnippetNodeItem? parentNode, string name, string description, SnippetScope scope)
        {
            return parentNode.AddGroup(name, description, string.Empty, null, string.Empty, scope);
        }
        
        public static LuaGroupSnippetNodeItem? AddGroup(this SnippetNodeItem? parentNode, string name, string description, string snippet, SnippetScope scope)
        {
            return parentNode.AddGroup(name, description, snippet, null, string.Empty, scope);
        }
        
        /// <summary>
        /// The after-caret snippet may be null. The example stays empty and the scope is ScriptBox.
        /// </summary>
        public static LuaGroupSnippetNodeItem? AddGroup(this SnippetNodeItem? parentNode, string name, string description, string snippetBeforeCaret,
                                                      string? snippetAfterCaret)
        {
            return parentNode.AddGroup(name, description, snippetBeforeCaret, snippetAfterCaret, string.Empty, SnippetScope.ScriptBox);
        }

        public static LuaGroupSnippetNodeItem? AddGroup(this SnippetNodeItem? parentNode, string name, string description, string snippetBeforeCaret,
                                                      string? snippetAfterCaret, string example)
        {
            return parentNode.AddGroup(name, description, snippetBeforeCaret, snippetAfterCaret, example, SnippetScope.ScriptBox);
        }

        /// <summary>
        /// This is the core builder for groups. A null description falls back to the name, and the
        /// new node goes after any existing children with no sorting.
        /// </summary>
        public static LuaGroupSnippetNodeItem? AddGroup(this SnippetNodeItem? parentNode, string name, string description, string snippetBeforeCaret, string? snippetAfterCaret,
                                                     string example, SnippetScope scope)
        {
            LuaGroupSnippetNodeItem? result = null;

            if(parentNode != null)
            {
                result = new LuaGroupSnippetNodeItem(name, description ?? name, snippetBeforeCaret, snippetAfterCaret, example, scope) { ParentNode = parentNode };
                parentNode.Children.Add(result);
            }
            
            return result;
        }

        /// <summary>
        /// The typed helpers fix the property type: string here, double for numbers and bool for
        /// booleans. Each defaults to scope Both and can take the name as its description.
        /// </summary>
        public static PropertySnippetNodeItem? AddStringProperty(this SnippetNodeItem? parentNode, string name, string snippet,
                                                             SnippetScope scope = SnippetScope.Both)
        {
            return parentNode.AddProperty(name, name, snippet, typeof(string), scope);
        }

        public static PropertySnippetNodeItem? AddStringProperty(this SnippetNodeItem? parentNode, string name, string description, string snippet,
                                                             SnippetScope scope = SnippetScope.Both)
        {
            return parentNode.AddProperty(name, description, snippet, typeof(string), scope);
        }

        public static PropertySnippetNodeItem? AddNumberProperty(this SnippetNodeItem? parentNode, string name, string snippet,
                                                             SnippetScope scope = SnippetScope.Both)
        {
            return parentNode.AddProperty(name, name, snippet, typeof(double), scope);
        }

        public static PropertySnippetNodeItem? AddNumberProperty(this SnippetNodeItem? parentNode, string name, string description, string snippet,
                                                             SnippetScope scope = SnippetScope.Both)
        {
            return parentNode.AddProperty(name, description, snippet, typeof(double), scope);
        }
        
        public static PropertySnippetNodeItem? AddBooleanProperty(this SnippetNodeItem? parentNode, string name, string snippet,
                                                             SnippetScope scope = SnippetScope.Both)
        {
            return parentNode.AddProperty(name, name, snippet, typeof(bool), scope);
        }

        public static PropertySnippetNodeItem? AddBooleanProperty(this SnippetNodeItem? parentNode, string name, string description, string snippet,
                                                             SnippetScope scope = SnippetScope.Both)
        {
            return parentNode.AddProperty(name, description, snippet, typeof(bool), scope);
        }

        /// <summary>
        /// Passing null as the description makes the core builder reuse the name.
        /// </summary>
        public static PropertySnippetNodeItem? AddProperty(this SnippetNodeItem? parentNode, string name, string snippet)
        {
            return parentNode.AddProperty(name, description: null, snippet);
        }

        public static PropertySnippetNodeItem? AddProperty(this SnippetNodeItem? parentNode, string name, string? description, string snippet)
        {
            // A null property type leaves the property untyped. The scope defaults to Both.
            return parentNode.AddProperty(name, description, snippet, propertyType : null);
        }

        /// <summary>
        /// The property type is whatever the column's ToClrType returns; the scope is Both.
        /// </summary>
        public static PropertySnippetNodeItem? AddProperty(this SnippetNodeItem? parentNode, string name, string? description, string snippet, ListElementColumnInfo column)
        {
            return parentNode.AddProperty(name, description, snippet, column.ToClrType());
        }

        public static PropertySnippetNodeItem? AddProperty(this SnippetNodeItem? parentNode, string name, string? description, string snippet, Type? propertyType)
        {
            return parentNode.AddProperty(name, description, snippet, propertyType, SnippetScope.Both);
        }

        public static PropertySnippetNodeItem? AddProperty(this SnippetNodeItem? parentNode, string name, string? description, string snippet, ListElementColumnInfo column, SnippetScope scope)
        {
            return parentNode.AddProperty(name, description, snippet, column.ToClrType(), scope);
        }

        /// <summary>
        /// This is the core builder for properties. It follows the same null-parent rule and
        /// description fallback as the other builders.
        /// </summary>
        public static PropertySnippetNodeItem? AddProperty(this SnippetNodeItem? parentNode, string name, string? description, string snippet, Type? propertyType, SnippetScope scope)
        {
            PropertySnippetNodeItem? result = null;

            if(parentNode != null)
            {
                result = new PropertySnippetNodeItem(name, description ?? name, snippet, propertyType, scope) { ParentNode = parentNode };
                parentNode.Children.Add(result);
            }
            
            return result;
        }

        /// <summary>
        /// The method helpers default to no after-caret snippet, an empty example, scope Both and
        /// ReturnType.Void.
        /// </summary>
        public static MethodSnippetNodeItem? AddMethod(this SnippetNodeItem? parentNode, string name, string snippet,
                                                   ReturnType returnType = ReturnType.Void)
        {
            return parentNode.AddMethod(name, name, snippet, snippetAfterCaret: null, example: string.Empty, SnippetScope.Both, returnType);
        }

        public static MethodSnippetNodeItem? AddMethod(this SnippetNodeItem? parentNode, string name, string description, string snippet,
                                                       ReturnType returnType = ReturnType.Void)
        {
            return parentNode.AddMethod(name, description, snippet, snippetAfterCaret: null, example: string.Empty, SnippetScope.Both, returnType);
        }

        public static MethodSnippetNodeItem? AddMethod(this SnippetNodeItem? parentNode, string name, string description, string snippet, SnippetScope scope,
                                                   ReturnType returnType = ReturnType.Void)
        {
            return parentNode.AddMethod(name, description, snippet, snippetAfterCaret: null, example: string.Empty, scope, returnType);
        }

        /// <summary>
        /// Splits the snippet around the caret and keeps the example empty.
        /// </summary>
        public static MethodSnippetNodeItem? AddMethod(this SnippetNodeItem? parentNode, string name, string description, string snippetBeforeCaret,
                                                       string? snippetAfterCaret, ReturnType returnType = ReturnType.Void)
        {
            return parentNode.AddMethod(name, description, snippetBeforeCaret, snippetAfterCaret, example: string.Empty, SnippetScope.Both, returnType);
        }

        /// <summary>
        /// The example may be null here and is passed on unchanged.
        /// </summary>
        public static MethodSnippetNodeItem? AddMethod(this SnippetNodeItem? parentNode, string name, string description, string snippetBeforeCaret,
                                                       string? snippetAfterCaret, string? example, ReturnType returnType = ReturnType.Void)
        {
            return parentNode.AddMethod(name, description, snippetBeforeCaret, snippetAfterCaret, example, SnippetScope.Both, returnType);
        }

        /// <summary>
        /// This is the core builder for methods. A null description falls back to the name, and the
        /// return type is stored on the node.
        /// </summary>
        public static MethodSnippetNodeItem? AddMethod(this SnippetNodeItem? parentNode, string name, string description, string snippetBeforeCaret, string? snippetAfterCaret,
                                                       string? example, SnippetScope scope, ReturnType returnType = ReturnType.Void)
        {
            MethodSnippetNodeItem? result = null;
            
            if (parentNode != null)
            {
                result = new MethodSnippetNodeItem(name, description ?? name, snippetBeforeCaret, snippetAfterCaret, example, scope, returnType) { ParentNode = parentNode };
                parentNode.Children.Add(result);
            }
            
            return result;
        }

        /// <summary>
        /// Examples default to ScriptBox scope, with the name as the description.
        /// </summary>
        public static ExampleSnippetNodeItem? AddExample(this SnippetNodeItem? parentNode, string name, string snippet)
        {
            return parentNode.AddExample(name, name, snippet, SnippetScope.ScriptBox);
        }

        /// <summary>
        /// The name fallback for a missing description happens here, because the core AddExample
        /// passes the description through unchanged.
        /// </summary>
        public static ExampleSnippetNodeItem? AddExample(this SnippetNodeItem? parentNode, string name, string? description, string snippet)
        {
            return parentNode.AddExample(name, description ?? name, snippet, SnippetScope.ScriptBox);
        }

        /// <summary>
        /// This is the core builder for examples. The description goes to the node exactly as
        /// given, so callers that want the name fallback use the shorter overloads.
        /// </summary>
        public static ExampleSnippetNodeItem? AddExample(this SnippetNodeItem? parentNode, string name, string? description, string snippet, SnippetScope scope)
        {
            ExampleSnippetNodeItem? result = null;
            
            if (parentNode != null)
            {
                result = new ExampleSnippetNodeItem(name, description, snippet, scope) { ParentNode = parentNode };
                parentNode.Children.Add(result);
            }
            
            return result;
        }

        /// <summary>
        /// Statements default to ScriptBox scope, with the name as the description.
        /// </summary>
        public static StatementSnippetNodeItem? AddStatement(this SnippetNodeItem? parentNode, string name, string snippet)
        {
            return parentNode.AddStatement(name, name, snippet, SnippetScope.ScriptBox);
        }

        public static StatementSnippetNodeItem? AddStatement(this SnippetNodeItem? parentNode, string name, string description, string snippet)
        {
            // Applies the name fallback before calling the core builder, which does no fallback
            // itself.
            return parentNode.AddStatement(name, description ?? name, snippet, SnippetScope.ScriptBox);
        }

        /// <summary>
        /// This is the core builder for statements. Like AddExample, it passes the description
        /// through unchanged.
        /// </summary>
        public static StatementSnippetNodeItem? AddStatement(this SnippetNodeItem? parentNode, string name, string description, string snippet, SnippetScope scope)
        {
            StatementSnippetNodeItem? result = null;
            
            if (parentNode != null)
            {
                result = new StatementSnippetNodeItem(name, description, snippet, scope) { ParentNode = parentNode };
                parentNode.Children.Add(result);
            }
            
            return result;
        }
        
        /// <summary>
        /// Finds the insertion index by walking Children. Folder groups are always stepped over,
        /// and the walk stops at the first other child whose name sorts after the item's under
        /// invariant-culture comparison. Equal names do not stop the walk, so the item lands after
        /// existing items with the same name. The method only inserts the item.
        /// </summary>
        public static void AddLeafSorted(this GroupSnippetNodeItem node, SnippetNodeItem item)
        {
            var itemCount = 0;

            foreach (var child in node.Children)
            {
                // For example, with children [folder A, folder Z, "alpha", "kappa"] and item
                // "gamma", the walk counts 3 and stops at "kappa", so "gamma" is inserted at index
                // 3.
                if (child is not LuaFolderGroupSnippetNodeItem && string.Compare(child.Name, item.Name, StringComparison.InvariantCulture) > 0)
                    break;

                itemCount++;
            }

            // If no child stops the walk, itemCount equals the child count and the item is
            // appended at the end. An empty Children list gives index 0.
            node.Children.Insert(itemCount, item);
        }

        /// <summary>
        /// Counts only folder groups whose names sort at or before the new folder's name, and stops
        /// at the first folder that sorts after it.
        /// </summary>
        public static void AddNodeSorted(this GroupSnippetNodeItem node, LuaFolderGroupSnippetNodeItem item)
        {
            var itemCount = 0;

            foreach (var child in node.Children)
            {
                // Items that are not folders are skipped without being counted.
                if (child is not LuaFolderGroupSnippetNodeItem folderGroup)
                    continue;

                // For example, with [folder B, folder M, leaf X] and new folder G, B counts 1, and
                // M sorts after G and stops the walk, so G is inserted at index 1.
                if (string.Compare(folderGroup.Name, item.Name, StringComparison.InvariantCulture) > 0)
                    break;

                itemCount++;
            }

            // The index counts only folders, so it points to the intended slot only while all
            // folder groups come before the other items in Children. AddLeafSorted never stops at
            // a folder, so it places new leaves after leading folders.
            node.Children.Insert(itemCount, item);
        }
    }
}
