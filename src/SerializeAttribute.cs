using System;

namespace NovelMedicalInterface.Serialize
{
    /// <summary>
    /// Marks a property or field for SerializeHelper. A non-empty Name replaces the member name as
    /// the XML tag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SerializeAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
