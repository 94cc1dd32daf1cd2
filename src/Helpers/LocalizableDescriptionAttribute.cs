/*
 * A DescriptionAttribute whose text is a resource key, translated on first read through the static
 * ResourceManager and Culture properties of the given resources type.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;


namespace Kindlian.Helpers
{
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public sealed class LocalizableDescriptionAttribute :
        DescriptionAttribute
    {
        private readonly Type resourcesType;
        /// <summary>
        /// Set on the first read of Description, so the reflection and resource lookup run once per
        /// attribute instance.
        /// </summary>
        private bool isLocalized;


        public LocalizableDescriptionAttribute
            (string description, Type resourcesType) : base(description)
        {
            this.resourcesType = resourcesType;
        }

        public override string Description
        {
            get
            {
                if (!isLocalized)
                {
                    // Reads the static ResourceManager property of any visibility; if the result
                    // is not a ResourceManager, the as cast gives null.
                    ResourceManager resmgr = resourcesType.InvokeMember
                        (nameof(ResourceManager),
                        System.Reflection.BindingFlags.Static
                        | System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.GetProperty,
                        null, null, new object[] {}) as ResourceManager;

                    // Passing a null culture to GetString makes the ResourceManager use the
                    // current UI culture.
                    CultureInfo resCulture = resourcesType.InvokeMember
                        ("Culture",
                        System.Reflection.BindingFlags.Static |
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.GetProperty,
                        null, null, new object[] {}) as CultureInfo;

                    // Set before the lookup, so a missing resource manager is not searched for
                    // again on later reads.
                    isLocalized = true;

                    if (resmgr != null)
                    {
                        // The constructor's description acts as the key, and the looked-up string
                        // overwrites it in DescriptionValue.
                        DescriptionValue = resmgr.GetString
                            (DescriptionValue, resCulture);
                    }
                }
                return DescriptionValue;
            }
        }
    }
}
