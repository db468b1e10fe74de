/*
 * Exposes localized message texts as static read-only properties, each of which looks up one fixed
 * key through a single shared ResourceManager. The manager is built on the first read of
 * ResourceManager and then kept in a static field, so any property getter creates it if that has
 * not happened yet. The Culture setter changes a shared static value that every later lookup
 * passes to GetString. While that value is null, the lookup uses the calling thread's current UI
 * culture.
 */
namespace Obdenix.AdministrationService
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings
    {
        /// <summary>
        /// Cached manager that stays null until the ResourceManager getter first runs, then holds
        /// the instance reused by all lookups.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Culture override shared by all property lookups; null makes GetString use the thread's
        /// CurrentUICulture instead.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// Every member is static, so creating an instance gives no extra access to the messages.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is built only when this check finds none; if two threads pass the
                // check together, each builds a manager and the later assignment is the one kept.
                if ((resourceMan == null))
                {
                    // The base name selects the embedded resource set loaded from the assembly
                    // that holds this class; GetString searches satellite resources for the
                    // requested culture and falls back to the neutral resources.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obdenix.ManagementService.Logic.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            // The field is static, so a new value affects lookups on every thread; set it before
            // reading messages to get texts in that culture.
            set
            {
                resourceCulture = value;
            }
        }

        public static string Certification_Service_renewal_failed
        {
            get
            {
                // Each getter looks up its text at call time rather than caching it, so a Culture
                // change applies to the next read; if the key exists in no resource set, GetString
                // returns null.
                return ResourceManager.GetString("Certification_Service_renewal_failed", resourceCulture);
            }
        }

        public static string General_context_null
        {
            get
            {
                return ResourceManager.GetString("General_context_null", resourceCulture);
            }
        }

        public static string Kiosk_Mode_Path
        {
            get
            {
                // Returned unchanged from the resource set; callers receive whatever text is
                // stored under this key for the active culture.
                return ResourceManager.GetString("Kiosk_Mode_Path", resourceCulture);
            }
        }

        public static string OperationSucceeded
        {
            get
            {
                return ResourceManager.GetString("OperationSucceeded", resourceCulture);
            }
        }

        public static string SAN_Dictionary_DNS_empty
        {
            get
            {
                return ResourceManager.GetString("SAN_Dictionary_DNS_empty", resourceCulture);
            }
        }

        public static string Service_Startup_Failure
        {
            get
            {
                return ResourceManager.GetString("Service_Startup_Failure", resourceCulture);
            }
        }

        public static string Service_Startup_Success
        {
            get
            {
                return ResourceManager.GetString("Service_Startup_Success", resourceCulture);
            }
        }

        public static string Update_Service_installer_null
        {
            get
            {
                return ResourceManager.GetString("Update_Service_installer_null", resourceCulture);
            }
        }

        public static string Update_Service_Invalid_Installer
        {
            get
            {
                return ResourceManager.GetString("Update_Service_Invalid_Installer", resourceCulture);
            }
        }

        public static string Update_Service_Invalid_Metadata
        {
            get
            {
                return ResourceManager.GetString("Update_Service_Invalid_Metadata", resourceCulture);
            }
        }

        public static string Update_Service_Password_newPass_Empty
        {
            get
            {
                // Key literals must match the resource names exactly, including case, because the
                // manager's default lookup is case-sensitive; renaming a resource entry requires
                // changing the literal here too.
                return ResourceManager.GetString("Update_Service_Password_newPass_Empty", resourceCulture);
            }
        }

        public static string Update_Service_Password_oldPass_Empty
        {
            get
            {
                return ResourceManager.GetString("Update_Service_Password_oldPass_Empty", resourceCulture);
            }
        }

        public static string Update_Service_Password_User_Not_Found
        {
            get
            {
                return ResourceManager.GetString("Update_Service_Password_User_Not_Found", resourceCulture);
            }
        }

        public static string Update_Service_Password_Username_Empty
        {
            get
            {
                return ResourceManager.GetString("Update_Service_Password_Username_Empty", resourceCulture);
            }
        }

        public static string Update_Service_Shutdown
        {
            get
            {
                return ResourceManager.GetString("Update_Service_Shutdown", resourceCulture);
            }
        }

        public static string Update_Service_Signature_Invalid
        {
            get
            {
                return ResourceManager.GetString("Update_Service_Signature_Invalid", resourceCulture);
            }
        }

        public static string Update_Service_XML_Format_Invalid
        {
            get
            {
                return ResourceManager.GetString("Update_Service_XML_Format_Invalid", resourceCulture);
            }
        }

        public static string Wifi_body_empty
        {
            get
            {
                return ResourceManager.GetString("Wifi_body_empty", resourceCulture);
            }
        }

        public static string Wifi_body_too_long
        {
            get
            {
                return ResourceManager.GetString("Wifi_body_too_long", resourceCulture);
            }
        }

        public static string Wifi_domain_null
        {
            get
            {
                return ResourceManager.GetString("Wifi_domain_null", resourceCulture);
            }
        }

        public static string Wifi_ishidden_null
        {
            get
            {
                return ResourceManager.GetString("Wifi_ishidden_null", resourceCulture);
            }
        }

        public static string Wifi_method_invalid
        {
            get
            {
                return ResourceManager.GetString("Wifi_method_invalid", resourceCulture);
            }
        }

        public static string Wifi_method_invalid_or_unknown
        {
            get
            {
                // Uses a separate key from Wifi_method_invalid, so the two properties read
                // distinct entries even though their names overlap.
                return ResourceManager.GetString("Wifi_method_invalid_or_unknown", resourceCulture);
            }
        }

        public static string Wifi_method_null
        {
            get
            {
                return ResourceManager.GetString("Wifi_method_null", resourceCulture);
            }
        }

        public static string Wifi_password_null
        {
            get
            {
                return ResourceManager.GetString("Wifi_password_null", resourceCulture);
            }
        }

        public static string Wifi_ssid_null
        {
            get
            {
                return ResourceManager.GetString("Wifi_ssid_null", resourceCulture);
            }
        }

        public static string Wifi_user_null
        {
            get
            {
                // New messages follow the same pattern: one static getter that calls GetString
                // with its own key and resourceCulture.
                return ResourceManager.GetString("Wifi_user_null", resourceCulture);
            }
        }
    }
}
