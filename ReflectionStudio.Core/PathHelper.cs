using System;

namespace ReflectionStudio.Core
{
    public static class PathHelper
    {
        /// <summary>
        /// The program's folder, where its Report templates lie.
        /// </summary>
        public static string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
