/*
 * Stores a key and object-name pair, and offers a factory that builds a platform extension from a
 * domain name by reflection.
 */
using System;
using System.Reflection;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    public class PlatformPair
    {
        private string _key;
        private string _object;

        public PlatformPair(string key, string objectName)
        {
            Key = key;
            Object = objectName;
        }

        public string Key { get => _key; set => _key = value; }
        public string Object { get => _object; set => _object = value; }

        public static object CreatePairedObject(string domain, CPLLCSDKPlatform owner, SOLNOTECBaseDevice device, bool testing = false)
        {
            // try to find the type in the current assembly
            string type_name = p.ci(-1731073999) + domain;
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and the core library, so the loop below covers types in other loaded
            // assemblies.
            Type pair = Type.GetType(type_name);
            if (pair != null)
            {
                return Activator.CreateInstance(pair, owner, device, testing);
            }
            // if not in the current assembly iterate over all the loaded assemblies to find the type
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // The first loaded assembly that defines the name wins; if none does, the method
                // returns null.
                pair = assembly.GetType(type_name);
                if (pair != null)
                {
                    break;
                }
            }
            // The type needs a constructor taking (owner, device, bool), as CPLLCSDKPairedZone
            // has; otherwise Activator throws MissingMethodException.
            return pair != null ? Activator.CreateInstance(pair, owner, device, testing) : null;
        }
    }
}
