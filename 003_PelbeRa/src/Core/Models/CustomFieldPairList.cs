/*
 * A list of field/value pairs, with lookups for the definitions, the non-null values, or one pair
 * by field Guid.
 */
using System;
using System.Collections.Generic;

namespace PelbeRa.Core.Models
{
    public class CustomFieldPairList : List<CustomFieldPair>
    {
        public List<BaseCustomField> GetCustomFields()
        {
            var result = new List<BaseCustomField>();
            foreach (var pair in this)            
                result.Add(pair.CustomField);
            return result;
        }

        public List<BaseCustomFieldValue> GetCustomFieldValues()
        {
            var result = new List<BaseCustomFieldValue>();
            foreach (var pair in this)            
                if (pair.CustomFieldValue != null)
                    result.Add(pair.CustomFieldValue);
            return result;
        }

        public CustomFieldPair FindCustomField(Guid guid)
        {
            foreach (var pair in this)            
                if (pair.CustomField.Guid == guid)
                    return pair;
            return null;
        }
    }
}
