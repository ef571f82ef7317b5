/*
 * Exposes a string-keyed dictionary to dynamic code, so data.Name reads and writes the "Name" key.
 * The wrapped instance stays shared with the caller.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace SelveNia.Adapter.R2022.Helpers
{
    public class DynamicDictionary : DynamicObject
    {
        public readonly Dictionary<string, object> Dictionary;

        public DynamicDictionary(Dictionary<string, object> dictionary)
        {
            Dictionary = dictionary;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // A missing key returns false, which makes the dynamic read fail at the call site.
            return Dictionary.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Adds or overwrites the key and never refuses a member.
            Dictionary[binder.Name] = value;
            return true;
        }
    }
}
