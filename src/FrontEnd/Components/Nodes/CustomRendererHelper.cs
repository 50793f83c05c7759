/*
 * Routes renderer operations for five schema names to their dedicated renderer classes by string
 * switch. Unlisted schemas get a different result from each method: ShouldAllowEdit yields true,
 * Validate returns the definition unchanged and GetEmpty returns null, while GetCustomRenderer and
 * ResetDefinition throw ArgumentException. In the desktop app, editing is refused and
 * HeaderCommands returns no buttons; otherwise the suggestion button loads the admin package
 * before opening its modal through AdminBridge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Components.Nodes;
using Mosaik.Components.NodeRendering;
using Mosaik.FrontEnd.Admin;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.FrontEnd.Components.Nodes
{
    public class CustomRendererHelper
    {
        /// <summary>
        /// These names must match the switch arms below; a name added only here falls to the
        /// default arm in ShouldAllowEdit and yields true.
        /// </summary>
        public static readonly HashSet<string> WithCustomizedRenderer = new()
        {
            "_FileEntry",
            "_AccessGroup",
            "_Abbreviation",
            "_Contact",
            "_Organization",
        };

        /// <summary>
        /// The desktop check wins over every schema, so "_Contact" on desktop returns false without
        /// consulting its renderer; obj and index are passed through untouched.
        /// </summary>
        public static bool ShouldAllowEdit(string schemaName, object obj, int index)
        {
            if (App.IsDesktopApp) return false;

            if (!HasCustomizedRenderer(schemaName)) return true;

            return schemaName switch
            {
                "_FileEntry" => _FileEntryRenderer.ShouldAllowEdit(obj, index),
                "_AccessGroup" => _AccessGroupRenderer.ShouldAllowEdit(obj, index),
                "_Abbreviation" => _AbbreviationRenderer.ShouldAllowEdit(obj, index),
                "_Contact" => _ContactRenderer.ShouldAllowEdit(obj, index),
                "_Organization" => _OrganizationRenderer.ShouldAllowEdit(obj, index),
                _ => true,
            };
        }

        /// <summary>
        /// Uses the default string comparer, so matching is case-sensitive: "_contact" is not
        /// found.
        /// </summary>
        public static bool HasCustomizedRenderer(string schemaName) => WithCustomizedRenderer.Contains(schemaName);

        /// <summary>
        /// Only two of the five customized schemas show the settings pivot.
        /// </summary>
        public static readonly HashSet<string> ShowSettingsPivot = new()
        {
            "_Contact",
            "_Organization",
        };

        public static bool ShouldShowSettingsPivot(string schemaName) => ShowSettingsPivot.Contains(schemaName);

        /// <summary>
        /// An unlisted schema gets its definition back as-is, with no check applied.
        /// </summary>
        public static NodeRendererDefinition Validate(string schemaName, NodeRendererDefinition definition)
        {
            return schemaName switch
            {
                "_FileEntry" => _FileEntryRenderer.Validate(definition),
                "_AccessGroup" => _AccessGroupRenderer.Validate(definition),
                "_Abbreviation" => _AbbreviationRenderer.Validate(definition),
                "_Contact" => _ContactRenderer.Validate(definition),
                "_Organization" => _OrganizationRenderer.Validate(definition),
                _ => definition
            };
        }

        public static NodeRendererDefinition? GetEmpty(string schemaName)
        {
            return schemaName switch
            {
                "_FileEntry" => _FileEntryRenderer.GetEmpty(),
                "_Abbreviation" => _AbbreviationRenderer.GetEmpty(),
                "_AccessGroup" => _AccessGroupRenderer.GetEmpty(),
                "_Contact" => _ContactRenderer.GetEmpty(),
                "_Organization" => _OrganizationRenderer.GetEmpty(),
                _ => null
            };
        }

        /// <summary>
        /// Since the method is async, an unknown schema's ArgumentException is stored in the
        /// returned task and raised when awaited, not at the call.
        /// </summary>
        public static async Task<NodeRendererDefinition> GetCustomRenderer(string schemaName)
        {
            return schemaName switch
            {
                "_FileEntry" => _FileEntryRenderer.GetCustomRenderer(),
                "_AccessGroup" => _AccessGroupRenderer.GetCustomRenderer(),
                "_Abbreviation" => _AbbreviationRenderer.GetCustomRenderer(),
                "_Contact" => _ContactRenderer.GetCustomRenderer(),
                "_Organization" => _OrganizationRenderer.GetCustomRenderer(),
                _ => throw new ArgumentException("No custom renderer defined for " + schemaName)
            };
        }

        /// <summary>
        /// Unlike GetCustomRenderer, this throws synchronously at the call for an unknown schema.
        /// </summary>
        internal static void ResetDefinition(string schemaName)
        {
            switch (schemaName)
            {
                case "_FileEntry":
                    _FileEntryRenderer.ResetDefinition();
                    break;
                case "_AccessGroup":
                    _AccessGroupRenderer.ResetDefinition();
                    break;
                case "_Abbreviation":
                    _AbbreviationRenderer.ResetDefinition();
                    break;
                case "_Contact":
                    _ContactRenderer.ResetDefinition();
                    break;
                case "_Organization":
                    _OrganizationRenderer.ResetDefinition();
                    break;
                default:
                    throw new ArgumentException("No custom renderer defined for " + schemaName);
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a button appears when settings exist and either the
        /// field list is non-null and non-empty or alias suggestions are on; e.g. an empty field
        /// list with aliases false gives no button, while the same list with aliases true gives
        /// one.
        /// </summary>
        public static IComponent[] HeaderCommands(Node node, NodeRendererDefinition customRenderer)
        {
            if (!App.IsDesktopApp)
            {
                if (customRenderer.NodeRendererSettings != null && (customRenderer.NodeRendererSettings.UserSuggestionsForFields != null && customRenderer.NodeRendererSettings.UserSuggestionsForFields.Any() || customRenderer.NodeRendererSettings.UserSuggestionsForAliases))
                {
                    return new Button[] {
                        UI.Button("").SetIcon(UIcons.TicketSimple, iconWeight: UIconsWeight.Regular).OnClickSpinWhile(async () =>
                        {
                            // The desktop flag is read again at click time.
                            if (!App.IsDesktopApp)
                            {
                                await AdminBridge.LoadAdminPackage();
                                // A non-null field list is copied into a new HashSet, collapsing
                                // duplicates; a null list is passed as null, and the alias flag
                                // as-is.
                                AdminBridge.ShowSuggestionModal(node, customRenderer.NodeRendererSettings.UserSuggestionsForFields != null ? new(customRenderer.NodeRendererSettings.UserSuggestionsForFields) : null, customRenderer.NodeRendererSettings.UserSuggestionsForAliases);
                            }
                        })
                    };
                }
            }
            // Returned both on desktop and when no suggestions are configured.
            return Array.Empty<IComponent>();
        }
    }
}
