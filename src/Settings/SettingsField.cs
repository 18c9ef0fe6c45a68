using LanlaZa.DentalManager.ExtensionAPI;
using LanlaZa.DentalManager.ExtensionAPI.Enums;

namespace LanlaZa.DesignServiceApplication.Settings
{
    /// <summary>
    /// A field of the settings page; the name is the key its value is persisted under.
    /// </summary>
    public class SettingsField : ISettingsField
    {
        public SettingsField(string name, string displayName, SettingsFieldType fieldType, bool isMandatory)
        {
            Name = name;
            DisplayName = displayName;
            FieldType = fieldType;
            IsMandatory = isMandatory;
        }

        public string Name { get; }
        public string DisplayName { get; }
        public SettingsFieldType FieldType { get; }
        public bool IsMandatory { get; }
        public string Value { get; set; }

        /// <summary>
        /// A mandatory field refuses an empty value.
        /// </summary>
        /// <returns>The error to show, or null when the value is accepted</returns>
        public virtual string Validate(string value) =>
            IsMandatory && string.IsNullOrWhiteSpace(value) ? ResourceStrings.EmptyMandatory : null;
    }
}
