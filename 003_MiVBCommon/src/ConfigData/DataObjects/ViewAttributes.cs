/*
 * Declares the attributes used on the configuration classes: ViewIdAttribute gives a class's view
 * and its identity and local-only field labels, and FormFieldAttribute gives a property's field
 * label and an optional parser method.
 */
using System;

namespace MiVBCommon.ConfigData.DataObjects
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewIdAttribute : Attribute
    {
        public string ViewId { get; set; }
        public string IdProperty { get; set; } = "Id";
        public string LocalOnlyProperty { get; set; } = "Local-only DN";

        public ViewIdAttribute(string viewId) { ViewId = viewId; }

        public static readonly Type Type = typeof(ViewIdAttribute);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FormFieldAttribute : Attribute
    {
        public string Value { get; set; }
        public string ParserMethodName { get; set; }
        /// <summary>
        /// True only when a non-empty parser name was given; with the default null it is false.
        /// </summary>
        public bool UseCustomParser
        {
            get
            {
                return (!String.IsNullOrEmpty(ParserMethodName));
            }
        }

        public FormFieldAttribute(string value, string parser = null)
        {
            Value = value;
            ParserMethodName = parser;
        }
    }
}
