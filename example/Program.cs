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
        public static void Main()
        {
            string strXmlPath = Path.Combine(Path.GetTempPath(), "SerializeBasicExample", "patient.xml");

            Patient patient = new Patient { Name = "Ada", Age = 36 };
            List<int> vecDoses = new List<int> { 5, 10, 20 };
            string strSection = "Study";
            string strModality = "PET";

            XmlSerializeStream saveStream = new XmlSerializeStream(true, strXmlPath);
            saveStream.SerializeObject(patient);
            saveStream.Serialize("Doses", ref vecDoses);
            saveStream.Push(ref strSection);
            saveStream.Ser("Modality", ref strModality, "");
            saveStream.Pop();
            saveStream.Closed();
            Console.WriteLine(File.ReadAllText(strXmlPath));

            Patient loaded = new Patient();
            List<int> vecLoaded = null;
            string strLoadedModality = null;

            XmlSerializeStream loadStream = new XmlSerializeStream(false, strXmlPath);
            loadStream.SerializeObject(loaded);
            loadStream.Serialize("Doses", ref vecLoaded);
            loadStream.Push(ref strSection);
            loadStream.Ser("Modality", ref strLoadedModality, "unknown");
            loadStream.Pop();
            loadStream.Closed();

            Console.WriteLine("Name: " + loaded.Name + ", Age: " + loaded.Age);
            Console.WriteLine("Doses: " + string.Join(", ", vecLoaded));
            Console.WriteLine("Modality: " + strLoadedModality);
        }
    }
}
