/*
 * Builds the block-snippet tree for one screen control by adding a collapsed subgroup named after
 * it and, when the control's class has an AssociatedMockAttribute, filling that subgroup by
 * reflecting over the mock type. Named controls inside list, tile-view and tile templates come
 * first, added by recursion under this subgroup with the owning control as their parent. Next,
 * public instance properties of the mock become get/set subgroups, and methods marked with
 * MockMethodSnippetAttribute become function-call snippets. Video controls then get an extra
 * subgroup of screenshot snippets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Obdenix.BuildingBlocks;
using Obdenix.Common;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer.Scripting
{
    internal partial class SnippetsCollection
	{
		public void AddBlockItemsForControl(SnippetNodeItem node, ScreenInfo screen, ControlInfo control, ControlInfo parentControl = null)
		{
			// Create new sub group
			BlockSubGroupSnippetNodeItem subgroup = new BlockSubGroupSnippetNodeItem(control.GetDisplayName(false, false, true));

			subgroup.ParentNode = node;
			subgroup.IsExpanded = false;
			node.Children.Add(subgroup);

			// Without an AssociatedMockAttribute on the control's class, type is null and the
			// subgroup added above stays empty.
			Type type = control.GetType().GetCustomAttribute<AssociatedMockAttribute>()?.MockType;
			if (type != null)
			{
				// Create items for children controls
				ControlInfo[] childrenControls = null;
				// Null for top-level controls; for template children it carries the owning
				// control's name into every block built below.
				string parentControlName = parentControl?.Name;
				if (control is ListView2Info)
				{
					// Template controls without a name are left out, since every block addresses
					// its control by name.
					childrenControls = ((ListView2Info)control).Template.Controls.Where(c => c.Name.IsNotNullOrEmpty()).ToArray();
				}
				else if (control is TileView2Info)
				{
					childrenControls = ((TileView2Info)control).Template.Controls.Where(c => c.Name.IsNotNullOrEmpty()).ToArray();
				}
				else if (control is TileInfo)
				{
					childrenControls = ((TileInfo)control).Template.Controls.Where(c => c.Name.IsNotNullOrEmpty()).ToArray();
				}
				if (childrenControls != null && childrenControls.Any())
				{
					if (childrenControls.Length > 0)
					{
						foreach (ControlInfo childControl in childrenControls)
						{
							// Each child gets its own subgroup inside this one, and its template
							// children nest one level deeper again.
							AddBlockItemsForControl(subgroup, screen, childControl, control);
						}
					}
				}

                // Create sub group for "Location and Size"
                var locationAndSizeProps = new string[] { "LM_Height", "LM_Width", "LM_Top", "LM_Left" };
				// Pairs with locationAndSizeProps by index (LM_Height with height, and so on);
				// both arrays go to the combined get and set blocks.
				var smallPopupLocationAndSizeProps = new string[] { "height", "width", "top", "left" };
				foreach (PropertyInfo property in GetBlockSortedProperties(type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.IsSpecialName == false)))
                {
					BlockSubGroupSnippetNodeItem subsubgroup = null;
					// Prefixing "LM_" matches mock property names against the array, so a property
					// named Top gives "LM_Top" and is handled here. All four properties reach the
					// continue. Only Height builds the shared subgroup, so it appears once
					// whichever of the four sorts first, and not at all if the mock has no Height.
					if  (locationAndSizeProps.Contains("LM_" + property.Name))
					{
						if (property.Name == "Height")
						{
							// Add to new sub group
							subsubgroup = new BlockSubGroupSnippetNodeItem("Loc SnippetsCollection_Height_Width_Top_Left");

							subsubgroup.ParentNode = subgroup;
							subsubgroup.IsExpanded = true;
							subgroup.Children.Add(subsubgroup);

							// One getter and one setter cover all four values, and the getter is
							// typed as double to match the "Number" type it passes.
							subsubgroup.Children.Add(
								new BlockSnippetNodeItem("Loc _General_GetValue") { ParentNode = subsubgroup, Block = XmlBlocks.GetScreenControlPropertyArrayBlock(screen.Title, control.Name, "Number", locationAndSizeProps, smallPopupLocationAndSizeProps, parentControlName), DataType = typeof(double) });

							subsubgroup.Children.Add(
								new BlockSnippetNodeItem("Loc _General_SetValue") { ParentNode = subsubgroup, Block = XmlBlocks.SetScreenControlPropertyArrayBlock(screen.Title, control.Name, "Number", locationAndSizeProps, smallPopupLocationAndSizeProps, parentControlName) });
						}
						continue;
					}

          // hasGetter is fixed to true, so a property is listed whenever its get block is not
          // null. A setter is offered only when the property has a set accessor.
          bool hasGetter = true;
					bool hasSetter = property.SetMethod != null;

					string getBlockName = null;
					string getBlockConversion = null;
					// Only the Text property of a text box gets a name and conversion passed to
					// its get block; every other property passes null for both.
					if (property.Name == "Text" && control is TextBoxInfo)
					{
						getBlockName = "TONUMBER";
						getBlockConversion = "LENGTHOF#" + getBlockName;
					}
					// MockBlockDisplayAttribute takes precedence over MockDisplayAttribute, and
					// the cast shows it derives from it. With neither present, the raw property
					// name is shown.
					var mockBlockDisplayAttribute = (MockDisplayAttribute)property.GetCustomAttributes().OfType<MockBlockDisplayAttribute>().FirstOrDefault();
					mockBlockDisplayAttribute = mockBlockDisplayAttribute ?? (MockDisplayAttribute)property.GetCustomAttributes().OfType<MockDisplayAttribute>().FirstOrDefault();
					string displayName = (mockBlockDisplayAttribute == null ? property.Name : mockBlockDisplayAttribute.Name);
					BlockSnippetNodeItem getNode = new BlockSnippetNodeItem("Loc _General_GetValue")
					{
						Block = XmlBlocks.GetScreenControlPropertyBlock(
							screen.Title,
							control.Name,
							property,
							displayName,
							getBlockName,
							getBlockConversion,
							parentControlName),
						DataType = ConvertToBlockDataType(property.PropertyType)
					};

					// A null get block drops the property completely, setter included, and no
					// subgroup is created for it.
					if (getNode.Block != null && (hasGetter || hasSetter))
					{
                        // Add to new sub group
                        subsubgroup = new BlockSubGroupSnippetNodeItem("Loc " + displayName);

						subsubgroup.ParentNode = subgroup;
						subsubgroup.IsExpanded = true;
						subgroup.Children.Add(subsubgroup);

						getNode.ParentNode = subsubgroup;
                        if (hasGetter)
                        {
							subsubgroup.Children.Add(getNode);
						}

                        if (hasSetter)
                        {
							subsubgroup.Children.Add(
								new BlockSnippetNodeItem("Loc _General_SetValue") { ParentNode = subsubgroup, Block = XmlBlocks.SetScreenControlPropertyBlock(screen.Title, control.Name, property, displayName, parentControlName) });
						}
					}
				}

				// Read once before the method loop and applied to every TemplateModeOnly check
				// below.
				bool templateModeActive = ObjectContext.GetCombined<bool>(ObjectContextID.TemplateDesignerActive);

				foreach (MemberInfo member in GetSortedMembers(type))
				{
					if (member is MethodInfo method)
					{
						MockMethodSnippetAttribute attr = method.GetCustomAttribute<MockMethodSnippetAttribute>();						
						if (attr != null)
						{
							if (!templateModeActive && attr.TemplateModeOnly)
								continue;

							// Animate gets its own block directly in the control subgroup and
							// skips the signature conversion below.
							if (method.Name == "Animate")
							{
								subgroup.Children.Add(
								new BlockSnippetNodeItem("Loc _General_Animate") { ParentNode = subgroup, Block = XmlBlocks.AnimateControlBlock(screen.Title, control.Name) });
								continue;
							}

							// void maps to an empty return type. A null here means
							// ConvertToBlockType has no mapping for the return type, and the
							// method is skipped.
							string returnType = method.ReturnType == null || method.ReturnType == typeof(void) ? string.Empty : ConvertToBlockType(method.ReturnType);
							if (returnType != null)
							{
								Dictionary<string, string> parameters = new Dictionary<string, string>();
								foreach (ParameterInfo paramInfo in method.GetParameters())
								{
									string paramType = ConvertToBlockType(paramInfo.ParameterType);
									if (paramType == null)
									{
										// A single parameter type that cannot be mapped drops the
										// whole method rather than listing it with fewer
										// arguments.
										parameters = null;
										break;
									}
									parameters.Add(paramInfo.Name, paramType);
								}
								if (parameters != null)
								{
									string displayName = null;
									string description = null;
									if (attr.IsNameDefined())
									{
										displayName = attr.GetName();
										description = attr.GetDescription();
									}
									else
									{
										// Without a name on the attribute, the method name serves
										// as both the label and the description.
										displayName = description = method.Name;
									}

									string methodName = method.Name;
									string keyMethodName = method.Name.ToLowerInvariant();
									string paramNameString = String.Join("#", parameters.Select(kvp => kvp.Key));
									string paramTypeString = String.Join("#", parameters.Select(kvp => kvp.Value));
									// Fields are joined with '~' and parameter lists with '#'. For
									// example, a void method Foo(a, b) on control Btn1 of screen
									// Main gives "pb_run_func_ctrl|Main~Btn1~Foo~foo~~a#b~"
									// followed by the two mapped types joined by '#'. A
									// parameterless method leaves both list fields empty.
									string blockValue = $"pb_run_func_ctrl|{screen.Title}~{control.Name}~{methodName}~{keyMethodName}~{returnType}~{paramNameString}~{paramTypeString}";
									subgroup.Children.Add(
									new BlockSnippetNodeItem(displayName, description) { ParentNode = subgroup, Block = blockValue, DataType = ConvertToBlockDataType(method.ReturnType) });
								}
							}
						}
					}
				}

				// New SnippetsCollection for controls with Web:
				if (control is VideoInfo)
				{
					// Collapsed by default. Each of the six screenshot blocks below is built from
					// the screen title and control name, with true as the last argument.
					BlockSubGroupSnippetNodeItem screenshotSnippet = new BlockSubGroupSnippetNodeItem("Capture screenshot");
					screenshotSnippet.ParentNode = subgroup;
					screenshotSnippet.IsExpanded = false;
					subgroup.Children.Add(screenshotSnippet);

					screenshotSnippet.Children.Add(new
						BlockSnippetNodeItem("Loc SnippetsCollection_SendScreenshotAsMail")
					{
						ParentNode = screenshotSnippet,
						Block = XmlBlocks.SendMailOfVideoControlWithScreenshotBlock(screen.Title, control.Name, true)
					});

					screenshotSnippet.Children.Add(new
						BlockSnippetNodeItem("Loc SnippetsCollection_SendScreenshotAsMailInBody")
					{
						ParentNode = screenshotSnippet,
						Block = XmlBlocks.SendMailOfVideoControlWithScreenshotInBodyBlock(screen.Title, control.Name, true)
					});

					screenshotSnippet.Children.Add(new
						BlockSnippetNodeItem("Loc SnippetsCollection_StoreScreenshotInHub")
					{ ParentNode = screenshotSnippet,
						Block = XmlBlocks.StoreScreenOfVideoControlInHubBlock(screen.Title, control.Name, true)
					});

					screenshotSnippet.Children.Add(new
						BlockSnippetNodeItem("Loc SnippetsCollection_SendScreenshotToOneDrive")
					{
						ParentNode = screenshotSnippet,
						Block = XmlBlocks.SendScreenOfVideoControlInOneDriveBlock(screen.Title, control.Name, true)
					});

					screenshotSnippet.Children.Add(new
						BlockSnippetNodeItem("Loc SnippetsCollection_SendScreenshotToSharePoint")
					{
						ParentNode = screenshotSnippet,
						Block = XmlBlocks.SendScreenOfVideoControlInSharePointBlock(screen.Title, control.Name, true)
					});

					screenshotSnippet.Children.Add(new
						BlockSnippetNodeItem("Loc SnippetsCollection_ScreenshotToBase64")
					{
						ParentNode = screenshotSnippet,
						Block = XmlBlocks.Base64OfVideoControlBlock(screen.Title, control.Name, true)
					});
				}
			}
		}
	}
}
