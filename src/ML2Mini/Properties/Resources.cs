/*
 * Looks up localized strings from the assembly's embedded resource set named
 * ML2Mini.Properties.Resources through one lazily created ResourceManager. Every lookup reads the
 * shared resourceCulture field, which SetCulture writes and GetCulture returns, so a culture set
 * once applies to all later lookups. Each Get…_Protocol method first turns a fixed integer index
 * into a resource key through ResourceStrings.StringTable.GetString and then asks the
 * ResourceManager for the string stored under that key. All members are static, so the internal
 * constructor plays no part in any lookup.
 */
namespace ML2Mini.Properties
{
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen anschließend ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        /// <summary>
        /// Holds the ResourceManager typed as object; it stays null until the ResourceManager
        /// getter first runs, and the getter casts it back on every read.
        /// </summary>
        private static object resourceMan;

        /// <summary>
        /// Culture passed to every lookup; while it is null, ResourceManager.GetString falls back
        /// to the current thread's CurrentUICulture. Because the field is typed as object, whatever
        /// SetCulture stores must be a CultureInfo or null, otherwise the casts in GetCulture and
        /// in the getters throw InvalidCastException.
        /// </summary>
        private static object resourceCulture;

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Resources()
        {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            [global::System.Runtime.CompilerServices.MethodImpl(
                global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Creates the manager only on first access; later calls reuse the cached instance
                // instead of binding the resource set again.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // The base name must match the embedded resource's full name in this assembly,
                    // otherwise ResourceManager.GetString throws MissingManifestResourceException
                    // once a resource set is needed.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ML2Mini.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }

                return (global::System.Resources.ResourceManager)resourceMan;
            }
        }
        
        /// <summary>
        ///   Gibt die CurrentUICulture-Eigenschaft zurück, die für alle
        ///   Ressourcenzuordnungen dieser stark typisierten Ressourcenklasse verwendet wird.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static global::System.Globalization.CultureInfo GetCulture()
        {
            // Returns null until SetCulture has stored a value, which means lookups still use
            // CurrentUICulture.
            return (global::System.Globalization.CultureInfo)resourceCulture;
        }

        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetCulture(object value)
        {
            // Takes effect on the next lookup; passing null restores the CurrentUICulture
            // fallback. The value is not checked here, so an argument that is not a CultureInfo
            // only fails later, at the cast in GetCulture or in a getter.
            resourceCulture = value;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetEMS3132_Protocol()
        {
            // The resource name is not written literally: StringTable.GetString(3498) yields the
            // key, and ResourceManager.GetString returns null if neither the chosen culture nor
            // its fallbacks hold an entry with that name.
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(3498), (global::System.Globalization.CultureInfo)resourceCulture);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetM74_5_CAN_Protocol()
        {
            // Same two-step lookup as the previous getter; only the index passed to StringTable,
            // here 3550, selects a different key.
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(3550), (global::System.Globalization.CultureInfo)resourceCulture);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetM74_5_Protocol()
        {
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(3600), (global::System.Globalization.CultureInfo)resourceCulture);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetM74_5_Repair_Protocol()
        {
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(3648), (global::System.Globalization.CultureInfo)resourceCulture);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetM74_CAN_Protocol()
        {
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(3694), (global::System.Globalization.CultureInfo)resourceCulture);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetM7_9_7_Protocol()
        {
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(3748), (global::System.Globalization.CultureInfo)resourceCulture);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetM7_9_8_Protocol()
        {
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(3794), (global::System.Globalization.CultureInfo)resourceCulture);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetM86_Protocol()
        {
            // The index 3842 decides the key, so changing it switches which resource entry this
            // getter returns without any change to the resource file.
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(3842), (global::System.Globalization.CultureInfo)resourceCulture);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetME17_9_7_Protocol()
        {
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(3884), (global::System.Globalization.CultureInfo)resourceCulture);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetME17_9_71_Protocol()
        {
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(3932), (global::System.Globalization.CultureInfo)resourceCulture);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetMR140_HV240_Protocol()
        {
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(3986), (global::System.Globalization.CultureInfo)resourceCulture);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetMT05_2_Protocol()
        {
            // Like every getter above, the result depends on resourceCulture at the moment of the
            // call, not on the culture at the time the manager was created.
            return ResourceManager.GetString(global::ResourceStrings.StringTable.GetString(4044), (global::System.Globalization.CultureInfo)resourceCulture);
        }
    }
}
