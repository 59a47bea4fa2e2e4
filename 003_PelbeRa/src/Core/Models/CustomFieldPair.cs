/*
 * Pairs a custom field definition with its value, which may be null.
 */
namespace PelbeRa.Core.Models
{
    public sealed class CustomFieldPair
    {        
        public BaseCustomField CustomField { get; set; }
        public BaseCustomFieldValue CustomFieldValue { get; set; }        
    }    
}
