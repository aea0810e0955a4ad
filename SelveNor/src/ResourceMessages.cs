/*
 * Looks up localized strings by name in the Messages resources and reports that resource type.
 */
using System;

namespace SelveNor
{
    internal class ResourceMessages : IResourceMessages
    {
        public string this[string propertyName]
        {
            get { return Messages.ResourceManager.GetString(propertyName); }
        }

        public Type ResourceType
        {
            get { return typeof(Messages); }
        }
    }
}
