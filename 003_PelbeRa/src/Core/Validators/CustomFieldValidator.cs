/*
 * Checks submitted custom field values against their field definitions, throwing
 * ValidationException with the field name on the first failure. ValidateCustomFieldPairs walks
 * field/value pairs and hands each pair to ValidateCustomField. That method dispatches on the
 * field's exact runtime type to the text, number or list check, and any other field type passes
 * unchecked. Each check treats a null value as missing and lets GlobalOptional fields skip the
 * required test.
 */
using System;
using PelbeRa.Core.Exceptions;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Validators
{
    public class CustomFieldValidator
    {
        public static void ValidateCustomFieldPairs(CustomFieldPairList list)
        {
            foreach(CustomFieldPair pair in list)
            {
                ValidateCustomField(pair.CustomField, pair.CustomFieldValue);
            }
        }

        public static void ValidateCustomField(BaseCustomField customField, BaseCustomFieldValue value)
        {
            // Exact type comparison: a subclass of these three field types would match no branch
            // and pass unchecked.
            Type customType = customField.GetType();
            if (customType == typeof(TextCustomField))
            {
                // The as cast yields null for a value of another type, and each check then treats
                // it as no value.
                ValidateTextCustomField(customField as TextCustomField, value as TextCustomFieldValue);
            }
            else if (customType == typeof(NumberCustomField))
            {
                ValidateNumberCustomField(customField as NumberCustomField, value as NumberCustomFieldValue);
            }
            else if (customType == typeof(ListCustomField))
            {
                ValidateListCustomField(customField as ListCustomField, value as ListCustomFieldValue);
            }
        }

        public static void ValidateTextCustomField(TextCustomField customField, TextCustomFieldValue value)
        {
            string valueString = (value != null) ? value.Value : null;
            // Only required fields are checked here, and a whitespace-only string counts as a
            // value.
            if (!customField.GlobalOptional && string.IsNullOrEmpty(valueString))
            {
                throw new ValidationException("Field " + customField.Name + " requires a value");
            }
        }

        public static void ValidateNumberCustomField(NumberCustomField customField, NumberCustomFieldValue value)
        {
            string valueString = (value != null) ? value.ValueString : null;
            double? valueDouble = (value != null) ? value.Value : (double?)null;
            // TryParse uses the current culture; on null or non-numeric text it fails and isNumber
            // is false.
            bool isNumber = double.TryParse(valueString, out double parsedNumber);

            // Optional fields may be empty but must parse if filled: for an optional field, ""
            // passes and "abc" throws.
            if (customField.GlobalOptional && !isNumber && !string.IsNullOrEmpty(valueString))
            {
                throw new ValidationException("Optional Field " + customField.Name + " requires a number value only");
            }
            else if (!customField.GlobalOptional && string.IsNullOrEmpty(valueString))
            {
                throw new ValidationException("Field " + customField.Name + " requires a value");
            }
            else if (!customField.GlobalOptional && !isNumber)
            {
                throw new ValidationException("Field " + customField.Name + " requires a number value only");
            }

            // Bounds compare the Value property, not the parsed string. A null on either side
            // makes the lifted comparison false, so no bound throws then. For example, MinValue 5
            // with Value 3 throws, while Value null passes.
            if ((customField.MinValue != null) && (valueDouble < customField.MinValue))
            {
                throw new ValidationException("Field " + customField.Name + "\'s value (" + valueString + ") is less than " + customField.MinValue);
            }
            if ((customField.MaxValue != null) && (valueDouble > customField.MaxValue))
            {
                throw new ValidationException("Field " + customField.Name + "\'s value (" + valueString + ") is greater than " + customField.MaxValue);
            }
        }

        public static void ValidateListCustomField(ListCustomField customField, ListCustomFieldValue value)
        {
            ListCustomFieldItem selectedListItem = (value != null) ? value.Value : null;
            // Only required fields need a selection; an optional field with none passes.
            if (!customField.GlobalOptional && selectedListItem == null)
            {
                throw new ValidationException("Field " + customField.Name + " needs a selection");
            }

            if (selectedListItem != null)
            {
                // Only the first configured item with the same Guid is compared, and a Guid found
                // in no configured item matches nothing and passes.
                foreach (ListCustomFieldItem configuredItem in customField.ListItems)
                {
                    if (configuredItem.Guid.Equals(selectedListItem.Guid))
                    {
                        // Both the name, compared by case-sensitive ordinal string equality, and
                        // the code must match the configured item.
                        if (!configuredItem.Name.Equals(selectedListItem.Name)
                            || configuredItem.Code != selectedListItem.Code)
                        {
                            throw new ValidationException("Field " + customField.Name + "\'s selected item name does not match");
                        }

                        break;
                    }
                }
            }
        }
    }
}
