using System;
using LanlaZa.DentalManager.ExtensionAPI.Enums;

namespace LanlaZa.DesignServiceApplication.Settings
{
    /// <summary>
    /// How many orders are downloaded at once: a whole number from 1 to twice the processor count.
    /// </summary>
    public class MaxDegreeOfParallelismSettingsField : SettingsField
    {
        public MaxDegreeOfParallelismSettingsField()
            : base(Consts.MaxDegreeOfParallelism, ResourceStrings.MaxDegreeOfParallelismLabel, SettingsFieldType.Text, false)
        {
        }

        /// <inheritdoc />
        public override string Validate(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            if (!uint.TryParse(value, out var number)) return ResourceStrings.MaxDegreeOfParallelismInvalidFormat;
            var maxValue = (uint)(Environment.ProcessorCount * 2);
            return number < 1 || number > maxValue
                ? string.Format(ResourceStrings.MaxDegreeOfParallelismOutOfRange, maxValue)
                : null;
        }
    }
}
