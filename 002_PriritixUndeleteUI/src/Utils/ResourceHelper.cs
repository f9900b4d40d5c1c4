/*
 * Exposes one instance method that takes a UInt32 id and returns nothing.
 */
using System;

namespace Priritix.Undelete.UI.Utils
{
    public class ResourceHelper
    {
        public void GetDiskHealthResource(UInt32 id)
        {
        }
    }
}
