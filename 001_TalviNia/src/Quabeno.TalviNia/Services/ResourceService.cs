/*
 * Reads files embedded in this assembly: HTML mail templates as text, and file-type icons and
 * interface images as Base64 strings. Resource names are built from fixed prefixes. Text templates
 * need an exact name, while images are matched case-insensitively; a missing file icon falls back
 * to a default icon and a missing interface image to an empty string.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Quabeno.TalviNia.Services {
    public static class ResourceService {


        // *********************************************************
        #region Region - Public Methods
        public const String ResourcePrefix = "Quabeno.TalviNia.AssemblyResources.";
        /// <summary>
        /// Icon resource names are this prefix, followed by the lower-cased extension and .png.
        /// </summary>
        public const String ResourceFileIconPrefix = "Quabeno.TalviNia.AssemblyResources.FileIcons.";
        public const String ResourceImagesPrefix = "Quabeno.TalviNia.AssemblyResources.Interface.";

        public const string ResourceDefaultFileIcon = "Quabeno.TalviNia.AssemblyResources.FileIcons.default.png";


        public static string GetMailTemplateBase() { 
            return ResourceService.GetResourceAsString("MailTemplateBase.html");                          
        }

        public static string GetMailTemplateLimitReached() { 
            return ResourceService.GetResourceAsString("MailTemplateLimitReached.html");                          
        }

        public static string GetMailTemplateFileUpOrDownloaded() { 
            return ResourceService.GetResourceAsString("MailTemplateFileUploadedDownloaded.html");                          
        }

        public static string GetMailTemplateShareWasCreated() {
            return ResourceService.GetResourceAsString("MailTemplateShareCreated.html");             
        }
        
            


        /// <summary>
        /// Requires the exact, case-sensitive manifest name. For a missing resource
        /// GetManifestResourceStream returns null, and the StreamReader constructor then throws
        /// ArgumentNullException.
        /// </summary>
        public static string GetResourceAsString(string resourceName) {
            Assembly resAssembly = Assembly.GetExecutingAssembly();
            using (var stream = new StreamReader(resAssembly.GetManifestResourceStream(ResourceService.ResourcePrefix + resourceName))) {
                return stream.ReadToEnd();
            }
        }

        public static string GetFileIconAsBase64(string fileExtension) {
            
            // The extension is expected without a dot: "PDF" resolves to the FileIcons pdf.png
            // name. Passing ".pdf" or null builds a name that matches nothing and falls back to
            // the default icon.
            var resourceName = ResourceService.ResourceFileIconPrefix + (fileExtension ?? string.Empty).ToLower() + ".png";
            
            var resAssembly = Assembly.GetExecutingAssembly();
            // Manifest names are compared case-insensitively, so an icon embedded as PDF.png still
            // matches.
            var resolvedResourceName = resAssembly.GetManifestResourceNames().FirstOrDefault( r => { return r.Equals( resourceName, StringComparison.InvariantCultureIgnoreCase); } );
            if (string.IsNullOrWhiteSpace(resolvedResourceName))
                resolvedResourceName = ResourceService.ResourceDefaultFileIcon;
            
            using(var stream = resAssembly.GetManifestResourceStream(resolvedResourceName)) {
                using (var ms = new MemoryStream()) {
                    stream.CopyTo(ms);
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Unlike file icons, imageName must include its extension, and an unknown name yields an
        /// empty string rather than a fallback image.
        /// </summary>
        public static string GetImageAsBase64(string imageName) {
            var resourceName = ResourceService.ResourceImagesPrefix + (imageName ?? string.Empty);
            var resAssembly = Assembly.GetExecutingAssembly();
            var resolvedResourceName = resAssembly.GetManifestResourceNames().FirstOrDefault( r => { return r.Equals( resourceName, StringComparison.InvariantCultureIgnoreCase); } );
            if (string.IsNullOrWhiteSpace(resolvedResourceName))
                return string.Empty;

            using (var stream = resAssembly.GetManifestResourceStream(resolvedResourceName)) {
                using (var ms = new MemoryStream()) {
                    stream.CopyTo(ms);
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }
        #endregion        

    }
}
