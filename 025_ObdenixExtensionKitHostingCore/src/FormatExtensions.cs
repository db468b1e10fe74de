/*
 * Renders the extension-hosting data model as indented, human-readable text, with one
 * ToFormattedString overload per type. Each overload gives Wrap (objects, braces) or WrapArray
 * (collections, brackets) a callback that appends "Name: value" lines. Nested members call their
 * own overload with the callback's sublevel, so each nesting adds one level and two more spaces of
 * indent. Null objects and null or empty collections collapse to "[]", and an exception inside a
 * callback becomes an " ERROR: message" string instead of propagating. The CustomListData overload
 * also fills a static map from list ID to masked property names and uses it to hide those values.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using static Obdenix.ExtensionKit.Hosting.Core.StringExtensions;

namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// Static extension class whose overloads only return strings, except the CustomListData overload,
/// which also fills the shared static password map.
/// </summary>
public static class FormatExtensions
{
   /// <summary>
   /// Returned by Wrap in place of a brace block when the object is null.
   /// </summary>
   public const string EmptyObject = "[]";

   /// <summary>
   /// Returned by WrapArray when the collection is null or, for ICollection values, has no items.
   /// </summary>
   public const string EmptyCollection = "[]";

   /// <summary>
   /// StartupInfo is formatted at subLevel, so its braces line up with these field lines and its
   /// own fields sit one step deeper.
   /// </summary>
   public static string ToFormattedString(this ExtensionLoadData value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}StartupInfo: {value.StartupInfo.ToFormattedString(subLevel)}");
            // A null ElementNames prints as nothing; names are joined with "|", so ["A","B"] gives
            // "A|B".
            sb.AppendLine($"{LevelIndent(subLevel)}ElementNames: {string.Join("|", value.ElementNames ?? [])}");
         });

   public static string ToFormattedString(this ExtensionStartupInfo value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}ID: {value.ID}");
            sb.AppendLine($"{LevelIndent(subLevel)}Class: {value.Class}");
            sb.AppendLine($"{LevelIndent(subLevel)}Parameters: {value.Parameters}");
            sb.AppendLine($"{LevelIndent(subLevel)}AssemblyName: {value.AssemblyName}");
            // A null path is replaced by an empty string before CutOff is called with a limit of
            // 120 and an ellipsis marker.
            sb.AppendLine($"{LevelIndent(subLevel)}FullAssemblyPath: {(value.FullAssemblyPath ?? string.Empty).CutOff("\\", 120, "…")}");
         });

   public static string ToFormattedString(this ExtensionData value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            // Definition and CustomListDefinitions are formatted by their own overloads at
            // subLevel; a null Definition prints "[]".
            sb.AppendLine($"{LevelIndent(subLevel)}Definition: {value.Definition.ToFormattedString(subLevel)}");
            sb.AppendLine($"{LevelIndent(subLevel)}CustomListDefinitions: {value.CustomListDefinitions.ToFormattedString(subLevel)}");
         });

   public static string ToFormattedString(this ExtensionDefinition value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}ID: {value.ID}");
            sb.AppendLine($"{LevelIndent(subLevel)}Name: {value.Name}");
            sb.AppendLine($"{LevelIndent(subLevel)}Description: {value.Description}");
            sb.AppendLine($"{LevelIndent(subLevel)}Version: {value.Version}");
            sb.AppendLine($"{LevelIndent(subLevel)}MinVersion: {value.MinVersion}");
            sb.AppendLine($"{LevelIndent(subLevel)}Author: {value.Author}");
            sb.AppendLine($"{LevelIndent(subLevel)}Company: {value.Company}");
            sb.AppendLine($"{LevelIndent(subLevel)}Copyright: {value.Copyright}");
         });

   /// <summary>
   /// Mixes scalar fields with two nested collections; each nested call returns either "[]" or a
   /// block that starts on a new line.
   /// </summary>
   public static string ToFormattedString(this CustomListDefinition value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}ID: {value.ID}");
            sb.AppendLine($"{LevelIndent(subLevel)}Name: {value.Name}");
            sb.AppendLine($"{LevelIndent(subLevel)}Description: {value.Description}");
            sb.AppendLine($"{LevelIndent(subLevel)}PropertyInputPossible: {value.PropertyInputPossible}");
            sb.AppendLine($"{LevelIndent(subLevel)}PropertyInputDefaults: {value.PropertyInputDefaults.ToFormattedString(subLevel)}");
            sb.AppendLine($"{LevelIndent(subLevel)}Functions: {value.Functions.ToFormattedString(subLevel)}");
            sb.AppendLine($"{LevelIndent(subLevel)}SupportsDynamicFunctions: {value.SupportsDynamicFunctions}");
            sb.AppendLine($"{LevelIndent(subLevel)}SupportsPushOnly: {value.SupportsPushOnly}");
         });

   /// <summary>
   /// Items are numbered from 1. Each item's block text starts with a newline, so "Item 1:" is
   /// followed by that item's braces on the next line.
   /// </summary>
   public static string ToFormattedString(this CustomListDefinitionCollection value, int level = 0) =>
      WrapArray(
         value,
         level,
         (sb, subLevel) =>
         {
            var i = 1;
            foreach (var item in value)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Item {i++}:{item.ToFormattedString(subLevel)}");
            }
         });

   /// <summary>
   /// Prints the obsolete flat fields alongside TypeDefinition, so both the old settings and the
   /// typed settings show up in the output.
   /// </summary>
   public static string ToFormattedString(this CustomListPropertyDefinition value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}Name: {value.Name}");
            sb.AppendLine($"{LevelIndent(subLevel)}Value: {value.Value}");
            sb.AppendLine($"{LevelIndent(subLevel)}TypeDefinition: {value.TypeDefinition.ToFormattedString(subLevel)}");
            sb.AppendLine($"{LevelIndent(subLevel)}Fixed: {value.Fixed}");
            sb.AppendLine($"{LevelIndent(subLevel)}Masked (Obsolete): {value.Masked}");
            sb.AppendLine($"{LevelIndent(subLevel)}EvalParameters (Obsolete): {value.EvalParameters}");
            sb.AppendLine($"{LevelIndent(subLevel)}MultiLine (Obsolete): {value.MultiLine}");
            // A null SelectableValues prints as nothing; otherwise the values are joined with ",
            // ".
            sb.AppendLine($"{LevelIndent(subLevel)}SelectableValues (Obsolete): {string.Join(", ", value.SelectableValues ?? [])}");
         });

   public static string ToFormattedString(this CustomListPropertyDefinitionCollection value, int level = 0) =>
      WrapArray(
         value,
         level,
         (sb, subLevel) =>
         {
            var i = 1;
            foreach (var item in value)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Property Input {i++}:{item.ToFormattedString(subLevel)}");
            }
         });

   /// <summary>
   /// Adds lines by runtime subtype. String and number definitions list their settings, a boolean
   /// definition adds nothing, and any other subtype gets a marker line naming its runtime type.
   /// </summary>
   public static string ToFormattedString(this CustomListPropertyTypeDefinition value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}TypeName: {value.TypeName}");

            if (value is CustomListPropertyStringTypeDefinition stringTypeDefinition)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Masked: {stringTypeDefinition.Masked}");
               sb.AppendLine($"{LevelIndent(subLevel)}MultiLine: {stringTypeDefinition.MultiLine}");
               sb.AppendLine($"{LevelIndent(subLevel)}SelectableValues: {string.Join(", ", stringTypeDefinition.SelectableValues ?? [])}");
            }
            else if (value is CustomListPropertyNumberTypeDefinition numberTypeDefinition)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Integer: {numberTypeDefinition.Integer}");
               // A Minimum equal to double.MinValue (and a Maximum equal to double.MaxValue)
               // prints as an empty value instead of the extreme number.
               sb.AppendLine($"{LevelIndent(subLevel)}Minimum: {(numberTypeDefinition.Minimum == double.MinValue ? string.Empty : numberTypeDefinition.Minimum)}");
               sb.AppendLine($"{LevelIndent(subLevel)}Maximum: {(numberTypeDefinition.Maximum == double.MaxValue ? string.Empty : numberTypeDefinition.Maximum)}");
               // Each number is converted with ToString and the results are joined with ", "; a
               // null list prints nothing.
               sb.AppendLine($"{LevelIndent(subLevel)}SelectableValues: {string.Join(", ", numberTypeDefinition.SelectableValues?.Select(v => v.ToString())?.ToArray() ?? [])}");
            }
            else if (value is CustomListPropertyBooleanTypeDefinition)
            {
            }
            else
            {
               // Lets output continue for subtypes this method does not handle, naming them
               // instead of failing.
               sb.AppendLine($"{LevelIndent(subLevel)}=> Unhandled Type Definition: {value.GetType().Name}");
            }
         });

   public static string ToFormattedString(this CustomListColumn value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}Name: {value.Name}");
            sb.AppendLine($"{LevelIndent(subLevel)}Type: {value.Type}");
         });

   public static string ToFormattedString(this CustomListColumnCollection value, int level = 0) =>
      WrapArray(
         value,
         level,
         (sb, subLevel) =>
         {
            var i = 1;
            foreach (var item in value)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Column {i++}:{item.ToFormattedString(subLevel)}");
            }
         });

   public static string ToFormattedString(this CustomListFunctionInputParameterDefinition value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            // Name, Type and Description are read through CustomListFunctionParameterDefinition,
            // so the members declared on that type are the ones printed; Optional comes from the
            // input type itself. The return-parameter overload below follows the same pattern.
            sb.AppendLine($"{LevelIndent(subLevel)}Name: {((CustomListFunctionParameterDefinition)value).Name}");
            sb.AppendLine($"{LevelIndent(subLevel)}Type: {((CustomListFunctionParameterDefinition)value).Type}");
            sb.AppendLine($"{LevelIndent(subLevel)}Description: {((CustomListFunctionParameterDefinition)value).Description}");
            sb.AppendLine($"{LevelIndent(subLevel)}Optional: {value.Optional}");
         });

   public static string ToFormattedString(this CustomListFunctionInputParameterDefinitionCollection value, int level = 0) =>
      WrapArray(
         value,
         level,
         (sb, subLevel) =>
         {
            var i = 1;
            foreach (var item in value)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Input Parameter {i++}:{item.ToFormattedString(subLevel)}");
            }
         });

   public static string ToFormattedString(this CustomListFunctionReturnParameterDefinition value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}Name: {((CustomListFunctionParameterDefinition)value).Name}");
            sb.AppendLine($"{LevelIndent(subLevel)}Type: {((CustomListFunctionParameterDefinition)value).Type}");
            sb.AppendLine($"{LevelIndent(subLevel)}Description: {((CustomListFunctionParameterDefinition)value).Description}");
         });

   public static string ToFormattedString(this CustomListFunctionReturnParameterDefinitionCollection value, int level = 0) =>
      WrapArray(
         value,
         level,
         (sb, subLevel) =>
         {
            var i = 1;
            foreach (var item in value)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Return Parameter {i++}:{item.ToFormattedString(subLevel)}");
            }
         });

   public static string ToFormattedString(this CustomListFunctionDefinition value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}Name: {value.Name}");
            sb.AppendLine($"{LevelIndent(subLevel)}Description: {value.Description}");
            sb.AppendLine($"{LevelIndent(subLevel)}IsStatic: {value.IsStatic}");
            sb.AppendLine($"{LevelIndent(subLevel)}InputParameters: {value.InputParameters.ToFormattedString(subLevel)}");
            sb.AppendLine($"{LevelIndent(subLevel)}ReturnParameters: {value.ReturnParameters.ToFormattedString(subLevel)}");
         });

   public static string ToFormattedString(this CustomListFunctionDefinitionCollection value, int level = 0) =>
      WrapArray(
         value,
         level,
         (sb, subLevel) =>
         {
            var i = 1;
            foreach (var item in value)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Function {i++}:{item.ToFormattedString(subLevel)}");
            }
         });

   /// <summary>
   /// Name is checked with the list's Contains; on a match the value is shown as "&lt;masked&gt;".
   /// A null list masks nothing.
   /// </summary>
   public static string ToFormattedString(this KeyValueItem value, int level = 0, System.Collections.Generic.IList<string> passwordPropertyNames = null) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}Name: {value.Name}");
            if (passwordPropertyNames is not null && passwordPropertyNames.Contains(value.Name))
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Value: <masked>");
            }
            else
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Value: {value.Value}");
            }
         });

   /// <summary>
   /// itemText sets each entry's label, giving for example "Property 1:" when called from the
   /// CustomListData overload. The password list is passed unchanged to every item.
   /// </summary>
   public static string ToFormattedString(this KeyValueItemCollection value, int level = 0, string itemText = "Item", System.Collections.Generic.IList<string> passwordPropertyNames = null) =>
      WrapArray(
         value,
         level,
         (sb, subLevel) =>
         {
            var i = 1;
            foreach (var item in value)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}{itemText} {i++}:{item.ToFormattedString(subLevel, passwordPropertyNames)}");
            }
         });

   public static string ToFormattedString(this CustomListObjectElement value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            foreach (var keyValue in value)
            {
               var key = keyValue.Key;
               var element = keyValue.Value;

               // Each entry prints its key and the ToString result of its element; a null element
               // leaves the text after the colon empty.
               sb.AppendLine($"{LevelIndent(subLevel)}{key}: {element?.ToString()}");
            }
         });

   /// <summary>
   /// Prints only the first element in full, then a summary when there are more. For example, 5
   /// items give "Item 1:" with its block, then "...", "4 more item(s)", "...".
   /// </summary>
   public static string ToFormattedString(this CustomListObjectElementCollection value, int level = 0) =>
      WrapArray(
         value,
         level,
         (sb, subLevel) =>
         {
            var i = 1;
            foreach (var item in value)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Item {i++}:{item.ToFormattedString(subLevel)}");

               // Checked after the first item is written, so a single-item collection prints just
               // that item with no summary.
               if (value.Count > 1)
               {
                  sb.AppendLine($"{LevelIndent(subLevel)}...");
                  sb.AppendLine($"{LevelIndent(subLevel)}{value.Count - 1} more item(s)");
                  sb.AppendLine($"{LevelIndent(subLevel)}...");
                  break;
               }
            }
         });

   /// <summary>
   /// listID selects which property names are masked in Properties; without a non-blank listID,
   /// nothing is masked.
   /// </summary>
   public static string ToFormattedString(this CustomListData value, int level = 0, string listID = null) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            // Stays null unless the map holds an entry for listID, in which case Properties are
            // formatted with those names masked.
            System.Collections.Generic.List<string> passwordPropertyNames = null;
            if(listID.IsNotNullOrWhiteSpace())
            {
               // Cache properties with password settings

               if(_listID2PasswordPropertyNamesMap is null && ExtensionPipeClient.CustomListDefinitions is not null)
               {
                  // The map is built at most once, on the first call with a listID while
                  // ExtensionPipeClient.CustomListDefinitions is non-null. If those definitions
                  // are null, the map stays null and construction is tried again on the next such
                  // call. Once built, even if empty, it is reused for every later call.
                  _listID2PasswordPropertyNamesMap = new();

                  foreach(var customListDefinition in ExtensionPipeClient.CustomListDefinitions)
                  {
                     if (customListDefinition.PropertyInputDefaults is not null)
                     {
                        foreach (var c in customListDefinition.PropertyInputDefaults)
                        {
                           if (c.Name.IsNotNullOrWhiteSpace())
                           {
                              // A property counts as a password if its obsolete Masked flag or its
                              // string type definition's Masked flag is set; unnamed properties
                              // were already skipped above.
                              if (c.Masked || (c.TypeDefinition is CustomListPropertyStringTypeDefinition stringTypeDefinition && stringTypeDefinition.Masked))
                              {
                                 // Definitions that share an ID merge into one list, and a name
                                 // already present is not added twice.
                                 if (_listID2PasswordPropertyNamesMap.TryGetValue(customListDefinition.ID, out var passwordPropertyNamesInDictionary))
                                 {
                                    if (!passwordPropertyNamesInDictionary.Contains(c.Name))
                                    {
                                       passwordPropertyNamesInDictionary.Add(c.Name);
                                    }
                                 }
                                 else
                                 {
                                    // Starts the list for this definition ID with its first masked
                                    // name.
                                    _listID2PasswordPropertyNamesMap.Add(customListDefinition.ID, [c.Name]);
                                 }
                              }
                           }
                        }
                     }
                  }
               }

               // With no map, or no entry for listID, passwordPropertyNames stays null and nothing
               // is masked.
               _listID2PasswordPropertyNamesMap?.TryGetValue(listID, out passwordPropertyNames);
            }

            sb.AppendLine($"{LevelIndent(subLevel)}ListName: {value.ListName}");
            sb.AppendLine($"{LevelIndent(subLevel)}Tag: {value.Tag}");
            sb.AppendLine($"{LevelIndent(subLevel)}Parameter: {value.Parameter}");
            // Properties are labeled "Property" instead of the default "Item", and the password
            // names are passed down to each KeyValueItem.
            sb.AppendLine($"{LevelIndent(subLevel)}Properties: {value.Properties.ToFormattedString(subLevel,"Property", passwordPropertyNames)}");
         });

   public static string ToFormattedString(this CustomListExecuteFunctionValue value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}TypeName: {value.TypeName}");
            sb.AppendLine($"{LevelIndent(subLevel)}StringValue: {value.StringValue}");
            // ObjectValue and CollectionValue go through their own overloads, so CollectionValue
            // shows only its first element plus a count of the rest.
            sb.AppendLine($"{LevelIndent(subLevel)}ObjectValue: {value.ObjectValue.ToFormattedString(subLevel)}");
            sb.AppendLine($"{LevelIndent(subLevel)}CollectionValue: {value.CollectionValue.ToFormattedString(subLevel)}");
         });

   public static string ToFormattedString(this CustomListExecuteFunctionValueCollection value, int level = 0) =>
      WrapArray(
         value,
         level,
         (sb, subLevel) =>
         {
            var i = 1;
            foreach (var item in value)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Value {i++}:{item.ToFormattedString(subLevel)}");
            }
         });

   public static string ToFormattedString(this CustomListExecuteParameterContext value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}ListName: {value.ListName}");
            sb.AppendLine($"{LevelIndent(subLevel)}FunctionName: {value.FunctionName}");
            sb.AppendLine($"{LevelIndent(subLevel)}Tag: {value.Tag}");
            sb.AppendLine($"{LevelIndent(subLevel)}Values: {value.Values.ToFormattedString(subLevel)}");
         });

   public static string ToFormattedString(this CustomListExecuteReturnContext value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}ReloadAfterExecution: {value.ReloadAfterExecution}");
            sb.AppendLine($"{LevelIndent(subLevel)}FunctionName: {value.FunctionName}");
            sb.AppendLine($"{LevelIndent(subLevel)}Tag: {value.Tag}");
            sb.AppendLine($"{LevelIndent(subLevel)}Values: {value.Values.ToFormattedString(subLevel)}");
         });

   public static string ToFormattedString(this CustomListDataServicePushInfo value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            // Action and Index print as plain values; Items uses the collection overload, so only
            // its first element appears in full.
            sb.AppendLine($"{LevelIndent(subLevel)}Action: {value.Action}");
            sb.AppendLine($"{LevelIndent(subLevel)}Index: {value.Index}");
            sb.AppendLine($"{LevelIndent(subLevel)}Items: {value.Items.ToFormattedString(subLevel)}");
         });

   public static string ToFormattedString(this Message value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            sb.AppendLine($"{LevelIndent(subLevel)}Code: {value.Code}");
            sb.AppendLine($"{LevelIndent(subLevel)}Text: {value.Text}");
         });

   /// <summary>
   /// Produces numbered "Error n:" entries, each with its Message as a nested block. An exception
   /// thrown while iterating is rethrown to WrapArray, which turns it into the ERROR text.
   /// </summary>
   public static string ToFormattedString(this ErrorCollection value, int level = 0)
   {
      try
      {
         return WrapArray(
            value,
            level,
            (sb, subLevel) =>
            {
               var i = 1;

               try
               {
                  foreach (var item in value)
                  {
                     sb.AppendLine($"{LevelIndent(subLevel)}Error {i++}: {item.ToFormattedString(subLevel)}");
                  }
               }
               catch (Exception)
               { 
                  throw;
               }
            });
      }
      catch (Exception)
      {
         throw;
      }
   }

   public static string ToFormattedString(this WarningCollection value, int level = 0) =>
      WrapArray(
         value,
         level,
         (sb, subLevel) =>
         {
            var i = 1;
            foreach (var item in value)
            {
               sb.AppendLine($"{LevelIndent(subLevel)}Warning {i++}: {item.ToFormattedString(subLevel)}");
            }
         });

   public static string ToFormattedString(this Result value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            // Errors and Warnings each print "[]" when null or empty.
            sb.AppendLine($"{LevelIndent(subLevel)}Errors: {value.Errors.ToFormattedString(subLevel)}");
            sb.AppendLine($"{LevelIndent(subLevel)}Warnings: {value.Warnings.ToFormattedString(subLevel)}");
         });

   /// <summary>
   /// The Value line depends on the compile-time TValue, not on the runtime type of Value. Strings
   /// print as they are, bool goes through ToString, five known data types print as
   /// "&lt;TypeName&gt;" followed by their block, and anything else prints only its type name.
   /// </summary>
   public static string ToFormattedString<TValue>(this Result<TValue> value, int level = 0) =>
      Wrap(
         value,
         level,
         (sb, subLevel) =>
         {
            string valueText = null;

            var t = typeof(TValue);
            if(t == typeof(string))
            {
               valueText = value.Value as string;
            }
            else if(t == typeof(bool))
            {
               // For example, true prints as "True".
               valueText = value.Value.ToString();
            }
            else if (t == typeof(ExtensionData))
            {
               // Because of the "as" cast and ?., a null Value prints only the type prefix, for
               // example "<ExtensionData> ".
               valueText = $"<{t.Name}> {(value.Value as ExtensionData)?.ToFormattedString(subLevel)}";
            }
            else if (t == typeof(CustomListColumnCollection))
            {
               valueText = $"<{t.Name}> {(value.Value as CustomListColumnCollection)?.ToFormattedString(subLevel)}";
            }
            else if (t == typeof(CustomListObjectElementCollection))
            {
               valueText = $"<{t.Name}> {(value.Value as CustomListObjectElementCollection)?.ToFormattedString(subLevel)}";
            }
            else if (t == typeof(CustomListFunctionDefinitionCollection))
            {
               valueText = $"<{t.Name}> {(value.Value as CustomListFunctionDefinitionCollection)?.ToFormattedString(subLevel)}";
            }
            else if (t == typeof(CustomListExecuteReturnContext))
            {
               valueText = $"<{t.Name}> {(value.Value as CustomListExecuteReturnContext)?.ToFormattedString(subLevel)}";
            }
            else
            {
               // The value itself is not shown for other types; for a generic TValue, Name carries
               // the backtick-and-arity form such as "List`1".
               valueText = $"Unknown type '{t.Name}'";
            }

            sb.AppendLine($"{LevelIndent(subLevel)}Value: {valueText}");
            sb.AppendLine($"{LevelIndent(subLevel)}Errors: {value.Errors.ToFormattedString(subLevel)}");
            sb.AppendLine($"{LevelIndent(subLevel)}Warnings: {value.Warnings.ToFormattedString(subLevel)}");
         });

   /// <summary>
   /// Two spaces per level, so level 3 gives six spaces; zero or negative levels give no indent.
   /// </summary>
   public static string LevelIndent(int level) => level > 0 ? new string(' ', level * 2) : string.Empty;

   /// <summary>
   /// Writes a newline, an opening brace at level, the callback's lines at level + 1, and a closing
   /// brace at level with no trailing newline, so the caller's AppendLine ends that line. For a
   /// Message at level 0 the result is "\n{\n  Code: ...\n  Text: ...\n}".
   /// </summary>
   public static string Wrap(int level, Action<StringBuilder, int> writeAction)
   {
      try
      {
         var sb = new StringBuilder();

         // The leading newline moves the block below the "Key:" text it is appended after.
         sb.AppendLine();
         sb.AppendLine($"{LevelIndent(level)}{{");

         // A null callback yields just the two braces.
         writeAction?.Invoke(sb, level + 1);

         // Append rather than AppendLine, so the caller decides what follows the closing brace.
         sb.Append($"{LevelIndent(level)}}}");

         return sb.ToString();
      }
      catch(Exception ex)
      {
         // An exception from the callback replaces the whole block with this text. Nested
         // overloads catch their own exceptions, so the message appears at the level that failed.
         // The leading space separates it from a preceding "Key:".
         return " ERROR: " + ex.Message;
      }
   }

   /// <summary>
   /// Only checks for null; a non-null object always gets a brace block, even when the callback
   /// writes nothing.
   /// </summary>
   public static string Wrap(object value, int level, Action<StringBuilder, int> writeAction) => 
      value is not null ? Wrap(level, writeAction) : EmptyObject;

   /// <summary>
   /// Same layout and error handling as Wrap, but with square brackets.
   /// </summary>
   public static string WrapArray(int level, Action<StringBuilder, int> writeAction)
   {
      try
      {
         var sb = new StringBuilder();

         sb.AppendLine();
         sb.AppendLine($"{LevelIndent(level)}[");

         writeAction?.Invoke(sb, level + 1);

         sb.Append($"{LevelIndent(level)}]");

         return sb.ToString();
      }
      catch (Exception ex)
      {
         return " ERROR: " + ex.Message;
      }
   }

   /// <summary>
   /// Collapses null and empty collections to "[]" so they stay on one line after "Key: ".
   /// </summary>
   public static string WrapArray(object value, int level, Action<StringBuilder, int> writeAction)
   {
      if (value is null)
      {
         return EmptyCollection;
      }

      // The emptiness check applies only to values that implement non-generic ICollection; other
      // empty sequences still produce an empty bracket block.
      if (value is ICollection collection && collection.Count == 0)
      {
         return EmptyCollection;
      }

      return WrapArray(level, writeAction);
   }

   /// <summary>
   /// Maps a custom list definition ID to the property names whose values are masked. It is shared
   /// by all calls, filled only by the CustomListData overload and never cleared in this class.
   /// </summary>
   static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> _listID2PasswordPropertyNamesMap;
}
