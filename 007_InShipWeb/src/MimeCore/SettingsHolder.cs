/*
 * Wraps one CodeList, created with the holder and handed out by reference from GetSettings.
 */
using System;

namespace MimeCore
{
    internal sealed class SettingsHolder : ICloneable
    {
        public CodeList GetSettings()
        {
	        return this.settings;
        }

        public Object Clone()
        {
	        // Shallow copy, so every clone shares the same CodeList instance.
	        return this.MemberwiseClone();
        }

        private CodeList settings = new CodeList();
    }
}
