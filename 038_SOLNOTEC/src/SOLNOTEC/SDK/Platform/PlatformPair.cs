/*
 * Pairs a key with an object name. It also offers a reflection factory that builds a paired
 * extension from a type name, passing it the platform, the device and the testing flag.
 */
extern alias SSNJsonExtensions;

using System;
using System.Reflection;
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.Member;
using SOLNOTEC.SDK.Device;
using static SOLNOTEC.SDK.Platform.Member;

namespace SOLNOTEC.SDK.Platform
{
    public class PlatformPair
    {
        #region IO

        public String Key { get; set; }

        public String Object { get; set; }

        #endregion

        #region Constructor
        public PlatformPair(String key, String objectName)
        {
            this.Key = key;
            this.Object = objectName;
        }
        #endregion

        #region Static

        /// <summary>
        /// Finds the type by name under "SOLNOTEC.SDK.Platform.": first with Type.GetType, then
        /// across every loaded assembly. Returns null if nothing matches.
        /// </summary>
        public static Object CreatePairedObject(String domain, CPLLCSDKPlatform owner, SOLNOTECBaseDevice device, Boolean testing = false)
        {
            // Example: domain "CPLLCSDKPairedZone" gives
            // "SOLNOTEC.SDK.Platform.CPLLCSDKPairedZone".
            String name = "SOLNOTEC.SDK.Platform." + domain;
            // Without an assembly name, Type.GetType looks only in the calling assembly and the
            // core library, hence the wider search below.
            Type t = Type.GetType(name);
            if (t != null)
            {
                // The constructor is matched on (owner, device, testing) by runtime types. A
                // device of the wrong type for the found class throws MissingMethodException.
                return Activator.CreateInstance(t, owner, device, testing);
            }
            else
            {

                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly assembly in assemblies)
                {
                    // The search stops at the first loaded assembly that defines the name.
                    t = assembly.GetType(name);
                    if (t != null)
                    {
                        break;
                    }
                }
                if (t != null)
                {
                    return Activator.CreateInstance(t, owner, device, testing);
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion
    }
}
