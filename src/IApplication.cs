namespace NovelMedicalInterface.NovelApp
{
    /// <summary>
    /// The caller's application, handed to XmlSerializeStream and returned by GetApp.
    /// </summary>
    public interface IApplication
    {
    }
}
