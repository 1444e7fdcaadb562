namespace ET9300Utilities.ET9300Project.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ET9300Utilities.ET9300Project.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string CfgSourceFileStructure {
            get {
                return ResourceManager.GetString("CfgSourceFileStructure", resourceCulture);
            }
        }
        
        internal static string Cia402_SampleModules {
            get {
                return ResourceManager.GetString("Cia402_SampleModules", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap blank_icon_16x16 {
            get {
                // the images are kept as PNG bytes, which need no serialized objects in the resources
                byte[] png = (byte[])ResourceManager.GetObject("blank_icon_16x16", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream(png));
            }
        }
        
        internal static System.Drawing.Bitmap error_Icon_16x16 {
            get {
                // the images are kept as PNG bytes, which need no serialized objects in the resources
                byte[] png = (byte[])ResourceManager.GetObject("error_Icon_16x16", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream(png));
            }
        }
        
        internal static System.Drawing.Bitmap info_icon_16x16 {
            get {
                // the images are kept as PNG bytes, which need no serialized objects in the resources
                byte[] png = (byte[])ResourceManager.GetObject("info_icon_16x16", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream(png));
            }
        }
        
        internal static System.Drawing.Bitmap Lock_icon_16x16 {
            get {
                // the images are kept as PNG bytes, which need no serialized objects in the resources
                byte[] png = (byte[])ResourceManager.GetObject("Lock_icon_16x16", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream(png));
            }
        }
        
        internal static System.Drawing.Bitmap user {
            get {
                // the images are kept as PNG bytes, which need no serialized objects in the resources
                byte[] png = (byte[])ResourceManager.GetObject("user", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream(png));
            }
        }
        
        internal static System.Drawing.Bitmap warning_icon_16x16 {
            get {
                // the images are kept as PNG bytes, which need no serialized objects in the resources
                byte[] png = (byte[])ResourceManager.GetObject("warning_icon_16x16", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream(png));
            }
        }
    }
}
