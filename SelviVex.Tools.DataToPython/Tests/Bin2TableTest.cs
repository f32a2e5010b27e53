/*
 * Writes five message logs and one file that is not a message into a fresh temporary folder before
 * each test. Each test then runs Bin2Table.GetResults with -d and -f arguments and compares the
 * CSV texts it returns with fixed text. Versions 1, 2, 3 and 7 carry their layout as a definition
 * string in the message properties. Version 0 carries a fixed-column table and a raw packet. One
 * test checks DicToExcel's tab-separated output directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Kernel.Message;
using NUnit.Framework;

namespace SelviVex.Tools.DataToPython.Tests
{
    /// <summary>
    /// Logs of versions 0 to 3, written with Kernel.Message into a temporary folder, read back as
    /// CSV text.
    /// </summary>
    [TestFixture]
    public class Bin2TableTest
    {
        // The definition cache is keyed on this text alone, so each version gets its own id. The
        // first object is logged, the second is not; the bit field leaves its second bit unnamed,
        // and Count has no divisor.
        private const string Definition = "<definition id='{0}'><object logged='y'>"
            + "<field type='s' div='1'>RegStatus.RegulationMode</field><field type='s' div='I'>Current</field>"
            + "<field type='s' div='E'>Voltage</field><field type='s' div='I|E'>Power</field>"
            + "<field type='b'><bit>Run</bit><bit></bit><bit>Fault</bit></field></object>"
            + "<object><field type='s' div='10'>Pressure</field><field type='s'>Count</field></object></definition>";

        /// <summary>
        /// Expected for versions 2 and 3, which list only the logged object's fields. The bit
        /// values show the bit order: 5 sets the first and third bits, giving Run 1 and Fault 1.
        /// Value 2 sets only the unnamed second bit, giving 0 and 0.
        /// </summary>
        private const string Logged = "Timestamp,RegStatus.RegulationMode,Current,Voltage,Power,Run,Fault\n"
            + "2024-01-02 03:04:05.000,201,12.34,230,55.5,1,1\n"
            + "2024-01-02 03:04:05.250,1,5,70,8,0,0\n";

        /// <summary>
        /// Expected for version 1, whose rows also hold the unlogged object's values. Pressure 250
        /// and 30 become 25 and 3 with divisor 10, and Count keeps 9 and 4 as written.
        /// </summary>
        private const string All = "Timestamp,RegStatus.RegulationMode,Current,Voltage,Power,Run,Fault,Pressure,Count\n"
            + "2024-01-02 03:04:05.000,201,12.34,230,55.5,1,1,25,9\n"
            + "2024-01-02 03:04:05.250,1,5,70,8,0,0,3,4\n";

        /// <summary>
        /// Expected for the version 0 file, where raw values come out scaled, such as 1234 as 12.34
        /// and 32767 as 10000.
        /// </summary>
        private const string Version0 = "Timestamp,RegulationMode,I1,V1,PressuresIn,ExternalRef,InternalRef,RawOutputs1,Run\n"
            + "2023-02-25 06:00:00.000,201,12.34,230,5.5,500,8,10000,1\n";

        private string folder;

        [SetUp]
        public void WriteLogs()
        {
            // A GUID-named folder keeps each test's files apart, and TearDown deletes it with
            // everything inside.
            folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            WriteVersion0(Path.Combine(folder, "a0.bin"));
            WriteVersionN(Path.Combine(folder, "b1.bin"), 1);
            WriteVersionN(Path.Combine(folder, "sub", "c2.bin"), 2);
            WriteVersionN(Path.Combine(folder, "sub", "d3.bin"), 3);
            // A version no reader knows is reported and skipped.
            WriteVersionN(Path.Combine(folder, "sub", "d7.bin"), 7);
            // Plain text under a .bin name, so the reader must get past a file that is not a
            // message; neither it nor d7 adds a result.
            File.WriteAllText(Path.Combine(folder, "sub", "e.bin"), "not a message");
        }

        [TearDown]
        public void RemoveLogs()
        {
            Directory.Delete(folder, true);
        }

        private static void WriteVersion0(string file)
        {
            Table log = new Table("Log");
            ColumnSet columns = new ColumnSet();
            columns.Add("TimeStamp", typeof(double));
            columns.Add("RegulationMode", typeof(short));
            columns.Add("I1", typeof(short));
            columns.Add("V1", typeof(ushort));
            columns.Add("PressuresIn", typeof(float));
            columns.Add("ExternalRef", typeof(short));
            columns.Add("InternalRef", typeof(short));
            columns.Add("RawOutputs1", typeof(int));
            columns.Add("Run", typeof(bool));
            log.Columns = columns;

            // Values follow the column order after the timestamp, each in the width its column
            // declares. The Log table itself gets no rows.
            MemoryStream raw = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(raw);
            // Julian day 2460000.75 is 2023-02-25 06:00.
            writer.Write(2460000.75);
            writer.Write((short)201);
            writer.Write((short)1234);
            writer.Write((short)2300);
            writer.Write(55f);
            writer.Write((short)5000);
            writer.Write((short)800);
            writer.Write(32767);
            writer.Write(true);

            Binary packet = new Binary();
            packet.Memory = raw.ToArray();
            Composite pack = new Composite();
            pack.Add("Log", log);
            pack.Add("RawPacket", packet);
            File.WriteAllBytes(file, MessageHandler.Serialize(pack));
        }

        private static void WriteVersionN(string file, int version)
        {
            // Two rows: the mode, Current, Voltage, Power, the bit field and, for version 1 only,
            // Pressure and Count.
            short[][] rows = { new short[] { 201, 1234, 2300, 555, 5, 250, 9 }, new short[] { 1, 500, 70, 800, 2, 30, 4 } };
            MemoryStream raw = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(raw);
            foreach (short[] row in rows)
            {
                // Seven values per row for version 1 and five otherwise, with rows written back to
                // back and nothing between them.
                for (int i = 0; i < (version == 1 ? 7 : 5); i++)
                    writer.Write(row[i]);
            }

            Binary data = new Binary();
            data.Memory = raw.ToArray();
            Composite pack = new Composite();
            pack.Properties["Version"] = version;
            pack.Properties["StartTime"] = new DateTime(2024, 1, 2, 3, 4, 5);
            // Sets the spacing between rows: the second expected row is 250 ms after the start.
            pack.Properties["Increment"] = 250.0;
            pack.Properties["Definition"] = string.Format(Definition, version);
            pack.Add("RawData", data);
            File.WriteAllBytes(file, MessageHandler.Serialize(pack));
        }

        private static string Lines(string csv)
        {
            // The expected texts use \n, and the output uses the platform's line ending.
            return csv.Replace("\n", Environment.NewLine);
        }

        [Test]
        public void FolderOfEveryVersion()
        {
            List<string> results = new Bin2Table().GetResults(new string[] { "-d", folder });

            // The results come in the order a0, b1, c2, d3, with nothing from d7 or e.bin.
            Assert.AreEqual(new string[] { Lines(Version0), Lines(All), Lines(Logged), Lines(Logged) }, results);
        }

        [Test]
        public void ListOfFiles()
        {
            // With -f only the listed files are read, even though -d is also given. b1 still comes
            // out ahead of d3, the reverse of the order listed.
            List<string> results = new Bin2Table().GetResults(new string[] {
                "-d", folder, "-f", Path.Combine(folder, "sub", "d3.bin"), Path.Combine(folder, "b1.bin") });

            Assert.AreEqual(new string[] { Lines(All), Lines(Logged) }, results);
        }

        [Test]
        public void CommaDecimalCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under a culture that uses a comma as the decimal separator the expected text stays
            // the same, so numbers must be written independently of culture. The finally restores
            // the thread's culture for later tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            List<string> results;
            try
            {
                results = new Bin2Table().GetResults(new string[] { "-f", Path.Combine(folder, "b1.bin") });
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.AreEqual(new string[] { Lines(All) }, results);
        }

        [Test]
        public void TabSeparatedHeader()
        {
            MyData data = new MyData();
            data.MainTrendsNames.AddRange(new string[] { "A", "B" });
            data.MainDivisors.AddRange(new float[] { 1, 10 });
            data.Data.Add(new DateTime(2024, 1, 2), new float[] { 1, 20 });
            StringWriter writer = new StringWriter();

            // Passing true selects tabs. B's 20 is divided by its divisor 10 and written as 2,
            // while A keeps 1 with divisor 1.
            new Bin2Table().DicToExcel(data, true, writer);

            Assert.AreEqual(Lines("Timestamp\tA\tB\n2024-01-02 00:00:00.000\t1\t2\n"), writer.ToString());
        }
    }
}
