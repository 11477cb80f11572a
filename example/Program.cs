using NovelMedicalInterface.Serialize;
using SerializeBasic;
using System;
using System.Collections.Generic;
using System.IO;

namespace SerializeBasic.Example
{
    /// <summary>
    /// A patient record with two [Serialize] properties.
    /// </summary>
    public class Patient
    {
        [Serialize]
        public string Name { get; set; }

        [Serialize(Name = "PatientAge")]
        public int Age { get; set; }
    }

    /// <summary>
    /// Saves a patient, a list and a nested section to an XML file, then loads them back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The same calls save or load, as the stream's IsSaving tells.
        /// </summary>
        private static void SerializeAll(XmlSerializeStream stream, Patient patient, ref List<int> vecDoses, ref string strModality)
        {
            string strSection = "Study";
            stream.SerializeObject(patient);
            stream.Serialize("Doses", ref vecDoses);
            stream.Push(ref strSection);
            stream.Ser("Modality", ref strModality, "unknown");
            stream.Pop();
            stream.Closed();
        }

        public static void Main()
        {
            string strXmlPath = Path.Combine(Path.GetTempPath(), "SerializeBasicExample", "patient.xml");

            List<int> vecDoses = new List<int> { 5, 10, 20 };
            string strModality = "PET";
            SerializeAll(new XmlSerializeStream(true, strXmlPath), new Patient { Name = "Ada", Age = 36 }, ref vecDoses, ref strModality);
            Console.WriteLine(File.ReadAllText(strXmlPath));

            Patient loaded = new Patient();
            List<int> vecLoaded = null;
            string strLoadedModality = null;
            SerializeAll(new XmlSerializeStream(false, strXmlPath), loaded, ref vecLoaded, ref strLoadedModality);

            Console.WriteLine("Name: " + loaded.Name + ", Age: " + loaded.Age);
            Console.WriteLine("Doses: " + string.Join(", ", vecLoaded));
            Console.WriteLine("Modality: " + strLoadedModality);
        }
    }
}
