/*
 * Exercises XmlSerializeStream and XmlFileUtil by round trip: each test saves values through a
 * saving stream, closes it, then reads the same file with a new loading stream, making the same
 * calls with the same tag names in the same order, and asserts what comes back. The cases cover
 * tagged text with defaults, typed scalars, enums and boxed values, objects and structs marked
 * with [Serialize], generic and tagged lists, nested sections, the plain XmlNode helpers, a
 * missing file and text that does not convert. Patient, Point and Modality supply the data.
 */
using NovelMedicalInterface.Serialize;
using SerializeBasic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace SerializeBasic.Tests
{
    /// <summary>
    /// The loading test starts from CT, so reading PET back shows that the saved value was read.
    /// </summary>
    public enum Modality
    {
        CT,
        PET,
    }

    public class Patient
    {
        [Serialize]
        public string Name { get; set; }

        [Serialize(Name = "PatientAge")]
        public int Age { get; set; }

        /// <summary>
        /// Note has no [Serialize], so the object test expects a loading Patient to keep its own
        /// value, "kept".
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// This private marked field is only reached when SerializeObject is called with field:
        /// true; Code lets tests set and check it.
        /// </summary>
        [Serialize]
        private int m_nCode;

        public int Code
        {
            get { return m_nCode; }
            set { m_nCode = value; }
        }
    }

    /// <summary>
    /// Point is a value type, so it goes through SerializeStuct by ref, and the test expects the
    /// loaded values in the caller's own copy.
    /// </summary>
    public struct Point
    {
        [Serialize]
        public int X;

        [Serialize]
        public int Y;
    }

    /// <summary>
    /// Each test saves through a real XmlSerializeStream, calls Closed, then loads the file with a
    /// new loading stream, as a caller does.
    /// </summary>
    public class SerializeTests
    {
        /// <summary>
        /// A new GUID name per call keeps tests from reading each other's files.
        /// </summary>
        private static string NewXmlPath()
        {
            return Path.Combine(Path.GetTempPath(), "SerializeBasicTests", Guid.NewGuid() + ".xml");
        }

        /// <summary>
        /// Saves with save(stream), then returns a loading stream over the same file.
        /// </summary>
        private static XmlSerializeStream SaveThenLoad(string strXmlPath, Action<XmlSerializeStream> save)
        {
            // The test expects the loading constructor to throw on a file that does not exist, so
            // the saving stream is closed before the loading stream is made over the same path.
            XmlSerializeStream saveStream = new XmlSerializeStream(true, strXmlPath);
            save(saveStream);
            saveStream.Closed();
            return new XmlSerializeStream(false, strXmlPath);
        }

        [Fact]
        public void TaggedTextLoadsSavedValueOrDefault()
        {
            // A bare file name, with no directory part, saves in the current directory.
            string strXmlPath = Guid.NewGuid() + ".xml";
            string strTitle = "Bone scan";
            XmlSerializeStream load = SaveThenLoad(strXmlPath, s => s.Ser("Title", ref strTitle, ""));

            string strLoaded = null;
            string strMissing = null;
            // "Title" was saved, so "none" is not used; "Missing" was never saved, so the test
            // expects the default "none".
            load.Ser("Title", ref strLoaded, "none");
            load.Ser("Missing", ref strMissing, "none");
            load.Closed();
            // Only this test deletes its file, which sits in the current directory.
            File.Delete(strXmlPath);

            Assert.Equal("Bone scan", strLoaded);
            Assert.Equal("none", strMissing);
        }

        [Fact]
        public void TypedValuesRoundTrip()
        {
            int nCount = 42;
            Modality modality = Modality.PET;
            object objDose = 2.5;
            XmlSerializeStream load = SaveThenLoad(NewXmlPath(), s =>
            {
                // No interface Ser overload takes ref int, so this call resolves to a generic
                // extension.
                s.Ser("Count", ref nCount);
                s.Serialize("Modality", ref modality);
                s.Serialize("Dose", ref objDose);
            });

            int nLoaded = 0;
            Modality loadedModality = Modality.CT;
            object objLoadedDose = 0.0;
            load.Ser("Count", ref nLoaded);
            load.Serialize("Modality", ref loadedModality);
            load.Serialize("Dose", ref objLoadedDose);
            load.Closed();

            Assert.Equal(42, nLoaded);
            Assert.Equal(Modality.PET, loadedModality);
            Assert.Equal(2.5, objLoadedDose);
        }

        [Fact]
        public void ObjectRoundTripsMarkedPropertiesAndFields()
        {
            string strXmlPath = NewXmlPath();
            Patient patient = new Patient { Name = "Ada", Age = 36, Note = "saved", Code = 7 };
            // field: true adds the marked private field m_nCode, so Code = 7 also goes through the
            // file.
            XmlSerializeStream load = SaveThenLoad(strXmlPath, s => s.SerializeObject(patient, field: true));

            Patient loaded = new Patient { Note = "kept" };
            load.SerializeObject(loaded, field: true);
            load.Closed();

            // The attribute's Name "PatientAge" is used as the tag in place of "Age".
            Assert.Contains("<PatientAge>36</PatientAge>", File.ReadAllText(strXmlPath));
            Assert.Equal("Ada", loaded.Name);
            Assert.Equal(36, loaded.Age);
            Assert.Equal("kept", loaded.Note);
            Assert.Equal(7, loaded.Code);
        }

        [Fact]
        public void StructLoadsIntoCallersCopy()
        {
            Point point = new Point { X = 3, Y = 4 };
            string strSection = "Point";
            XmlSerializeStream load = SaveThenLoad(NewXmlPath(), s =>
            {
                s.Push(ref strSection);
                s.SerializeStuct(ref point);
                s.Pop();
            });

            Point loaded = new Point();
            load.Push(ref strSection);
            load.SerializeStuct(ref loaded);
            load.Pop();
            load.Closed();

            Assert.Equal(3, loaded.X);
            Assert.Equal(4, loaded.Y);
        }

        [Fact]
        public void GenericListRoundTrips()
        {
            List<int> vecDoses = new List<int> { 5, 10, 20 };
            // The null element is expected to load back as null, not as empty text.
            List<string> vecNotes = new List<string> { "a", null };
            XmlSerializeStream load = SaveThenLoad(NewXmlPath(), s =>
            {
                s.Serialize("Doses", ref vecDoses);
                s.Serialize("Notes", ref vecNotes);
            });

            List<int> vecLoaded = null;
            List<string> vecLoadedNotes = null;
            load.Serialize("Doses", ref vecLoaded);
            load.Serialize("Notes", ref vecLoadedNotes);
            load.Closed();

            Assert.Equal(new List<int> { 5, 10, 20 }, vecLoaded);
            Assert.Equal(new List<string> { "a", null }, vecLoadedNotes);
        }

        [Fact]
        public void StringAndObjectListsRoundTrip()
        {
            List<string> vecNames = new List<string> { "a", "", "c" };
            List<object> vecValues = new List<object> { 1.5, 2.5 };
            XmlSerializeStream load = SaveThenLoad(NewXmlPath(), s =>
            {
                // "Names" names the list and "Name" each item.
                s.Ser("Names", "Name", ref vecNames, "");
                s.Ser("Values", "Value", ref vecValues);
            });

            List<string> vecLoadedNames = new List<string>();
            // The loading list starts with one element, 0.0, and ends as {1.5, 2.5}, so the test
            // expects the loaded items to replace what the list held.
            List<object> vecLoadedValues = new List<object> { 0.0 };
            // The saved "" loads as the default "empty", giving {"a", "empty", "c"}.
            load.Ser("Names", "Name", ref vecLoadedNames, "empty");
            load.Ser("Values", "Value", ref vecLoadedValues);
            load.Closed();

            Assert.Equal(new List<string> { "a", "empty", "c" }, vecLoadedNames);
            Assert.Equal(new List<object> { 1.5, 2.5 }, vecLoadedValues);
        }

        [Fact]
        public void SectionsPushAndPopByNameAndIndex()
        {
            string strSection = "Study";
            XmlSerializeStream load = SaveThenLoad(NewXmlPath(), s =>
            {
                string strA = "1";
                string strB = "2";
                s.Push(ref strSection);
                s.Ser("A", ref strA, "");
                s.Ser("B", ref strB, "");
                // Inside the pushed "Study" section, GetSize counts its two children, A and B, and
                // GetTag gives the section's name.
                Assert.Equal(2, s.GetSize());
                Assert.Equal("Study", s.GetTag());
                // B is removed before the file is written, which is why the loaded section holds
                // only A.
                s.Remove("B");
                Assert.True(s.FindChild("A"));
                Assert.False(s.FindChild("B"));
                s.Pop();
            });

            string strName = null;
            // With a null name and index 0, Push finds the first section and fills the name in,
            // here "Study".
            Assert.True(load.Push(ref strName, 0));
            Assert.Equal("Study", strName);
            string strA = null;
            load.Ser("A", ref strA, "");
            Assert.Equal(1, load.GetSize());
            load.Pop();
            string strOther = null;
            // Index 5 has no section, so Push is expected to return false.
            Assert.False(load.Push(ref strOther, 5));
            load.Pop();
            load.Closed();

            Assert.Equal("1", strA);
        }

        [Fact]
        public void XmlFileUtilBuildsAndSearchesRecords()
        {
            XmlDocument doc = new XmlDocument();
            // A comment node and an "Empty" node with no Id come before the records, so SearchNode
            // must pass over nodes that are not records or lack an Id.
            XmlNode root = XmlFileUtil.GetXmlRoot(doc, "Records");
            root.AppendChild(doc.CreateComment("records"));
            XmlFileUtil.AddNode(root, "Empty");
            foreach (string strId in new[] { "p1", "p2" })
            {
                XmlNode record = XmlFileUtil.AddNode(root, "Record");
                XmlFileUtil.SetValue(record, "Id", strId);
            }

            string strXml = root.OuterXml;
            XmlNode found = XmlFileUtil.SearchNode(root, "Id", "p2");
            string strId2;
            Assert.True(XmlFileUtil.GetValue(found, "Id", out strId2));
            Assert.Equal("p2", strId2);
            // The match for "p2" is the last record, the very node in the tree, not a copy.
            Assert.Same(root.LastChild, found);
            Assert.Null(XmlFileUtil.SearchNode(root, "Id", "p3"));
            // The outer XML is unchanged after both searches, so searching, even for the absent
            // "p3", adds nothing to the tree.
            Assert.Equal(strXml, root.OuterXml);
        }

        [Fact]
        public void LoadingMissingFileThrows()
        {
            // Making a loading stream over a path that was never written is expected to throw at
            // once.
            Assert.ThrowsAny<Exception>(() => new XmlSerializeStream(false, NewXmlPath()));
        }

        [Fact]
        public void UnconvertibleTextKeepsPropertyValue()
        {
            string strAge = "old";
            // "old" is saved under the tag that Patient.Age uses.
            XmlSerializeStream load = SaveThenLoad(NewXmlPath(), s => s.Ser("PatientAge", ref strAge, ""));

            Patient loaded = new Patient { Age = 7 };
            load.SerializeObject(loaded);
            load.Closed();

            // "old" does not convert to int, so the test expects Age to keep its prior 7 rather
            // than become 0.
            Assert.Equal(7, loaded.Age);
        }
    }
}
