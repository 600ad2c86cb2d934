using System;
using System.Collections.Generic;
using System.Reflection;
using JalteTo.Logs;

namespace JalteTo.ScaleLib.Scale
{
    /// <summary>
    /// Discovers every IScale implementation in this assembly by reflection and keeps one shared
    /// instance of each.
    /// </summary>
    public static class ScaleEnumerator
    {
        private static List<IScale> mS_scales;

        /// <summary>
        /// The first call builds and caches the list; every call returns a copy so callers cannot
        /// change the cache. Not synchronized: concurrent first calls can build it twice.
        /// </summary>
        public static List<IScale> Enumerate()
        {
            if (mS_scales != null) {
                return new List<IScale>(mS_scales);
            }

            mS_scales = new List<IScale>();

            var iScale = typeof(IScale);
            foreach (var type in typeof(ScaleEnumerator).Assembly.GetTypes()) {
                if (type != iScale && iScale.IsAssignableFrom(type)) {
                    // Every plugin type needs a public parameterless constructor, or
                    // CreateInstance throws.
                    mS_scales.Add(Activator.CreateInstance(type) as IScale);    
                }
            }

            return new List<IScale>(mS_scales);
        }

        /// <summary>
        /// Returns null for a null or empty id; a string that is not a GUID throws FormatException.
        /// </summary>
        public static IScale GetScaleById(string guidString)
        {
            return string.IsNullOrEmpty(guidString) ? null : GetScaleById(new Guid(guidString));
        }

        /// <summary>
        /// Instances are shared, so two ScaleControls with the same id drive the same plugin
        /// object.
        /// </summary>
        public static IScale GetScaleById(Guid guid)
        {
            foreach (var iScale in Enumerate()) {
                if (iScale.Id == guid) {
                    return iScale;
                }
            }

            return null;
        }
    }
}
