namespace NovelMedicalInterface.Serialize
{
    /// <summary>
    /// A stream of tagged values that either saves or loads, as IsSaving tells. SerializeHelper
    /// drives it with the same calls in both directions.
    /// </summary>
    public interface ISerializeStream
    {
        bool IsSaving();

        /// <summary>
        /// strDefaultValue is optional so that a two-argument call binds here and not to the
        /// SerializeHelper extension Ser&lt;T&gt;, which would call back into itself.
        /// </summary>
        void Ser(string strTagName, ref string strTagValue, string strDefaultValue = null);

        void Ser(string strTagName, ref object pTagValue, object strDefaultValue = null);

        bool Push(ref string strNodeName, int nIndex = -1);

        void Pop();

        int GetSize();
    }
}
