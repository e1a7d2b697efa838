namespace Telerik.Cms.Engine.Data.Resources {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Telerik.Cms.Engine.Data.Resources.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CannotConvertToDateTime {
            get {
                return ResourceManager.GetString("CannotConvertToDateTime", resourceCulture);
            }
        }

        internal static string DefaultChannel {
            get {
                return ResourceManager.GetString("DefaultChannel", resourceCulture);
            }
        }

        internal static string DefaultContentProviderDescription {
            get {
                return ResourceManager.GetString("DefaultContentProviderDescription", resourceCulture);
            }
        }

        internal static string ItemBelongsToOtherProvider {
            get {
                return ResourceManager.GetString("ItemBelongsToOtherProvider", resourceCulture);
            }
        }

        internal static string MandatoryException {
            get {
                return ResourceManager.GetString("MandatoryException", resourceCulture);
            }
        }

        internal static string MetadataFieldInvalidCast {
            get {
                return ResourceManager.GetString("MetadataFieldInvalidCast", resourceCulture);
            }
        }

        internal static string NoTransaction {
            get {
                return ResourceManager.GetString("NoTransaction", resourceCulture);
            }
        }

        internal static string NotSupportedMimeType {
            get {
                return ResourceManager.GetString("NotSupportedMimeType", resourceCulture);
            }
        }

        internal static string NotSupportedType {
            get {
                return ResourceManager.GetString("NotSupportedType", resourceCulture);
            }
        }
    }
}
