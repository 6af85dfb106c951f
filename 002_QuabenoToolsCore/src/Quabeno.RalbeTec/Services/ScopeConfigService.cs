using Quabeno.RalbeTec;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Quabeno.RalbeTec.Services
{
    /// <summary>
    /// Provides methods for reading and writing configuration data from different scopes.
    /// </summary>
    public static class ScopeConfigService
    {
        #region Scope specific methods

        /// <summary>
        /// Indicates whether the configuration of the given web application leads to a circular inheritance.
        /// </summary>
        /// <param name="webAppId">Id of the web application that should be checked.</param>
        /// <param name="inheritanceTarget">Web application that should be checked if it has a circular inheritance.</param>
        /// <returns>True if a circular inheritance occur, otherwise false.</returns>
        public static bool IsCircularInheritance(Guid webAppId, SPWebApplication inheritanceTarget)
        {
            // no circular inheritance if there is no web application specified
            if (inheritanceTarget == null)
            {
                return false;
            }

            // The start id is seeded as visited, so a chain leading back to it, or into any loop,
            // stops on a visited id. Example: A inherits from B and B from A. Checking (A, B)
            // visits B, follows to A, finds A visited and returns true.
            IList<Guid> visitedWebApps = new List<Guid>() { webAppId };
            SPWebApplication inheritanceWebApp = inheritanceTarget;
            while (inheritanceWebApp != null && !(visitedWebApps.Contains(inheritanceWebApp.Id)))
            {
                visitedWebApps.Add(inheritanceWebApp.Id);

                // load configuration, look if there is an other inheritance and check further
                ScopeConfigData config = LoadConfiguration(inheritanceWebApp);
                // Only inheritance from another web application is followed. A chain that ends, or
                // turns to another scope, is not circular.
                if (config != null && config.Inherits && config.InheritanceScope == Scopes.WebApplication && config.InheritanceGuid != Guid.Empty)
                {
                    // An id that names no web application gives null, which ends the loop as not
                    // circular.
                    inheritanceWebApp = inheritanceWebApp.Farm.GetObject(config.InheritanceGuid) as SPWebApplication;
                }
                else
                {
                    return false;
                }
            }

            // Non-null only when the loop stopped on an id that was already visited.
            return inheritanceWebApp != null;
        }

        /// <summary>
        /// Loads configuration data for the given scope.
        /// </summary>
        /// <param name="web">SPWeb used to get configuration data for the given scope.</param>
        /// <param name="scope">Scope configuration data should be loaded from.</param>
        /// <param name="scopeId">Id of object for the given scope.</param>
        /// <returns>Loaded configuration for the given scope.</returns>
        public static ScopeConfigData LoadConfigurationByScope(SPWeb web, Scopes scope, Guid scopeId)
        {
            // On a mismatching id or an unknown scope, an empty configuration is returned, never
            // null.
            switch (scope)
            {
                // Each case loads only when scopeId names the object reached from web: its farm, a
                // web application of that farm, its site collection or the web itself.
                case Scopes.Farm:
                    // load configuration from farm
                    SPFarm farm = web.Site.WebApplication.Farm;
                    if (scopeId == farm.Id)
                    {
                        return LoadConfiguration(farm);
                    }
                    break;
                case Scopes.WebApplication:
                    // load configuration from web application
                    SPWebApplication webApp = web.Site.WebApplication.Farm.GetObject(scopeId) as SPWebApplication;
                    // GetObject can return an object of another type; the as cast then gives null.
                    if (webApp != null && webApp.Id == scopeId)
                    {
                        return LoadConfiguration(webApp);
                    }
                    break;
                case Scopes.Site:
                    // load configuration from site
                    if (web.Site.ID == scopeId)
                    {
                        return LoadConfiguration(web.Site);
                    }
                    break;
                case Scopes.Web:
                    // load configuration from web
                    if (web.ID == scopeId)
                    {
                        return LoadConfiguration(web);
                    }
                    break;
                default:
                    break;
            }

            return new ScopeConfigData();
        }

        /// <summary>
        /// Saves configuration data to the given scope.
        /// </summary>
        /// <param name="web">SPWeb used to access SPFarm, SPWebApplication or SPSite.</param>
        /// <param name="configuration">Configuration that should be saved to the specified scope.</param>
        /// <param name="scope">Scope where the given configuration should be saved to.</param>
        /// <param name="scopeId">Id of object for the given scope.</param>
        public static void SaveConfigurationByScope(SPWeb web, ScopeConfigData configuration, Scopes scope, Guid scopeId)
        {
            // A mismatching id or unknown scope saves nothing and reports nothing.
            switch (scope)
            {
                case Scopes.Farm:
                    // save configuration to farm
                    SPFarm farm = web.Site.WebApplication.Farm;
                    if (scopeId == farm.Id)
                    {
                        SaveConfiguration(farm, configuration);
                    }
                    break;
                case Scopes.WebApplication:
                    // save configuration to web application
                    SPWebApplication webApp = web.Site.WebApplication.Farm.GetObject(scopeId) as SPWebApplication;
                    if (webApp != null && webApp.Id == scopeId)
                    {
                        SaveConfiguration(webApp, configuration);
                    }
                    break;
                case Scopes.Site:
                    // save configuration to site
                    if (web.Site.ID == scopeId)
                    {
                        SaveConfiguration(web.Site, configuration);
                    }
                    break;
                case Scopes.Web:
                    // save configuration to web
                    if (web.ID == scopeId)
                    {
                        SaveConfiguration(web, configuration);
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Loads the configuration from the farm.
        /// </summary>
        /// <param name="farm">Farm to load the configuration from.</param>
        /// <returns>Loaded configuration from farm, or a new empty config if there is no configuration available.</returns>
        public static ScopeConfigData LoadConfiguration(SPFarm farm)
        {
            // Only a null argument throws. Any failure while reading or deserializing is logged
            // and becomes an empty configuration.
            if (farm == null)
            {
                throw new ArgumentNullException("farm");
            }

            try
            {
                // deserialize configuration data from SPPersistedObject properties
                return DeserializeConfig(farm.Properties["ls_linkpoint_scope_config"] as string);
            }
            catch (Exception ex)
            {
                // log unexpected exception and return empty configuration
                LoggingService.Instance.LogUnexpected("Unexpected exception while loading configuration for farm application: " + ex.ToString());
                return new ScopeConfigData();
            }
        }

        /// <summary>
        /// Saves the configuration to the farm.
        /// </summary>
        /// <param name="farm">Farm where the configuration should be saved to.</param>
        /// <param name="configuration">Configuration data that should be saved to the farm.</param>
        public static void SaveConfiguration(SPFarm farm, ScopeConfigData configuration)
        {
            if (farm == null)
            {
                throw new ArgumentNullException("farm");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // Unlike loading, save failures are logged and rethrown, so the caller learns that the
            // change was not kept.
            try
            {
                // serialize configuration data to string and save it within the SPPersistedObject properties
                string serializedConfig = SerializeConfig(configuration);
                farm.Properties["ls_linkpoint_scope_config"] = serializedConfig;
                // Update writes the persisted object's properties to the configuration database;
                // without it, the new value exists only on this object.
                farm.Update(false);
            }
            catch (Exception ex)
            {
                // log and rethrow exception
                LoggingService.Instance.LogUnexpected("Unexpected exception while saving configuration for farm: " + ex.ToString());
                throw;
            }
        }


        /// <summary>
        /// Loads the configuration from the web application.
        /// </summary>
        /// <param name="webapp">Web application to load the configuration from.</param>
        /// <returns>Loaded configuration from web application, or a new empty config if there is no configuration available.</returns>
        public static ScopeConfigData LoadConfiguration(SPWebApplication webapp)
        {
            if (webapp == null)
            {
                throw new ArgumentNullException("webapp");
            }

            // Same key as the farm; each persisted object has its own property collection.
            try
            {
                // deserialize configuration data from SPPersistedObject properties
                return DeserializeConfig(webapp.Properties["ls_linkpoint_scope_config"] as string);
            }
            catch (Exception ex)
            {
                // log unexpected exception and return empty configuration
                LoggingService.Instance.LogUnexpected("Unexpected exception while loading configuration for web application: " + ex.ToString());
                return new ScopeConfigData();
            }
        }

        /// <summary>
        /// Saves the configuration to the web application.
        /// </summary>
        /// <param name="webapp">Web application where the configuration should be saved to.</param>
        /// <param name="configuration">Configuration data that should be saved to the web application.</param>
        public static void SaveConfiguration(SPWebApplication webapp, ScopeConfigData configuration)
        {
            if (webapp == null)
            {
                throw new ArgumentNullException("webapp");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            try
            {
                // serialize configuration data to string and save it within the SPPersistedObject properties
                string serializedConfig = SerializeConfig(configuration);
                webapp.Properties["ls_linkpoint_scope_config"] = serializedConfig;
                // Persists the property change; the value set above is otherwise lost.
                webapp.Update();
            }
            catch (Exception ex)
            {
                // log and rethrow exception
                LoggingService.Instance.LogUnexpected("Unexpected exception while saving configuration for web application: " + ex.ToString());
                throw;
            }
        }


        /// <summary>
        /// Loads the configuration from the site collection.
        /// </summary>
        /// <param name="site">Site collection to load the configuration from.</param>
        /// <returns>Loaded configuration from site collection, or a new empty config if there is no configuration available.</returns>
        public static ScopeConfigData LoadConfiguration(SPSite site)
        {
            if (site == null)
            {
                throw new ArgumentNullException("site");
            }

            // Site scope uses a separate key in the root web's property bag. It therefore never
            // overwrites the root web's own web-scope configuration, which is stored under the
            // other key.
            try
            {
                // deserialize configuration data from the root web properties
                return DeserializeConfig(site.RootWeb.Properties["ls_linkpoint_scope_config_site"]);
            }
            catch (Exception ex)
            {
                // log unexpected exception and return empty configuration
                LoggingService.Instance.LogUnexpected("Unexpected exception while loading configuration for site: " + ex.ToString());
                return new ScopeConfigData();
            }
        }

        /// <summary>
        /// Saves the configuration to the site collection.
        /// </summary>
        /// <param name="site">Site collection where the configuration should be saved to.</param>
        /// <param name="configuration">Configuration data that should be saved to the site collection.</param>
        public static void SaveConfiguration(SPSite site, ScopeConfigData configuration)
        {
            if (site == null)
            {
                throw new ArgumentNullException("site");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            try
            {
                // serialize configuration data to string and save it within the root web properties
                string serializedConfig = SerializeConfig(configuration);
                // The value is set and updated on the same root web object.
                var rootWeb = site.RootWeb;
                rootWeb.Properties["ls_linkpoint_scope_config_site"] = serializedConfig;
                // Properties.Update writes the property bag back; without it, the change is lost.
                rootWeb.Properties.Update();
            }
            catch (Exception ex)
            {
                // log and rethrow exception
                LoggingService.Instance.LogUnexpected("Unexpected exception while saving configuration for site: " + ex.ToString());
                throw;
            }
        }


        /// <summary>
        /// Loads the configuration from the web.
        /// </summary>
        /// <param name="web">Web to load the configuration from.</param>
        /// <returns>Loaded configuration from web, or a new empty config if there is no configuration available.</returns>
        public static ScopeConfigData LoadConfiguration(SPWeb web)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

            // Reads the web's own key, which is the same name used on farm and web application
            // objects.
            try
            {
                // deserialize configuration data from the web properties
                return DeserializeConfig(web.Properties["ls_linkpoint_scope_config"]);
            }
            catch (Exception ex)
            {
                // log unexpected exception and return empty configuration
                LoggingService.Instance.LogUnexpected("Unexpected exception while loading configuration for web: " + ex.ToString());
                return new ScopeConfigData();
            }
        }

        /// <summary>
        /// Saves the configuration to the web.
        /// </summary>
        /// <param name="web">Web where the configuration should be saved to.</param>
        /// <param name="configuration">Configuration data that should be saved to the web.</param>
        public static void SaveConfiguration(SPWeb web, ScopeConfigData configuration)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            try
            {
                // serialize configuration data to string and save it within the web properties
                string serializedConfig = SerializeConfig(configuration);
                web.Properties["ls_linkpoint_scope_config"] = serializedConfig;
                // Properties.Update writes the property bag back; without it, the change is lost.
                web.Properties.Update();
            }
            catch (Exception ex)
            {
                // log and rethrow exception
                LoggingService.Instance.LogUnexpected("Unexpected exception while saving configuration for web: " + ex.ToString());
                throw;
            }
        }

        #endregion

        #region Serializer Helper

        /// <summary>
        /// Deserializes a string representation of configuration data and returns the created <c>ScopeConfigData</c> object.
        /// </summary>
        /// <param name="serializedObject">Serialized configuration data that should be deserialized.</param>
        /// <returns>New object with data from the passed serialized object.</returns>
        public static ScopeConfigData DeserializeConfig(string serializedObject)
        {
            return Deserialize<ScopeConfigData>(serializedObject);
        }

        /// <summary>
        /// Serializes configuration data to a string representation.
        /// </summary>
        /// <param name="configuration">Configuration data that should be serialized.</param>
        /// <returns>String representation of the configuration data.</returns>
        public static string SerializeConfig(ScopeConfigData configuration)
        {
            return Serialize<ScopeConfigData>(configuration);
        }


        /// <summary>
        /// Deserializes a string representation of navigation entries and returns the created <c>NavigationEntryCollection</c> object.
        /// </summary>
        /// <param name="serializedObject">Serialized navigation entries that should be deserialized.</param>
        /// <returns>New object with data from the passed serialized object.</returns>
        public static NavigationEntryCollection DeserializeNavigationEntries(string serializedObject)
        {
            return Deserialize<NavigationEntryCollection>(serializedObject);
        }

        /// <summary>
        /// Serializes navigation entries to a string representation.
        /// </summary>
        /// <param name="navigationEntries">Navigation entries that should be serialized.</param>
        /// <returns>String representation of the navigation entries.</returns>
        public static string SerializeNavigationEntries(NavigationEntryCollection navigationEntries)
        {
            return Serialize<NavigationEntryCollection>(navigationEntries);
        }


        /// <summary>
        /// Deserializes a string representation of an object.
        /// </summary>
        /// <typeparam name="T">Type of the object.</typeparam>
        /// <param name="serializedObject">Object as it is serialized.</param>
        /// <returns>Instance of object defined as generic argument.</returns>
        private static T Deserialize<T>(string serializedObject) where T : new()
        {
            // Null or empty input yields a new default instance, so an unset property reads as an
            // empty configuration. Whitespace or malformed XML reaches the serializer and throws,
            // which the Load methods turn into an empty configuration.
            if (String.IsNullOrEmpty(serializedObject))
            {
                return new T();
            }

            // A new serializer is created per call. T must be serializable by XmlSerializer and,
            // per the constraint, have a parameterless constructor.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            StringReader reader = new StringReader(serializedObject);
            return (T)serializer.Deserialize(reader);
        }

        /// <summary>
        /// Serializes an object to a string representation.
        /// </summary>
        /// <typeparam name="T">Type of the object.</typeparam>
        /// <param name="unserializedObject">Object that should be serialized.</param>
        /// <returns>Serialized object.</returns>
        private static string Serialize<T>(T unserializedObject)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // StringWriter reports UTF-16, so the XML declaration says utf-16. Deserialize reads
            // the string back through a StringReader, where the declared encoding is not used for
            // decoding.
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, unserializedObject);
            return writer.ToString();
        }

        #endregion
    }
}
